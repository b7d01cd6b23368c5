using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    /// <summary>
    /// This is for a notification event that carries a status message, optionally prefixed with the time.
    /// It is intended to offer updates on the status of a command.
    /// </summary>
    public class NotificationStatusArg : AppEventArg
    {
        public string StrNotification;

        /// <summary>
        /// The default adds the local time of construction ahead of the message, so callers passing
        /// false get the text unchanged.
        /// </summary>
        public NotificationStatusArg(string  strNotification, bool showDateTime = true)
        {
            _enumAppStatus = enumAppStatus.eNotification;
            DateTime rightNow = DateTime.Now;
            if (showDateTime)
            {  
               // The format uses a 12-hour clock with no AM/PM marker and ten-thousandths of a
               // second, for example "3:07:09.1234  Done".
               StrNotification = rightNow.ToString("h:mm:ss.ffff")  + "  " + strNotification;
            }
            else
            {
                StrNotification = strNotification;
            }
        }

        /// <summary>
        /// BinaryTime is read with DateTime.FromBinary, so it is expected to come from
        /// DateTime.ToBinary, and this overload always prefixes the time.
        /// </summary>
        public NotificationStatusArg(string strNotification, long BinaryTime)
        {
            _enumAppStatus = enumAppStatus.eNotification;
            var  theDateTime =  System.DateTime.FromBinary(BinaryTime);
            StrNotification = theDateTime.ToString("h:mm:ss.ffff") + "  " + strNotification;

        }
    }
}
