namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    public class InstSettingsConstant
    { 
        /// <summary>
        /// These are compile-time constants, so other assemblies that use them keep the old text
        /// until they are rebuilt.
        /// </summary>
        public const string InstrumentBlock = "Instrument";
        public const string StaticDataBlock = "StaticData";
        public const string SettingBlock = "SettingBlock";
        public const string SettingProperty = "SettingProperty";
        public const string BlockType = "BlockType";
        public const string SupportedInstBlockType = "SupportedInst";
        /// <summary>
        /// InstBlockType has the same text as InstrumentBlock, so one string serves both as a block
        /// name and as a block type, and changing either alters how the other's value matches.
        /// </summary>
        public const string InstBlockType = "Instrument";
        public const string FunctionBlockType = "Function";
        public const string TriggerBlockType = "Trigger";
        public const string MathBlockType = "Math";
        public const string TransducerTypeBlockType = "TransducerType";
        public const string MeasurementBlockType = "Measurement";
        /// <summary>
        /// The string is spelled "Acquistion", and matching is on exact text, so correcting the
        /// spelling here breaks lookups of data written with this spelling.
        /// </summary>
        public const string AcquistionBlockType = "Acquistion";
        public const string DigitizationModeBlockType = "DigitizationMode";
        public const string DataLoggingModeBlockType = "DataLoggingMode";

        public const string PropertyName = "Name";
        public const string PropertyValue = "Values";
        public const string PropertyDefaultValue = "Default";
        public const string PropertyMaxValue = "Max";
        public const string PropertyMinValue = "Min";
        public const string PropertyUnitValue = "Unit";        
        public const string PropertySupportedUnits = "SupportedUnits";
        public const string PropertyQuery = "Query";
        public const string PropertyCommand = "Command";
        public const string PropertyVersion = "Version";
        public const string PropertyLicensed = "Licensed";
        public const string PropertyWithCodes = "WithCodes";

        public const string PropertyIsArb = "IsArb";

        public const string PropertyIsPeriodSCPI = "IsPeriodSCPI";

        // Use to indicate whether a drival command is a blocking command or a non-blocking command
        public const string PropertyIsBlockingCommand = "IsBlockingCommand";

        // Use to mark an SCPI command as an event trigger command (i.e. CGEN:AWGN:STAT, :CGEN:FRAM:STAT etc)
        public const string PropertyIsCommandTriggerConfigChangeEvent = "IsCommandTriggerConfigChangeEvent";

        // Use to indicate whether a property is enabled or not
        public const string PropertyIsPhaseEnabled = "IsPhaseEnabled";

        // Use to indicate the byte order of the returned data
        public const string ByteOrderProperty = "ByteOrder";
        /// <summary>
        /// NORM and SWAP are the two values expected under the ByteOrder key; the keys are matched
        /// as exact strings, so any other spelling or case will not compare equal.
        /// </summary>
        public const string NormalByteOrderProperty = "NORM";
        public const string SwappedOrderProperty = "SWAP";
    }
}
