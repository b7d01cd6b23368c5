/*
 * Routes service requests by operation ID, either to four data-stream operations handled here or
 * to per-trace stream services registered under trace IDs. Registered streams live in one sorted
 * map, and every read or change of it happens under lock on this instance. CanHandleServiceRequest
 * and OnService use the same order: first the local operation table, then each registered stream
 * in key order, where the first stream that claims the operation wins. The local handlers return
 * results or error entries as an ArgMap, and the connect and disconnect operations report this
 * instance's availability through a new ApplicationInteropServiceProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System.Xml.Serialization;
using Keysight.BenchVue.InternalCommon.TypeSystem.Utilities;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    public class AppDataStreamSourceInteropService : InteropsService, IDisposable
    {
        protected ApplicationInteropServiceProxy appInteropProxy;
        /// <summary>
        /// Trace ID to stream service, sorted with AlphaNumericComparer; that order decides which
        /// stream wins when several can handle the same operation ID.
        /// </summary>
        protected SortedList<string, IInteropsServiceContract> _mapTrace2TraceStream;

        public AppDataStreamSourceInteropService(string kfName): base(kfName, InteropsServiceType.OTraceDataStreams)
        {
            _mapTrace2TraceStream = new SortedList<string, IInteropsServiceContract>(new AlphaNumericComparer());
            
            this.PopulateOperations();
        }

        private void KFDestroy()
        {

        }

        private void PopulateOperations()
        {
            // Keys are the operation IDs that this class handles itself; any other ID goes to the
            // registered streams.
            _SupportedOperations = new Dictionary<string, KCFServiceDelegate>();
            _SupportedOperations.Add("DataStreamInteropGetTraceIds", this.HandleGetTracesIds);
            _SupportedOperations.Add("DataStreamInteropGetTraceInfo", this.HandleGetTraceInfo);
            _SupportedOperations.Add("DataStreamInteropConnect", HandleDataStreamConnect);
            _SupportedOperations.Add("DataStreamInteropDisconnect", HandleDataStreamDisconnect);
        }

        public override bool CanHandleServiceRequest(string OperationID)
        {
            bool canHandle = false;

            if (_SupportedOperations.Keys.Contains(OperationID))
            {
                canHandle = true;
            }
            // Registered streams are asked only when no local operation matches, so a local ID
            // can't be taken over by a stream.
            if (!canHandle)
            {
                lock (this)
                {
                    for (int i = 0; i < _mapTrace2TraceStream.Count(); i++)
                    {
                        var oItem = _mapTrace2TraceStream.Values.ElementAt(i);
                        canHandle = oItem.CanHandleServiceRequest(OperationID);
                        if (canHandle)
                        {
                            break;
                        }
                    }
                }
            }

            return canHandle;
        }

        /// <summary>
        /// Returns null when OperationId is null or when neither the local table nor any registered
        /// stream handles it.
        /// </summary>
        public override ArgMap OnService(ServiceParameters svcParms)
        {
            ArgMap oRVal = null;
            if (svcParms.OperationId != null)
            {
                if (_SupportedOperations.ContainsKey(svcParms.OperationId))
                {
                    oRVal = _SupportedOperations[svcParms.OperationId](svcParms);
                }
                else
                {
                    // The stream is chosen under the lock but called after it is released, so a
                    // slow stream call doesn't block registration or lookups.
                    IInteropsServiceContract oITraceDataStreams = null;
                    lock (this)
                    {
                        for (int i = 0; i < _mapTrace2TraceStream.Count(); i++)
                        {
                            var oItem = _mapTrace2TraceStream.Values.ElementAt(i);
                            bool canHandle = oItem.CanHandleServiceRequest(svcParms.OperationId);
                            if (canHandle)
                            {
                                oITraceDataStreams = oItem;
                                break;
                            }
                        }
                    }
                    if (oITraceDataStreams != null)
                    {
                        oRVal = oITraceDataStreams.OnService(svcParms);
                    }
                }
            }

            return oRVal;
        }

        /// <summary>
        /// Any exception ends up in the map as ErrorCode -1 with the exception message instead of
        /// the trace-ID list.
        /// </summary>
        private ArgMap HandleGetTracesIds(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap oRetMap = new ArgMap();
            try
            {
                var traceIds = GetTracesIds();
                var oTraceIdsArgList = DataUtilities.Instance.ConvertToArgList(traceIds);

                // The result key repeats the operation ID, so callers read the reply under the
                // name they sent.
                oRetMap.Add("DataStreamInteropGetTraceIds", oTraceIdsArgList);
            }
            catch (Exception e)
            {
                errorCode = -1;
                oRetMap.Add("ErrorCode", errorCode);
                oRetMap.Add("ErrorDescription", e.Message);
            }
            return oRetMap;
        }


        /// <summary>
        /// A missing or non-string TraceId makes the lookup throw, and an unknown ID makes
        /// GetTraceInfo return null so ToArgArray throws; the catch turns each case into ErrorCode
        /// -1.
        /// </summary>
        private ArgMap HandleGetTraceInfo(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap oRetMap = new ArgMap();
            try
            {
                string traceId = parms.Payload["TraceId"] as string;
                var traceInfo = GetTraceInfo(traceId);

                oRetMap.Add("DataStreamInteropGetTraceInfo", traceInfo.ToArgArray());
            }
            catch (Exception e)
            {
                errorCode = -1;
                oRetMap.Add("ErrorCode", errorCode);
                oRetMap.Add("ErrorDescription", e.Message);
            }
            return oRetMap;
        }

        /// <summary>
        /// Replies with an empty ArgMap, because exceptions from the proxy call are not caught
        /// here.
        /// </summary>
        private ArgMap HandleDataStreamConnect(ServiceParameters parms)
        {
            DataStreamConnect();
            return new ArgMap();
        }

        private ArgMap HandleDataStreamDisconnect(ServiceParameters parms)
        {
            DataStreamDisconnect();
            return new ArgMap();
        }

        /// <summary>
        /// Reports availability false for this instance's OTraceDataStreams interop, keyed by
        /// _CommUniqueId; DataStreamDisconnect sends true.
        /// </summary>
        public void DataStreamConnect()
        {
            ApplicationInteropServiceProxy oInteropProxy = new ApplicationInteropServiceProxy();
            oInteropProxy.UpdateInteropAvailability(_CommUniqueId, InteropsServiceType.OTraceDataStreams, false);
        }

        public void DataStreamDisconnect()
        {
            ApplicationInteropServiceProxy oInteropProxy = new ApplicationInteropServiceProxy();
            oInteropProxy.UpdateInteropAvailability(_CommUniqueId, InteropsServiceType.OTraceDataStreams, true);
        }

        /// <summary>
        /// Copies the keys under the lock, so the caller's list stays valid when traces are
        /// registered or removed later.
        /// </summary>
        public List<string> GetTracesIds()
        {
            List<string> traceids = null;
            lock (this)
            {
                traceids = _mapTrace2TraceStream.Keys.ToList();
            }
            return traceids;
        }

        /// <summary>
        /// Returns null for an unknown ID; a registered contract that doesn't implement
        /// ITraceDataStreamInteropService makes the cast throw InvalidCastException.
        /// </summary>
        public TraceInfo GetTraceInfo(string traceId)
        {
            ITraceDataStreamInteropService oITraceDataStreamInterop = null;
            lock (this)
            {
                if (_mapTrace2TraceStream.ContainsKey(traceId))
                {
                    oITraceDataStreamInterop = (ITraceDataStreamInteropService)_mapTrace2TraceStream[traceId];
                }
            }
            if (oITraceDataStreamInterop != null)
            {
                return oITraceDataStreamInterop.TraceInfo;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetTraceInfo, the object returned here is shared with the map, so callers can use
        /// the stream after it has been unregistered.
        /// </summary>
        public ITraceDataStreamInteropService GetTraceStream(string traceid)
        {
            lock (this)
            {
                if (_mapTrace2TraceStream.ContainsKey(traceid))
                {
                    return (ITraceDataStreamInteropService)_mapTrace2TraceStream[traceid];
                }
            }
            return null;
        }

        public void RegisterTrace(string traceid, IInteropsServiceContract oTraceDataStreams)
        {
            lock (this)
            {
                // The indexer replaces any stream already registered under the same ID, so there
                // is at most one stream per trace ID.
                _mapTrace2TraceStream[traceid] = oTraceDataStreams;
            }
        }

        /// <summary>
        /// Removing an ID that isn't registered does nothing.
        /// </summary>
        public void UnRegisterTrace(string traceid)
        {
            lock (this)
            {
                if (_mapTrace2TraceStream.ContainsKey(traceid))
                {
                    _mapTrace2TraceStream.Remove(traceid);
                }
            }
        }

        public void Destroy()
        {
        }

        public override void Dispose()
        {
            this.KFDestroy();
            this.Destroy();
        }

        /// <summary>
        /// Derived classes may override this; the base class has no export groups and returns null,
        /// not an empty list.
        /// </summary>
        public virtual IList<ExportTraceGroup> GetExportTraceGroup()
        {
            return null;
        }
    }
}
