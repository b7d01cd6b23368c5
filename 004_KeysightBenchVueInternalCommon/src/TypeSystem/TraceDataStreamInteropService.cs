/*
 * Serves one trace's data to remote callers through the communications fabric. Each subclass
 * supplies the data by implementing the abstract members for its X and Y types. The constructor
 * stores the TraceInfo, then registers twelve handlers in _SupportedOperations, each keyed by the
 * trace's TraceId followed by an operation suffix. Each handler reads its arguments from
 * parms.Payload, calls the matching abstract member and returns the result in an ArgMap, mostly
 * under that same operation key. Any exception inside a handler is caught and returned as
 * ErrorCode -1 with the exception message, so errors reach the caller as data rather than as
 * thrown exceptions.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    /// <summary>
    /// Lets a caller read a trace's identity and length without knowing the X and Y types of the
    /// generic service.
    /// </summary>
    public interface ITraceDataStreamInteropService
    {
        string TraceId { get; }
        TraceInfo TraceInfo { get; }
        /// <summary>
        /// In TraceDataStreamInteropService, both TraceInfo and GetTraceInfo return the same stored
        /// _TraceInfo object.
        /// </summary>
        TraceInfo GetTraceInfo { get; }
        long GetTraceLength { get; }
    }

    /// <summary>
    /// Redeclares GetTraceLength, which hides the base interface's member; the single public
    /// GetTraceLength property of TraceDataStreamInteropService implements both.
    /// </summary>
    public interface IGenericTraceDataStreamInteropService<X, Y> : ITraceDataStreamInteropService
    {
        long GetTraceLength { get; }
        DataTrace<X, Y> GetTraceData(TraceDataRequestParam<X, Y> oDataRequest);
        DataTrace<X, Y> GetTraceDataInRange(TraceDataRequestParam<X, Y> oDataRequest);
        Y[] GetTraceYData(TraceDataRequestParam<X, Y> oDataRequest);
        X[] GetTraceXData(TraceDataRequestParam<X, Y> oDataRequest);
        DataTrace<X, Y> GetTraceData();
        
        /// <summary>
        /// The handler treats a return of 0 as success, and only then sends the startIndex and span
        /// outputs.
        /// </summary>
        int GetValidTraceDataIndexRange(X xstart, X xspan, out X startIndex, out X span);
        
        List<string> GetAvailableMeasurements();

        TraceMeasurements GetMeasurementsOnDataRange(X xstart, X xspan, List<string> measurementList);

        TraceMeasurements GetMeasurements(List<string> measurementList);

        TraceMeasurements GetMeasurements();
        List<TraceAnnotation<X>> GetAnnotations();

        TraceStatistics<X, Y> GetTraceStatistics();
    }

    /// <summary>
    /// Subclasses implement the abstract data members, and this base class turns incoming service
    /// calls into calls on them.
    /// </summary>
    public abstract class TraceDataStreamInteropService<X, Y> : InteropsService, IDisposable, IGenericTraceDataStreamInteropService<X, Y>
    {
        public abstract long GetTraceLength { get; }
        public abstract DataTrace<X, Y> GetTraceData(TraceDataRequestParam<X, Y> oDataRequest);
        public abstract DataTrace<X, Y> GetTraceDataInRange(TraceDataRequestParam<X, Y> oDataRequest);
        public abstract Y[] GetTraceYData(TraceDataRequestParam<X, Y> oDataRequest);
        public abstract X[] GetTraceXData(TraceDataRequestParam<X, Y> oDataRequest);
        public abstract DataTrace<X, Y> GetTraceData();
        public abstract int GetValidTraceDataIndexRange(X xstart, X xspan, out X startIndex, out X span);
        public abstract List<string> GetAvailableMeasurements();
        public abstract TraceMeasurements GetMeasurementsOnDataRange(X xstart, X xspan, List<string> measurementList);
        public abstract TraceMeasurements GetMeasurements(List<string> measurementList);
        public abstract TraceMeasurements GetMeasurements();
        public abstract List<TraceAnnotation<X>> GetAnnotations();
        public abstract TraceStatistics<X, Y> GetTraceStatistics();

        /// <summary>
        /// Set once by the constructor. Its TraceId prefixes every registered operation name and
        /// most result keys.
        /// </summary>
        protected TraceInfo _TraceInfo = null;

        /// <summary>
        /// _TraceInfo must be assigned before PopulateOperations runs, because every key built
        /// there reads _TraceInfo.TraceId; a null oTraceInfo makes that first read throw.
        /// </summary>
        public TraceDataStreamInteropService(TraceInfo oTraceInfo, string kfName)
            : base(kfName, InteropsServiceType.Data)
        {
            _TraceInfo = oTraceInfo;
            PopulateOperations();
        }

        private void PopulateOperations()
        {

            // Each operation name is TraceId plus a fixed suffix; for example, a TraceId of "T1"
            // gives "T1DataStreamInteropGetTraceData". The twelve suffixes are all distinct, so no
            // Dictionary.Add call below meets a duplicate key.
            _SupportedOperations = new Dictionary<string, KCFServiceDelegate>();

            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceInfo", new KCFServiceDelegate(HandleGetTraceInfo));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceLength", new KCFServiceDelegate(HandleGetTraceLength));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceData", new KCFServiceDelegate(HandleGetTraceData));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceDataInRange", new KCFServiceDelegate(HandleGetTraceDataInRange));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceYData", new KCFServiceDelegate(HandleGetTraceYData));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceXData", new KCFServiceDelegate(HandleGetTraceXData));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetValidTraceDataIndexRange", new KCFServiceDelegate(HandleGetValidTraceDataIndexRange));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetAvailableMeasurements", new KCFServiceDelegate(HandleGetAvailableMeasurements));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetMeasurements", new KCFServiceDelegate(HandleGetMeasurements));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetMeasurementsOnDataRange", new KCFServiceDelegate(HandleGetMeasurementsOnDataRange));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetAnnotations", new KCFServiceDelegate(HandleGetAnnotations));
            _SupportedOperations.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceStatistics", new KCFServiceDelegate(HandleGetTraceStatistics));
        }

        /// <summary>
        /// Dispose calls this method. Its body is empty, so it releases nothing.
        /// </summary>
        private void KFDestroy()
        {
        }

        #region HANDLERS

        /// <summary>
        /// Picks the whole trace or a slice. If XStart and XSpan both equal NullValue, or the
        /// payload has no TraceDataRequestParam, it calls the parameterless GetTraceData. If either
        /// one is set, for example XStart set and XSpan null, the request goes to the ranged
        /// overload.
        /// </summary>
        ArgMap HandleGetTraceData(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                DataTrace<X, Y> oTrace = null;
                if (parms.Payload.ContainsKey("TraceDataRequestParam")){
                    TraceDataRequestParam<X, Y> oDataRequest = new TraceDataRequestParam<X, Y>((ArgMap)parms.Payload["TraceDataRequestParam"]);
                    if (GenericParameterArithmetic<X>.EqualTo(oDataRequest.XStart, GenericParameterArithmetic<X>.NullValue) && GenericParameterArithmetic<X>.EqualTo(oDataRequest.XSpan, GenericParameterArithmetic<X>.NullValue))
                    {
                        oTrace = this.GetTraceData();
                    }
                    else
                    {
                        oTrace = this.GetTraceData(oDataRequest);
                    }
                    // The request is echoed back under this key so the caller can match the reply
                    // to its request.
                    results.Add("TraceDataRequestParam", parms.Payload["TraceDataRequestParam"]);
                }
                else
                {
                    oTrace = this.GetTraceData();
                }
                // If a later step throws, the echoed request entry added above stays in the map
                // alongside the error fields.
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceData", oTrace.ToArgArray());
            }
            catch (Exception exp)
            {
                // The caller sees failure only through these two entries. The reply still comes
                // back as a normal return value.
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        /// <summary>
        /// Always uses the ranged overload. The result is stored under the GetTraceData key, not
        /// under a key ending in InRange.
        /// </summary>
        ArgMap HandleGetTraceDataInRange(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                DataTrace<X, Y> oTrace = null;
                if (parms.Payload.ContainsKey("TraceDataRequestParam"))
                {
                    TraceDataRequestParam<X, Y> oDataRequest = new TraceDataRequestParam<X, Y>((ArgMap)parms.Payload["TraceDataRequestParam"]);
                    oTrace = this.GetTraceDataInRange(oDataRequest);
                }
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceData", oTrace.ToArgArray());
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        ArgMap HandleGetTraceYData(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                Y[] oTrace = null;
                if (parms.Payload.ContainsKey("TraceDataRequestParam"))
                {
                    TraceDataRequestParam<X, Y> oDataRequest = new TraceDataRequestParam<X, Y>((ArgMap)parms.Payload["TraceDataRequestParam"]);
                    oTrace = this.GetTraceYData(oDataRequest);
                }

                // When there is no array, the reply holds neither a data entry nor error fields.
                if (oTrace != null)
                {
                    // Unlike most handlers, the key has no TraceId prefix. SetGenericArrayValue
                    // chooses how the Y array is stored in the map.
                    GenericParameterArithmetic<Y>.SetGenericArrayValue(results, "DataStreamInteropGetTraceYData", oTrace);
                }
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        ArgMap HandleGetTraceXData(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                X[] oTrace = null;
                if (parms.Payload.ContainsKey("TraceDataRequestParam"))
                {
                    TraceDataRequestParam<X, Y> oDataRequest = new TraceDataRequestParam<X, Y>((ArgMap)parms.Payload["TraceDataRequestParam"]);
                    oTrace = this.GetTraceXData(oDataRequest);
                }

                if (oTrace != null)
                {
                    // The X array is likewise stored under a key with no TraceId prefix.
                    GenericParameterArithmetic<X>.SetGenericArrayValue(results, "DataStreamInteropGetTraceXData", oTrace);
                }
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        /// <summary>
        /// The value sent as XEnd is passed as the xspan argument. A non-zero code from
        /// GetValidTraceDataIndexRange is still returned under the operation key, but without
        /// validStart, validEnd or ErrorCode entries.
        /// </summary>
        ArgMap HandleGetValidTraceDataIndexRange(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                X xstart = GenericParameterArithmetic<X>.GetGenericParameterValue(parms.Payload, "XStart");
                X xspan = GenericParameterArithmetic<X>.GetGenericParameterValue(parms.Payload, "XEnd");
                X startIndex = GenericParameterArithmetic<X>.NullValue;
                X span = GenericParameterArithmetic<X>.NullValue;
                errorCode = this.GetValidTraceDataIndexRange(xstart, xspan, out startIndex, out span);
                if (errorCode == 0)
                {
                    GenericParameterArithmetic<X>.SetGenericParameterValue(results, "validStart", startIndex);
                    GenericParameterArithmetic<X>.SetGenericParameterValue(results, "validEnd", span);
                }
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetValidTraceDataIndexRange", errorCode);
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        ArgMap HandleGetAvailableMeasurements(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                List<String> availableMeasurements = this.GetAvailableMeasurements();
                // The measurement names are converted to an ArgList so they can be placed in the
                // ArgMap.
                ArgList oResult = DataUtilities.Instance.ConvertToArgList(availableMeasurements);
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetAvailableMeasurements", oResult);
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }
        /// <summary>
        /// Needs XStart, XSpan and measurementList in the payload. Unlike HandleGetMeasurements, it
        /// has no fallback when the list is missing.
        /// </summary>
        ArgMap HandleGetMeasurementsOnDataRange(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                X xstart = GenericParameterArithmetic<X>.GetGenericParameterValue(parms.Payload, "XStart");
                X xspan = GenericParameterArithmetic<X>.GetGenericParameterValue(parms.Payload, "XSpan");
                // The 'as' cast yields null when the entry is present but is not an ArgList.
                ArgList argList = parms.Payload["measurementList"] as ArgList;
                List<String> measurementList = DataUtilities.Instance.ConvertArgListToGenericList<String>(argList);

                TraceMeasurements oMeasurement = this.GetMeasurementsOnDataRange(xstart, xspan, measurementList);
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetMeasurementsOnDataRange", oMeasurement.ToArgArray());
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }
        /// <summary>
        /// If the payload has a measurementList, only those measurements are requested; otherwise
        /// the parameterless overload decides which ones to return.
        /// </summary>
        ArgMap HandleGetMeasurements(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                TraceMeasurements oMeasurement = null;
                if (parms.Payload.ContainsKey("measurementList")){                    
                        ArgList argList = parms.Payload["measurementList"] as ArgList;
                        List<String> measurementList = DataUtilities.Instance.ConvertArgListToGenericList<String>(argList);
                        oMeasurement = this.GetMeasurements(measurementList);
                }
                else
                {
                    oMeasurement = this.GetMeasurements();
                }

                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetMeasurements", oMeasurement.ToArgArray());
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }
        ArgMap HandleGetAnnotations(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                // Each annotation is serialized by its own ToArgArray, in list order. An empty
                // annotation list gives an empty ArgList.
                List<TraceAnnotation<X>> oAnnotationList = this.GetAnnotations();
                ArgList oResult = new ArgList();
                for (int i = 0; i < oAnnotationList.Count(); i++)
                {
                    TraceAnnotation<X> oAnnotation = oAnnotationList[i];
                    oResult.Add(oAnnotation.ToArgArray());
                }
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetAnnotations", oResult);
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }
        ArgMap HandleGetTraceStatistics(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                TraceStatistics<X, Y> oStats = null;
                oStats = GetTraceStatistics();
                // A null statistics object throws here and is reported through the error fields.
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceStatistics", oStats.ToArgArray());
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }
        #endregion

        /// <summary>
        /// Reads the stored TraceInfo on every call, so it matches the prefix used in the operation
        /// keys.
        /// </summary>
        public string TraceId
        {
            get
            {
                return _TraceInfo.TraceId;
            }
        }
        public TraceInfo TraceInfo
        {
            get
            {
                return _TraceInfo;
            }
        }

        public TraceInfo GetTraceInfo
        {
            get
            {
                return _TraceInfo;
            }
        }

        /// <summary>
        /// The length comes from the subclass's GetTraceLength property and is sent as a long.
        /// </summary>
        ArgMap HandleGetTraceLength(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                object strTraceId = parms.Payload["TraceId"];
                long size = GetTraceLength;
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceLength", size);
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        ArgMap HandleGetTraceInfo(ServiceParameters parms)
        {
            int errorCode = 0;
            ArgMap results = new ArgMap();
            try
            {
                object strTraceId = parms.Payload["TraceId"];
                TraceInfo oInfo = GetTraceInfo;
                // The TraceInfo is sent in serialized form, from its ToArgArray, not as the object
                // itself.
                results.Add(_TraceInfo.TraceId + "DataStreamInteropGetTraceInfo", oInfo.ToArgArray());
            }
            catch (Exception exp)
            {
                errorCode = -1;
                results.Add("ErrorCode", errorCode);
                results.Add("ErrorDescription", exp.Message);
            }
            return results;
        }

        /// <summary>
        /// Runs KFDestroy and nothing more.
        /// </summary>
        public override void Dispose()
        {
            KFDestroy();
        }
    }
}
