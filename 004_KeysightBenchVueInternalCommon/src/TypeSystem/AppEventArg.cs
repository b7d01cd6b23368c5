using System;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    /// <summary>
    /// Class containing event arguments for application state changes
    /// </summary>
    public class AppEventArg
    {
        /// <summary>
        /// Protected, so derived classes can change the status that EventType has no setter for.
        /// </summary>
        protected enumAppStatus _enumAppStatus;
        private DateTime _timeStamp;

        /// <summary>
        /// Constructor that assigns default values to properties
        /// </summary>
        public AppEventArg()
        {
            Init();
        }
        /// <summary>
        /// Constructor that assigns default values to properties
        /// </summary>
        /// <param name="AppStatus">Variable containing the intended type of application event which the client objetc(s) need to be made aware of</param>
        public AppEventArg(enumAppStatus AppStatus)
        {
            Init();
            _enumAppStatus = AppStatus;
        }
        ///<summary>
        ///Constructor used by the memory upload operation
        ///</summary>
        ///<param name="AppStatus">Memory upload progress notification</param>
        ///<param name="timeStamp">The current date and time on the system clock</param>
        public AppEventArg(enumAppStatus AppStatus, DateTime timeStamp)
        {
            // Init runs first so the passed values overwrite its defaults; calling it last would
            // reset the status to eMemUploadPaused and the time to now.
            Init();
            _enumAppStatus = AppStatus;
            _timeStamp = timeStamp;
        }

        /// <summary>
        /// Assignment of default values to variables of the class object it is called from
        /// </summary>
        private void Init()
        {
            _enumAppStatus = enumAppStatus.eMemUploadPaused;
            // Local system time at construction, kept when no time stamp is passed.
            _timeStamp = DateTime.Now;
        }
        /// <summary>
        /// Member variable containing the current date and time, used for AppEvent notifications on new data availability
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        /// <summary>
        /// Member variable containing the type of app event valid for the observer/client object
        /// </summary>
        public enumAppStatus EventType
        {
            get { return _enumAppStatus; }
        }

        /// <summary>
        /// Implementation of IProtocol.ToArgMap
        ///  Define here since fabric doesn't support IProtocol by value, hence calling ToArgMap on the interface reference will not result in invoking the ToArgMap defined in the derived classes.
        /// </summary>
        /// <returns>
        /// ArgMap with this instance's properties in it 
        /// </returns>
        public virtual ArgMap ToArgMap()
        {
            ArgMap arguments = new ArgMap();

            // The status goes in as its integer value, so renumbering enumAppStatus members
            // changes what receivers get. Only the status is written; the time stamp is not placed
            // in the map.
            arguments["enumAppStatus"] = (int)_enumAppStatus;

            return arguments;
        }

    }
}
