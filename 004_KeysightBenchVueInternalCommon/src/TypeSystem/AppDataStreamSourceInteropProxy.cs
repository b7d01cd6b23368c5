/*
 * Opens a proxy to an application data-streaming source and reads trace ids and trace descriptions
 * from it. The constructor does the whole connection: it sets up the remote link, looks up the
 * streaming interop service for the given resource, waits for that service to be ready, and then
 * sends it a connect request. After that, GetTraceIds and GetTraceInfo each make one blocking call
 * to the service and either unwrap the reply or turn an error reply into a BenchVueException.
 * DisconnectSourceFromService sends the matching disconnect request.
 */
namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    using System;
    using System.Collections.Generic;
    using System.Numerics;
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.CommunicationsFabric.Protocol;

    public class AppDataStreamSourceInteropProxy : IDisposable
    {
        private ICommunicationManager _CommManager;

        private string _ResourceDescription;
        /// <summary>
        /// Plugin name returned by the interop lookup. Every CallWait in this class sends to the
        /// service by this name, and the constructor throws before any call is made if the name is
        /// null or empty.
        /// </summary>
        private string _SourceName;

        /// <summary>
        /// Subscribers are called only through oTraceDataStream_DataStreamErrorRaisedEvent, which
        /// hands each one the BenchVueException it was given.
        /// </summary>
        public event delegateDataStreamErrorRaised DataStreamErrorRaisedEvent;

        public AppDataStreamSourceInteropProxy(string ResourceDescription)
        {
            _ResourceDescription = ResourceDescription;
            ConnectToSourceService();
        }

        private void ConnectToSourceService()
        {
            // The link is set up and the manager captured before the lookup because the readiness
            // wait and every later call go through _CommManager.
            RemoteConnection.Establish();
            _CommManager = CommunicationManager.Instance;
            // Lookup failures are written to the console and thrown on, so construction fails
            // instead of connecting to a missing or unready service.
            try
            {
                ApplicationInteropServiceProxy aisp = new ApplicationInteropServiceProxy();
                InteropApplication interopapp = aisp.GetInteropService(InteropsServiceType.ApplicationDataStreaming, _ResourceDescription);
                if (interopapp == null)
                {
                    throw (new Exception("Application Data Streaming Source service is not available"));
                }

                _SourceName = interopapp.PluginName;

                if (string.IsNullOrEmpty(_SourceName))
                {
                    throw (new Exception("Application Data Streaming Source service is not available"));
                }

                // The wait gets the plugin name, the value 4000 and the manager. A false result
                // becomes an exception, so the service is never called before it reports ready.
                bool serviceReady = MUtilities.WaitForServiceReady(_SourceName, 4000, _CommManager);

                if (serviceReady == false)
                {
                    throw (new Exception("Failed to find a service!"));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }

            // The connect request is sent only after every lookup and readiness check has passed.
            // Its reply is not read.
            ConnectToApplicationService();
        }

        public void DisconnectSourceFromService()
        {
            DisconnectFromApplicationService();
        }

        /// <summary>
        /// Expects an ErrorCode entry; callers here call it only after checking that key exists.
        /// Any code other than Success throws BenchVueException, with ErrorDescription as the
        /// message or "" if the reply has none.
        /// </summary>
        private void HandleError(ArgMap retVal)
        {
            int errorcode = (int)retVal["ErrorCode"];
            if (errorcode != (int)BenchVueErrorCode.Success)
            {
                string errordescription = "";
                if (retVal.ContainsKey("ErrorDescription"))
                {
                    errordescription = (string)retVal["ErrorDescription"];
                }

                throw new BenchVueException(errorcode, errordescription);
            }
        }

        public List<string> GetTraceIds()
        {
            List<string> lstTraceIds = null;
            ArgMap args = new ArgMap();
            // A successful reply holds its result under a key equal to the method name. A failed
            // reply holds ErrorCode instead.
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, "DataStreamInteropGetTraceIds", args, Constant.DefaultKFCallTimeout);
            if (retVal.ContainsKey("DataStreamInteropGetTraceIds"))
            {
                ArgList traceids = retVal["DataStreamInteropGetTraceIds"] as ArgList;
                lstTraceIds = DataUtilities.Instance.ConvertArgListToGenericList<string>(traceids);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }

            // Null when the reply has neither the result key nor ErrorCode, or when ErrorCode
            // equals Success.
            return lstTraceIds;
        }

        public TraceInfo GetTraceInfo(string traceId)
        {
            ArgMap args = new ArgMap();
            args.Add("TraceId", traceId);
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, "DataStreamInteropGetTraceInfo", args, Constant.DefaultKFCallTimeout);

            TraceInfo traceinfo = null;
            if (retVal.ContainsKey("DataStreamInteropGetTraceInfo"))
            {
                // The nested ArgMap under the method-name key is handed to TraceInfo, which builds
                // the result from it.
                traceinfo = new TraceInfo(retVal["DataStreamInteropGetTraceInfo"] as ArgMap);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }

            return traceinfo;
        }

        /// <summary>
        /// Forwards a stream error to subscribers and discards anything they throw, so a failing
        /// handler cannot throw back into whatever raised the error.
        /// </summary>
        private void oTraceDataStream_DataStreamErrorRaisedEvent(BenchVueException oExp)
        {
            try
            {
                if (DataStreamErrorRaisedEvent != null)
                {
                    DataStreamErrorRaisedEvent(oExp);
                }
            }
            catch
            {
            }
        }

        private void ConnectToApplicationService()
        {
            ArgMap args = new ArgMap();
            _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, "DataStreamInteropConnect", args, Constant.DefaultKFCallTimeout);
        }

        private void DisconnectFromApplicationService()
        {
            ArgMap args = new ArgMap();
            // Same call shape as the connect request. The reply is not read.
            _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, "DataStreamInteropDisconnect", args, Constant.DefaultKFCallTimeout);
        }

        public void Dispose()
        {
        }
    }
}
