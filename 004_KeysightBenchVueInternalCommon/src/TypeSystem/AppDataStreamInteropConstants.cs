/*
 * Defines string constants, one per data stream interop operation or event, each equal to its own
 * field name. The operations cover connecting and disconnecting, starting and stopping a datalog,
 * trace information and data queries, trace selection, measurements, annotations and statistics.
 * The two names ending in "Event" name notifications. Because these are const fields, their values
 * are compiled into every assembly that uses them, so changing a value means rebuilding those
 * assemblies.
 */
namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    /// <summary>
    /// Holds only constants. Each value matches its field name exactly, so a name received at
    /// runtime can be compared directly with these fields by plain string equality.
    /// </summary>
    public class AppDataStreamInteropConstants
    {
        public const string DataStreamInteropConnect = "DataStreamInteropConnect";
        public const string DataStreamInteropDisconnect = "DataStreamInteropDisconnect";
        public const string DataStreamInteropStartDatalog = "DataStreamInteropStartDatalog";
        public const string DataStreamInteropStopDatalog = "DataStreamInteropStopDatalog";
        public const string DataStreamInteropGetTraceInfo = "DataStreamInteropGetTraceInfo";
        public const string DataStreamInteropGetTraceLength = "DataStreamInteropGetTraceLength";
        public const string DataStreamInteropGetValidTraceDataIndexRange = "DataStreamInteropGetValidTraceDataIndexRange";
        public const string DataStreamInteropGetTraceData = "DataStreamInteropGetTraceData";
        public const string DataStreamInteropGetTraceDataInRange = "DataStreamInteropGetTraceDataInRange";
        public const string DataStreamInteropGetTraceYData = "DataStreamInteropGetTraceYData";
        public const string DataStreamInteropGetTraceXData = "DataStreamInteropGetTraceXData";
        public const string DataStreamInteropGetTraceIds = "DataStreamInteropGetTraceIds";
        public const string DataStreamInteropChangeTraceSelections = "DataStreamInteropChangeTraceSelections";
        public const string DataStreamInteropGetAvailableMeasurements = "DataStreamInteropGetAvailableMeasurements";
        public const string DataStreamInteropGetOverallMeasurements = "DataStreamInteropGetOverallMeasurements";
        public const string DataStreamInteropGetMeasurements = "DataStreamInteropGetMeasurements";
        public const string DataStreamInteropGetMeasurementsOnDataRange = "DataStreamInteropGetMeasurementsOnDataRange";
        public const string DataStreamInteropGetAnnotations = "DataStreamInteropGetAnnotations";
        public const string DataStreamInteropGetTraceStatistics = "DataStreamInteropGetTraceStatistics";
        /// <summary>
        /// Unlike the request names above, the last two describe events: a trace selection change
        /// and a data source that is disconnecting.
        /// </summary>
        public const string DataStreamInteropTraceSelectionChangedEvent = "DataStreamInteropTraceSelectionChangedEvent";
        public const string DataStreamInteropDataSourceDisconnectingEvent = "DataStreamInteropDataSourceDisconnectingEvent";

    }
}
