/*
 * Wraps one remote trace data streaming source, found through the application interop service, as
 * a typed X/Y trace proxy. Every request goes through the shared CommunicationManager to a remote
 * method whose name is the trace id followed by a fixed suffix. Synchronous getters use CallWait
 * and turn a nonzero ErrorCode in the reply into a BenchVueException. The asynchronous trace
 * fetches deliver their results through TraceDataAvailableEvent and their errors through
 * DataStreamErrorRaisedEvent. GetTraceXData and GetTraceYData turn asynchronous calls into
 * blocking ones by waiting on a ManualResetEvent that the reply handler sets.
 */
namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.CommunicationsFabric.Protocol;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class TraceDataStreamSourceInteropProxy<X, Y> : IDisposable
    {
        /// <summary>
        /// Taken from CommunicationManager.Instance during connection, so every proxy in the
        /// process uses this same manager.
        /// </summary>
        private ICommunicationManager _CommManager = null;
        /// <summary>
        /// Plugin name of the streaming service found at connection time; every call is addressed
        /// to it, and it stays null if no service was found.
        /// </summary>
        private String _SourceName = null;
        private String _ResourceDescription = null;
        /// <summary>
        /// Prefix of every remote method name; for a trace id "T1" the info call goes to
        /// "T1DataStreamInteropGetTraceInfo", and the reply is read under that same key.
        /// </summary>
        private String _TraceId = null;

        /// <summary>
        /// Written by the Y reply handler on the communication thread and read by GetTraceYData
        /// after its event is set.
        /// </summary>
        private Y[] _GetTraceYDataResult = null;
        private X[] _GetTraceXDataResult = null;

        /// <summary>
        /// Created on first use in the signaled state, so the first WaitOne in a fetch passes at
        /// once; Dispose closes it.
        /// </summary>
        private ManualResetEvent _GetTraceYDataEvent = null;
        private ManualResetEvent _GetTraceXDataEvent = null;

        /// <summary>
        /// Shared by the X and Y fetches; both run under lock(this), so only one blocking fetch
        /// uses it at a time.
        /// </summary>
        private BenchVueException _LastOperationException = null;

        /// <summary>
        /// oDataRequest is null when the reply does not echo a TraceDataRequestParam.
        /// </summary>
        public delegate void delegateTraceDataAvailable(TraceDataRequestParam<X, Y> oDataRequest, DataTrace<X, Y> oTraceData);
        public event delegateTraceDataAvailable TraceDataAvailableEvent;

        public delegate void delegateDataStreamErrorRaised(BenchVueException oExp);
        /// <summary>
        /// Raised for nonzero ErrorCode replies and for transport errors of the asynchronous trace
        /// data calls; exceptions thrown by its handlers are swallowed.
        /// </summary>
        internal event delegateDataStreamErrorRaised DataStreamErrorRaisedEvent;

        /// <summary>
        /// The trace id is stored before connecting because every later remote method name is built
        /// from it.
        /// </summary>
        public TraceDataStreamSourceInteropProxy(String resourceDescription, String traceid)
        {
            _TraceId = traceid;
            _ResourceDescription = resourceDescription;
            ConnectToSourceService();
        }

        /// <summary>
        /// Finds the streaming source service for the resource description and waits for it to
        /// become ready, passing 4000 to WaitForServiceReady. Failures are written to the console
        /// and not rethrown, so the constructor still returns; when no service is found,
        /// _SourceName stays null.
        /// </summary>
        private void ConnectToSourceService()
        {
            RemoteConnection.Establish();
            _CommManager = CommunicationManager.Instance;
            try
            {
                ApplicationInteropServiceProxy oAppInteropSrvProxy = new ApplicationInteropServiceProxy();
                InteropApplication oTraceStreamingSrv = oAppInteropSrvProxy.GetInteropService(InteropsServiceType.ApplicationDataStreamingSource, _ResourceDescription);
                if (null == oTraceStreamingSrv)
                {
                    throw new Exception("Application Trace Data Streaming Source service is not available");
                }
                _SourceName = oTraceStreamingSrv.PluginName;

                if (!MUtilities.WaitForServiceReady(_SourceName, 4000, _CommManager))
                {
                    throw new Exception("Failed to find a service!");
                }
            }
            catch (Exception oException)
            {
                Console.WriteLine(oException.Message);
            }
        }

        /// <summary>
        /// Throws a BenchVueException when ErrorCode is nonzero, with ErrorDescription as its text
        /// or an empty string when that key is missing. A zero code returns normally, so callers
        /// then return their default value.
        /// </summary>
        private void HandleError(ArgMap retVal)
        {
            int status = (int)retVal["ErrorCode"];
            if (0 != status)
            {
                String strDescription = "";
                if (retVal.ContainsKey("ErrorDescription"))
                {
                    strDescription = (String)retVal["ErrorDescription"];
                }
                throw new BenchVueException(status, strDescription);
            }
        }

        /// <summary>
        /// Returns null when the reply has neither the result key nor a nonzero ErrorCode.
        /// </summary>
        public TraceInfo GetTraceInfo
        {
            get
            {
                var args = new ArgMap();
                args.Add("TraceId", _TraceId);
                ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetTraceInfo", args, Constant.DefaultKFCallTimeout);
                TraceInfo oTraceInfo = null;
                if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetTraceInfo"))
                {
                    oTraceInfo = new TraceInfo(retVal[_TraceId + "DataStreamInteropGetTraceInfo"] as ArgMap);
                }
                else if (retVal.ContainsKey("ErrorCode"))
                {
                    HandleError(retVal);
                }
                return oTraceInfo;
            }
        }

        /// <summary>
        /// The result is unboxed straight to long, so the reply must hold a long under the key; 0
        /// is returned when the key and a nonzero ErrorCode are both absent.
        /// </summary>
        public long GetTraceLength
        {
            get
            {
                var args = new ArgMap();
                args.Add("TraceId", _TraceId);
                ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetTraceLength", args, Constant.DefaultKFCallTimeout);
                long lLength = 0;
                if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetTraceLength"))
                {
                    lLength = (long)retVal[_TraceId + "DataStreamInteropGetTraceLength"];
                }
                else if (retVal.ContainsKey("ErrorCode"))
                {
                    HandleError(retVal);
                }
                return lLength;
            }
        }

        /// <summary>
        /// Sends no TraceDataRequestParam; the reply reaches GetTraceDataResultHandler and
        /// transport errors reach AsynResultHandler.
        /// </summary>
        public void GetTraceDataAsyn()
        {
            var args = new ArgMap();
            _CommManager.Call(_CommManager.ServiceNode, _SourceName,
                 _TraceId + "DataStreamInteropGetTraceData",
                 args,
                 GetTraceDataResultHandler,
                 AsynResultHandler
                 );
        }

        /// <summary>
        /// Same remote method as GetTraceDataAsyn, but the request parameters are sent as an arg
        /// array under "TraceDataRequestParam".
        /// </summary>
        public void GetTraceDataAsync(TraceDataRequestParam<X, Y> oDataRequest)
        {
            var args = new ArgMap();
            args.Add("TraceDataRequestParam", oDataRequest.ToArgArray());
            _CommManager.Call(_CommManager.ServiceNode, _SourceName,
                 _TraceId + "DataStreamInteropGetTraceData",
                 args,
                 GetTraceDataResultHandler,
                 AsynResultHandler
                 );
        }

        /// <summary>
        /// Calls the in-range remote method, but its reply is decoded by GetTraceDataResultHandler,
        /// which only reads the ..GetTraceData key, so subscribers receive range data only when it
        /// arrives under that key.
        /// </summary>
        public void GetTraceDataInRangeAsync(TraceDataRequestParam<X, Y> oDataRequest)
        {
            var args = new ArgMap();
            args.Add("TraceDataRequestParam", oDataRequest.ToArgArray());
            _CommManager.Call(_CommManager.ServiceNode, _SourceName,
                      _TraceId + "DataStreamInteropGetTraceDataInRange",
                      args,
                      GetTraceDataResultHandler,
                      AsynResultHandler
                      );
        }

        /// <summary>
        /// The trace is decoded only when TraceDataAvailableEvent has a subscriber, so with none
        /// the reply is dropped. Exceptions from decoding or from subscribers are rethrown on the
        /// communication thread. On the error branch, a zero ErrorCode or no error subscriber means
        /// nothing is raised.
        /// </summary>
        private void GetTraceDataResultHandler(ArgMap result)
        {
            DataTrace<X, Y> oTraceData = null;
            if (result.ContainsKey(_TraceId + "DataStreamInteropGetTraceData"))
            {
                TraceDataRequestParam<X, Y> oDataRequest = null;
                if (null != TraceDataAvailableEvent)
                {
                    try
                    {
                        oTraceData = new DataTrace<X, Y>(result[_TraceId + "DataStreamInteropGetTraceData"] as ArgMap);
                        if (result.ContainsKey("TraceDataRequestParam"))
                        {
                            ArgMap map = (ArgMap)result["TraceDataRequestParam"];
                            oDataRequest = new TraceDataRequestParam<X, Y>(map);
                        }
                        TraceDataAvailableEvent(oDataRequest, oTraceData);
                    }
                    catch (Exception oException)
                    {
                        throw oException;
                    }
                }
            }
            else if (result.ContainsKey("ErrorCode"))
            {
                int status = (int)result["ErrorCode"];
                if (0 != status && null != DataStreamErrorRaisedEvent)
                {
                    try
                    {
                        String strDescription = "";
                        if (result.ContainsKey("ErrorDescription"))
                        {
                            strDescription = (String)result["ErrorDescription"];
                        }
                        BenchVueException oExp = new BenchVueException(status, strDescription);
                        DataStreamErrorRaisedEvent(oExp);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Receives the transport-level error message of an asynchronous trace data call and wraps
        /// it in a BenchVueException with a null second argument.
        /// </summary>
        private void AsynResultHandler(string ErrorMessage)
        {
            if (null != DataStreamErrorRaisedEvent)
            {
                try
                {
                    BenchVueException oExp = new BenchVueException(ErrorMessage, null);
                    DataStreamErrorRaisedEvent(oExp);
                }
                catch { }
            }
        }

        /// <summary>
        /// Blocks until the Y reply or an error arrives, with no timeout. lock(this) also excludes
        /// GetTraceXData, because both fetches share _LastOperationException.
        /// </summary>
        public Y[] GetTraceYData(TraceDataRequestParam<X, Y> oDataRequest)
        {
            Y[] values = null;
            lock (this)
            {
                if (_GetTraceYDataEvent == null)
                {
                    _GetTraceYDataEvent = new ManualResetEvent(true);
                }

                // Cleared before the call so a value or exception left by an earlier fetch is
                // never returned.
                _GetTraceYDataResult = null;
                _LastOperationException = null;

                var args = new ArgMap();
                args.Add("TraceDataRequestParam", oDataRequest.ToArgArray());
                // Waits for any earlier reply to set the event, then resets it before Call so the
                // second WaitOne blocks until one of the two handlers runs.
                _GetTraceYDataEvent.WaitOne();
                _GetTraceYDataEvent.Reset();
                _CommManager.Call(_CommManager.ServiceNode, _SourceName,
                     _TraceId + "DataStreamInteropGetTraceYData",
                     args,
                     GetTraceYDataResultHandler, GetTraceYDataErrorHandler
                     );

                _GetTraceYDataEvent.WaitOne();
                // An error stored by either handler is rethrown here on the caller's thread.
                if (null != _LastOperationException)
                {
                    throw _LastOperationException;
                }
                values = _GetTraceYDataResult;
            }
            return values;
        }

        /// <summary>
        /// Reads the key "DataStreamInteropGetTraceYData" without the trace id prefix. A reply with
        /// ErrorCode 0 and no data leaves the result null and raises no exception.
        /// </summary>
        private void GetTraceYDataResultHandler(ArgMap result)
        {
            this._GetTraceYDataResult = null;
            if (result.ContainsKey("DataStreamInteropGetTraceYData"))
            {
                _GetTraceYDataResult = GenericParameterArithmetic<Y>.GetGenericArrayValue(result, "DataStreamInteropGetTraceYData");
            }
            else if (result.ContainsKey("ErrorCode"))
            {
                int status = (int)result["ErrorCode"];
                if (0 != status)
                {
                    String strDescription = "";
                    if (result.ContainsKey("ErrorDescription"))
                    {
                        strDescription = (String)result["ErrorDescription"];
                    }
                    _LastOperationException = new BenchVueException(status, strDescription);
                }
            }
            // The event is set last, after the result or exception has been stored, so the waiting
            // caller sees the final values.
            this._GetTraceYDataEvent.Set();
        }

        /// <summary>
        /// Transport failures end the wait with an exception that GetTraceYData rethrows.
        /// </summary>
        private void GetTraceYDataErrorHandler(string ErrorMessage)
        {
            _LastOperationException = new BenchVueException(ErrorMessage, null);
            _GetTraceYDataEvent.Set();
        }

        /// <summary>
        /// Mirrors GetTraceYData for the X values, using its own event and result field but the
        /// same lock and exception field.
        /// </summary>
        public X[] GetTraceXData(TraceDataRequestParam<X, Y> oDataRequest)
        {
            X[] values = null;
            lock (this)
            {
                if (_GetTraceXDataEvent == null)
                {
                    _GetTraceXDataEvent = new ManualResetEvent(true);
                }

                _GetTraceXDataResult = null;
                _LastOperationException = null;

                var args = new ArgMap();
                args.Add("TraceDataRequestParam", oDataRequest.ToArgArray());
                // Passes at once on the first call because the event starts signaled; the Reset
                // makes the wait after Call block until a handler sets it.
                _GetTraceXDataEvent.WaitOne();
                _GetTraceXDataEvent.Reset();
                _CommManager.Call(_CommManager.ServiceNode, _SourceName,
                     _TraceId + "DataStreamInteropGetTraceXData",
                     args,
                     GetTraceXDataResultHandler, GetTraceXDataErrorHandler
                     );

                _GetTraceXDataEvent.WaitOne();
                if (null != _LastOperationException)
                {
                    throw _LastOperationException;
                }
                values = _GetTraceXDataResult;
            }
            return values;
        }

        /// <summary>
        /// Reads "DataStreamInteropGetTraceXData" without the trace id prefix; with ErrorCode 0 and
        /// no data the result is null and no exception is stored.
        /// </summary>
        private void GetTraceXDataResultHandler(ArgMap result)
        {
            this._GetTraceXDataResult = null;
            if (result.ContainsKey("DataStreamInteropGetTraceXData"))
            {
                _GetTraceXDataResult = GenericParameterArithmetic<X>.GetGenericArrayValue(result, "DataStreamInteropGetTraceXData");
            }
            else if (result.ContainsKey("ErrorCode"))
            {
                int status = (int)result["ErrorCode"];
                if (0 != status)
                {
                    String strDescription = "";
                    if (result.ContainsKey("ErrorDescription"))
                    {
                        strDescription = (String)result["ErrorDescription"];
                    }
                    _LastOperationException = new BenchVueException(status, strDescription);
                }
            }
            this._GetTraceXDataEvent.Set();
        }

        /// <summary>
        /// Stores the transport error and releases the waiting GetTraceXData caller.
        /// </summary>
        private void GetTraceXDataErrorHandler(string ErrorMessage)
        {
            _LastOperationException = new BenchVueException(ErrorMessage, null);
            _GetTraceXDataEvent.Set();
        }

        /// <summary>
        /// Asks the source to clamp [xstart, xEnd] to a valid range. Both bounds are written only
        /// when both keys are present in the reply.
        /// </summary>
        public void GetValidTraceDataIndexRange(X xstart, X xEnd, out X validStart, out X validEnd)
        {
            var args = new ArgMap();
            GenericParameterArithmetic<X>.SetGenericParameterValue(args, "XStart", xstart);
            GenericParameterArithmetic<X>.SetGenericParameterValue(args, "XEnd", xEnd);

            // Preset so both out values are defined even if the reply has neither the bounds nor a
            // nonzero ErrorCode.
            validStart = GenericParameterArithmetic<X>.NullValue;
            validEnd = GenericParameterArithmetic<X>.NullValue;

            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetValidTraceDataIndexRange", args, Constant.DefaultKFCallTimeout);
            if (retVal.ContainsKey("validStart") && retVal.ContainsKey("validEnd"))
            {
                validStart = GenericParameterArithmetic<X>.GetGenericParameterValue(retVal, "validStart");
                validEnd = GenericParameterArithmetic<X>.GetGenericParameterValue(retVal, "validEnd");
                return;
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
                return;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the reply lacks the measurement list and has no
        /// nonzero ErrorCode.
        /// </summary>
        public List<String> GetAvailableMeasurements()
        {
            List<String> measurementList = null;
            var args = new ArgMap();
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetAvailableMeasurements", args, Constant.DefaultKFCallTimeout);
            if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetAvailableMeasurements"))
            {
                ArgList argList = retVal[_TraceId + "DataStreamInteropGetAvailableMeasurements"] as ArgList;
                measurementList = DataUtilities.Instance.ConvertArgListToGenericList<String>(argList);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }
            return measurementList;
        }

        /// <summary>
        /// The range is sent as a start and a span, not as start and end, together with the
        /// requested measurement names as an ArgList.
        /// </summary>
        public TraceMeasurements GetMeasurementsOnDataRange(X xstart, X xspan, List<String> measurementList)
        {
            var args = new ArgMap();
            GenericParameterArithmetic<X>.SetGenericParameterValue(args, "XStart", xstart);
            GenericParameterArithmetic<X>.SetGenericParameterValue(args, "XSpan", xspan);
            args.Add("measurementList", DataUtilities.Instance.ConvertToArgList(measurementList));
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetMeasurementsOnDataRange", args, Constant.DefaultKFCallTimeout);

            TraceMeasurements oTraceMeasurements = null;
            if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetMeasurementsOnDataRange"))
            {
                oTraceMeasurements = new TraceMeasurements(retVal[_TraceId + "DataStreamInteropGetMeasurementsOnDataRange"] as ArgMap);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }
            return oTraceMeasurements;
        }

        /// <summary>
        /// Sends the measurement names to the same remote method that the parameterless overload
        /// calls with an empty ArgMap.
        /// </summary>
        public TraceMeasurements GetMeasurements(List<String> measurementList)
        {
            var args = new ArgMap();
            args.Add("measurementList", DataUtilities.Instance.ConvertToArgList(measurementList));
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetMeasurements", args, Constant.DefaultKFCallTimeout);

            TraceMeasurements oTraceMeasurements = null;
            if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetMeasurements"))
            {
                oTraceMeasurements = new TraceMeasurements(retVal[_TraceId + "DataStreamInteropGetMeasurements"] as ArgMap);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }
            return oTraceMeasurements;
        }

        /// <summary>
        /// Same call with no measurement list; the result is null when the reply lacks the result
        /// key.
        /// </summary>
        public TraceMeasurements GetMeasurements()
        {
            var args = new ArgMap();
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetMeasurements", args, Constant.DefaultKFCallTimeout);

            TraceMeasurements oTraceMeasurements = null;
            if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetMeasurements"))
            {
                oTraceMeasurements = new TraceMeasurements(retVal[_TraceId + "DataStreamInteropGetMeasurements"] as ArgMap);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }
            return oTraceMeasurements;
        }

        /// <summary>
        /// The traceId argument is not sent; the remote method is chosen by _TraceId from
        /// construction. Returns an empty list, not null, when no annotations key is present.
        /// </summary>
        public List<TraceAnnotation<X>> GetAnnotations(String traceId)
        {
            var args = new ArgMap();
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetAnnotations", args, Constant.DefaultKFCallTimeout);

            List<TraceAnnotation<X>> traceAnnotationList = new List<TraceAnnotation<X>>();
            if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetAnnotations"))
            {
                ArgList argList = retVal[_TraceId + "DataStreamInteropGetAnnotations"] as ArgList;
                for (int i = 0; i < argList.Count; i++)
                {
                    // Each entry must be an ArgMap; a different entry type reaches the
                    // TraceAnnotation constructor as null.
                    TraceAnnotation<X> traceAnnotation = new TraceAnnotation<X>(argList[i] as ArgMap);
                    traceAnnotationList.Add(traceAnnotation);
                }
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }
            return traceAnnotationList;
        }

        /// <summary>
        /// As with GetAnnotations, the traceId argument is unused and _TraceId selects the remote
        /// method; the result is null when the reply lacks the result key.
        /// </summary>
        public TraceStatistics<X, Y> GetTraceStatistics(String traceId)
        {
            var args = new ArgMap();
            ArgMap retVal = _CommManager.CallWait(_CommManager.ServiceNode, _SourceName, _TraceId + "DataStreamInteropGetTraceStatistics", args, Constant.DefaultKFCallTimeout);
            TraceStatistics<X, Y> oTraceStats = null;
            if (retVal.ContainsKey(_TraceId + "DataStreamInteropGetTraceStatistics"))
            {
                oTraceStats = new TraceStatistics<X, Y>(retVal[_TraceId + "DataStreamInteropGetTraceStatistics"] as ArgMap);
            }
            else if (retVal.ContainsKey("ErrorCode"))
            {
                HandleError(retVal);
            }
            return oTraceStats;
        }
        /// <summary>
        /// Closes the ManualResetEvents of the X and Y fetches; the shared CommunicationManager is
        /// left as is.
        /// </summary>
        public void Dispose()
        {
            // The events are created only by the first X or Y fetch, so either may still be null
            // here.
            if (_GetTraceYDataEvent != null) _GetTraceYDataEvent.Close();
            if (_GetTraceXDataEvent != null) _GetTraceXDataEvent.Close();
        }
    }
}
