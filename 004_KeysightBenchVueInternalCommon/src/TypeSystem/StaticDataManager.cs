/*
 * Loads instrument settings from an XML file into a tree of named blocks and properties, keeping
 * only entries allowed by the configured instrument version and license options. StaticDataManager
 * is a lazily created singleton whose settings are static: SettingsFileName, ModelNo, InstrVersion
 * and LicenseOptions. SettingsFileName must be set before any load, or LoadStaticData throws.
 * LoadStaticData finds the file, looks for Instrument elements whose pipe-separated Name lists the
 * current model, and passes its single XmlTextReader to InstStaticData.LoadBlockSettings. That
 * method and SettingBlock.LoadBlockSettings recurse into nested SettingBlock elements, each
 * reading up to its own end tag, and build a SettingProperty from each SettingProperty element's
 * attributes. Parsed data is cached per model until Refresh clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    /// <summary>
    /// A named node whose child blocks and properties are kept in name-sorted lists. Each child
    /// created during loading receives this block's InstrVersion and LicenseOptions, so the same
    /// filter applies at every depth.
    /// </summary>
    public class SettingBlock
    {
        protected string _Name;
        protected string _InstrVersion;
        /// <summary>
        /// Options are separated by '|' or ','. In this class, a Licensed attribute must equal one
        /// whole option to pass the filter.
        /// </summary>
        protected string _LicenseOptions;
        protected string _BlockType;

        /// <summary>
        /// Children are stored by reference. LoadBlockSettingsFromBlock puts the same child objects
        /// into a second block, so aliased blocks share them.
        /// </summary>
        protected SortedList<string, SettingBlock> _Blocks;
        protected SortedList<string, SettingProperty> _Properties;

        /// <summary>
        /// With the default empty InstrVersion, every property that has a Version is dropped. With
        /// empty LicenseOptions, every licensed block or property is dropped.
        /// </summary>
        public SettingBlock(string BlockType, string Name, string InstrVersion = "", string LicenseOptions = "")
        {
            _Name = Name;
            _InstrVersion = InstrVersion;
            _LicenseOptions = LicenseOptions;
            _BlockType = BlockType;

            _Blocks = new SortedList<string, SettingBlock>();
            _Properties = new SortedList<string, SettingProperty>();
        }

        public string Name { get { return _Name; } }
        public string BlockType { get { return _BlockType; } }

        /// <summary>
        /// Copies the source's child block and property references into this block; the objects are
        /// shared, not cloned. It uses Add, so a name already present here throws
        /// ArgumentException, which is not caught here. Returns 0 whenever no exception occurs.
        /// </summary>
        public virtual int LoadBlockSettingsFromBlock(SettingBlock oSettingBlock)
        {
            int nRet = 0;

            IList<string> lstBlockNames = oSettingBlock.GetAllBlock;
            foreach (string blockName in lstBlockNames)
            {
                SettingBlock oBlock = oSettingBlock.GetSettingBlock(blockName);
                _Blocks.Add(blockName, oBlock);
            }

            IList<string> lstPropNames = oSettingBlock.GetAllProperties;
            foreach (string propName in lstPropNames)
            {
                SettingProperty oProp = oSettingBlock.GetProperty(propName);
                _Properties.Add(propName, oProp);
            }

            return nRet;
        }

        /// <summary>
        /// Reads from the current reader position until the matching SettingBlock end tag, filling
        /// this block. Returns 0 on success and -1 on argument or XML errors. Other exceptions are
        /// logged and return -1 too.
        /// </summary>
        public virtual int LoadBlockSettings(XmlTextReader oXMLReader)
        {
            int nRet = 0;

            try
            {
                // Read runs before the nRet test. After a child fails, one more node is consumed
                // before the loop exits.
                while (oXMLReader.Read() && nRet == 0)
                {
                    if (oXMLReader.NodeType == XmlNodeType.Element &&
                        oXMLReader.Name.CompareTo("SettingBlock") == 0)
                    {
                        string blockType = oXMLReader.GetAttribute("BlockType");
                        string blockName = oXMLReader.GetAttribute("Name");
                        // A block's Licensed attribute is held in the local named version. A block
                        // with no Licensed attribute is kept no matter what its own load returned.
                        string version = oXMLReader.GetAttribute("Licensed");

                        // For example, "A|B,C" splits into A, B and C. Licensed "B" then matches,
                        // but "BC" does not.
                        char[] splitters = { '|', ',' };
                        string[] licenseOptions = _LicenseOptions.Split(splitters);

                        // A Name such as "X|Y" stores the block as X and then adds Y as an alias
                        // block. The alias shares X's children.
                        string[] alphaNames = blockName.Split('|');
                        blockName = alphaNames[0];

                        SettingBlock newBlock = new SettingBlock(blockType, blockName, _InstrVersion, _LicenseOptions);

                        // The child must be read even if it is rejected below, because the
                        // recursion consumes its XML up to its end tag. Skipping it would let its
                        // inner elements be read as if they belonged to this block. An empty
                        // element has no end tag and nothing to read.
                        if (!oXMLReader.IsEmptyElement)
                            nRet = newBlock.LoadBlockSettings(oXMLReader);
                        // Assigning through the indexer replaces any earlier sibling with the same
                        // name instead of throwing.
                        if (string.IsNullOrEmpty(version))
                        {
                            _Blocks[blockName] = newBlock;
                        }
                        else if( !string.IsNullOrEmpty(_LicenseOptions) &&
                                 !string.IsNullOrEmpty(version) &&
                                 licenseOptions.Contains(version) )
                        {
                            // A licensed block is kept only when LicenseOptions contains that
                            // exact option.
                            _Blocks[blockName] = newBlock;
                        }

                        // Index 0 was handled above, so aliases start at 1. Each alias passes the
                        // same license test, and a failed copy stops the remaining aliases.
                        for (int nCount = 1; nCount < alphaNames.Count() && nRet == 0; nCount++)
                        {
                            blockName = alphaNames[nCount];
                            SettingBlock oAlphaBlock = new SettingBlock(blockType, blockName, _InstrVersion, _LicenseOptions);
                            nRet = oAlphaBlock.LoadBlockSettingsFromBlock(newBlock);

                            if (string.IsNullOrEmpty(version))
                            {
                                _Blocks[blockName] = oAlphaBlock;
                            }
                            else if (!string.IsNullOrEmpty(_LicenseOptions) &&
                                     !string.IsNullOrEmpty(version) &&
                                     licenseOptions.Contains(version))
                            {
                                _Blocks[blockName] = oAlphaBlock;
                            }
                        }
                    }
                    else
                    {
                        if (oXMLReader.NodeType == XmlNodeType.Element &&
                            oXMLReader.Name.CompareTo("SettingProperty") == 0)
                        {
                            // A SettingProperty element with no attributes is ignored.
                            if (oXMLReader.HasAttributes)
                            {
                                // Collects every attribute into a name-to-value map for the
                                // SettingProperty constructor.
                                bool bMoreAttributes = oXMLReader.MoveToFirstAttribute();
                                SortedList<string, string> mapPropName2Value = new SortedList<string, string>();

                                while (bMoreAttributes)
                                {
                                    string attrName = oXMLReader.Name;
                                    string attrValue = oXMLReader.Value;

                                    mapPropName2Value[attrName] = attrValue;
                                    bMoreAttributes = oXMLReader.MoveToNextAttribute();
                                }
                                // Moves the reader back from the last attribute to the element
                                // node, so the next Read continues after this element.
                                oXMLReader.MoveToElement();

                                // A non-boolean flag attribute makes this constructor throw
                                // FormatException. The general catch below logs it and returns -1.
                                SettingProperty oSettingProperty = new SettingProperty(mapPropName2Value);

                                // Version is checked first. A property that has a Version is
                                // filtered by version alone, even if it also has Licensed.
                                if (!string.IsNullOrEmpty(oSettingProperty.Version))
                                {
                                    if (!string.IsNullOrEmpty(_InstrVersion))
                                    {
                                        // Versions are compared as invariant-culture doubles. With
                                        // InstrVersion "2.1", Version "2.05" is kept and "2.5" is
                                        // dropped; "1.10" counts as lower than "1.9". Non-numeric
                                        // text throws FormatException, which ends the load with
                                        // -1.
                                        double instrVersion = System.Convert.ToDouble(_InstrVersion, System.Globalization.CultureInfo.InvariantCulture);
                                        double propVersion = System.Convert.ToDouble(oSettingProperty.Version, System.Globalization.CultureInfo.InvariantCulture);

                                        if (instrVersion >= propVersion)
                                        {
                                            // A qualifying versioned or licensed property
                                            // overwrites any earlier property of the same name.
                                            if (_Properties.ContainsKey(oSettingProperty.Name))
                                            {
                                                _Properties.Remove(oSettingProperty.Name);
                                            }
                                            _Properties[oSettingProperty.Name] = oSettingProperty;
                                        }
                                    }
                                }
                                else if (!string.IsNullOrEmpty(oSettingProperty.Licensed))
                                {
                                    if( !string.IsNullOrEmpty(_LicenseOptions) )
                                    {
                                        char[] splitters = { '|', ',' };
                                        string[] licenseOptions = _LicenseOptions.Split(splitters);

                                        if (licenseOptions.Contains(oSettingProperty.Licensed))
                                        {
                                            if (_Properties.ContainsKey(oSettingProperty.Name))
                                            {
                                                _Properties.Remove(oSettingProperty.Name);
                                            }
                                            _Properties[oSettingProperty.Name] = oSettingProperty;
                                        }
                                    }
                                }
                                else if (!_Properties.ContainsKey(oSettingProperty.Name))
                                {
                                    // A property with no Version or Licensed attribute is added
                                    // only if its name is free. Either way round, a qualifying
                                    // conditional entry wins: it overwrites an earlier plain one,
                                    // and a later plain one is skipped.
                                    _Properties[oSettingProperty.Name] = oSettingProperty;
                                }
                            }
                        }

                        // Nested blocks consume their own end tags in their recursive calls. So
                        // the first SettingBlock end tag seen here belongs to this block, and
                        // control returns to the caller.
                        if (oXMLReader.NodeType == XmlNodeType.EndElement &&
                            oXMLReader.Name.CompareTo("SettingBlock") == 0)
                        {
                            break;
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                // Argument, XML and file errors become -1 without logging. Only other exceptions
                // are logged, and only with their stack trace.
                nRet = -1;
            }
            catch (System.Xml.XmlException)
            {
                nRet = -1;
            }
            catch (FileNotFoundException)
            {
                nRet = -1;
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.StackTrace);
                nRet = -1;
            }

            return nRet;
        }

        /// <summary>
        /// Returns null when no property has that name.
        /// </summary>
        public virtual SettingProperty GetProperty(string Name)
        {
            SettingProperty oSettingProperty = null;
            if (_Properties.ContainsKey(Name))
            {
                oSettingProperty = _Properties[Name];
            }

            return oSettingProperty;
        }

        /// <summary>
        /// Returns the sorted list's live, read-only key view, so it reflects later changes to this
        /// block.
        /// </summary>
        public virtual IList<string> GetAllProperties
        {
            get { return _Properties.Keys; }
        }

        public virtual IList<string> GetAllBlock
        {
            get { return _Blocks.Keys; }
        }

        /// <summary>
        /// Returns null when no child block has that name.
        /// </summary>
        public virtual SettingBlock GetSettingBlock(string Name)
        {
            SettingBlock oBlock = null;
            if (_Blocks.ContainsKey(Name))
            {
                oBlock = _Blocks[Name];
            }

            return oBlock;
        }
    }

    /// <summary>
    /// Root block for one Instrument element, plus its channel names. Its LoadBlockSettings reads
    /// until the Instrument end tag and keeps child blocks without a license test or alias
    /// splitting. It checks Licensed as a substring of the raw options string: with options "ABC",
    /// Licensed "AB" is kept here, while the base class would reject it.
    /// </summary>
    public class InstStaticData : SettingBlock
    {
        /// <summary>
        /// Null when the Instrument element has no Channels attribute.
        /// </summary>
        string[] _Channels;

        public InstStaticData(string blockType, string Name, string[] Channels, string InstrVersion = "", string LicenseOptions = "")
            : base(blockType, Name, InstrVersion, LicenseOptions)
        {
            _Channels = Channels;
        }

        public string[] Channels { get { return _Channels; } }

        /// <summary>
        /// Only three exception types are caught here. Others, such as FormatException from version
        /// or flag parsing at this level, go on to LoadStaticData, which does not catch them
        /// either.
        /// </summary>
        public override int LoadBlockSettings(XmlTextReader oXMLReader)
        {
            int nRet = 0;

            try
            {
                while (oXMLReader.Read() && nRet == 0)
                {
                    if (oXMLReader.NodeType == XmlNodeType.Element &&
                        oXMLReader.Name.CompareTo("SettingBlock") == 0)
                    {
                        string blockType = oXMLReader.GetAttribute("BlockType");
                        string blockName = oXMLReader.GetAttribute("Name");
                        SettingBlock newBlock = new SettingBlock(blockType, blockName, _InstrVersion, _LicenseOptions);

                        if (!oXMLReader.IsEmptyElement)
                            nRet = newBlock.LoadBlockSettings(oXMLReader);
                        // A later child with the same name replaces the earlier one.
                        _Blocks[blockName] = newBlock;
                    }
                    // This is not an else. After a child block returns, the reader sits on that
                    // child's end tag, so this test and the next both fail and the loop reads on.
                    if (oXMLReader.NodeType == XmlNodeType.Element &&
                       oXMLReader.Name.CompareTo("SettingProperty") == 0)
                    {
                        if (oXMLReader.HasAttributes)
                        {
                            bool bMoreAttributes = oXMLReader.MoveToFirstAttribute();
                            SortedList<string, string> mapPropName2Value = new SortedList<string, string>();

                            while (bMoreAttributes)
                            {
                                string attrName = oXMLReader.Name;
                                string attrValue = oXMLReader.Value;

                                mapPropName2Value[attrName] = attrValue;
                                bMoreAttributes = oXMLReader.MoveToNextAttribute();
                            }
                            oXMLReader.MoveToElement();

                            SettingProperty oSettingProperty = new SettingProperty(mapPropName2Value);

                            if (!string.IsNullOrEmpty(oSettingProperty.Version))
                            {
                                if (!string.IsNullOrEmpty(_InstrVersion))
                                {
                                    double instrVersion = System.Convert.ToDouble(_InstrVersion, System.Globalization.CultureInfo.InvariantCulture);
                                    double propVersion = System.Convert.ToDouble(oSettingProperty.Version, System.Globalization.CultureInfo.InvariantCulture);

                                    if (instrVersion >= propVersion)
                                    {
                                        if (_Properties.ContainsKey(oSettingProperty.Name))
                                        {
                                            _Properties.Remove(oSettingProperty.Name);
                                        }
                                        _Properties[oSettingProperty.Name] = oSettingProperty;
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(oSettingProperty.Licensed))
                            {
                                // Uses string.Contains on the whole options string rather than a
                                // split list.
                                if (!string.IsNullOrEmpty(_LicenseOptions) &&  _LicenseOptions.Contains(oSettingProperty.Licensed) )
                                {
                                    if (_Properties.ContainsKey(oSettingProperty.Name))
                                    {
                                        _Properties.Remove(oSettingProperty.Name);
                                    }
                                    _Properties[oSettingProperty.Name] = oSettingProperty;
                                }
                            }
                            else if (!_Properties.ContainsKey(oSettingProperty.Name))
                            {
                                _Properties[oSettingProperty.Name] = oSettingProperty;
                            }
                        }
                    }
                    // Stops at this instrument's end tag and hands control back to the scan in
                    // LoadStaticData.
                    if (oXMLReader.NodeType == XmlNodeType.EndElement &&
                        oXMLReader.Name.CompareTo("Instrument") == 0)
                    {
                        break;
                    }
                }
            }
            catch (ArgumentException)
            {
                nRet = -1;
            }
            catch (System.Xml.XmlException)
            {
                nRet = -1;
            }
            catch (FileNotFoundException)
            {
                nRet = -1;
            }

            return nRet;
        }
    }

    /// <summary>
    /// Holds one setting's attributes. It is read-only after construction.
    /// </summary>
    public class SettingProperty
    {
        private string _Name;
        private string[] _Value;

        private string _DefaultValue;
        private string _Max;
        private string _Min;

        private string _Unit;
        private string[] _SupportedUnits;

        private string _QueryString;
        private string _CommandString;

        private string _Version;
        private string _Licensed;

        /// <summary>
        /// When their attribute is absent, WithCodes, IsArb, IsPeriodSCPI and
        /// CommandTriggerConfigChangeEvent default to true, and the other two flags to false.
        /// </summary>
        private bool _WithCodes = true;
        private bool _IsArb = true;
        private bool _IsPeriodSCPI = true;
        private bool _BlockingCommand = false;
        private bool _CommandTriggerConfigChangeEvent = true;
        private bool _IsPhaseEnabled = false;
        /// <summary>
        /// Attribute names are matched exactly and case-sensitively. Unknown attributes are
        /// ignored, and missing ones leave fields null or at their defaults. Values and
        /// SupportedUnits are split on '|', so "V|mV" gives two entries. Flags go through
        /// Convert.ToBoolean, which accepts "true" or "false" in any case and throws
        /// FormatException on text such as "1".
        /// </summary>
        public SettingProperty(SortedList<string, string> mapPropName2Value)
        {
            if (mapPropName2Value.ContainsKey("Name"))
            {
                _Name = mapPropName2Value["Name"];
            }
            if (mapPropName2Value.ContainsKey("Values"))
            {
                _Value = mapPropName2Value["Values"].Split('|');
            }
            if (mapPropName2Value.ContainsKey("Default"))
            {
                _DefaultValue = mapPropName2Value["Default"];
            }
            if (mapPropName2Value.ContainsKey("Min"))
            {
                _Min = mapPropName2Value["Min"];
            }
            if (mapPropName2Value.ContainsKey("Max"))
            {
                _Max = mapPropName2Value["Max"];
            }
            if (mapPropName2Value.ContainsKey("Unit"))
            {
                _Unit = mapPropName2Value["Unit"];
            }
            if (mapPropName2Value.ContainsKey("SupportedUnits"))
            {
                _SupportedUnits = mapPropName2Value["SupportedUnits"].Split('|');
            }
            if (mapPropName2Value.ContainsKey("Query"))
            {
                _QueryString = mapPropName2Value["Query"];
            }
            if (mapPropName2Value.ContainsKey("Command"))
            {
                _CommandString = mapPropName2Value["Command"];
            }
            if (mapPropName2Value.ContainsKey("Version"))
            {
                _Version = mapPropName2Value["Version"];
            }
            if (mapPropName2Value.ContainsKey("Licensed"))
            {
                _Licensed = mapPropName2Value["Licensed"];
            }
            if (mapPropName2Value.ContainsKey("WithCodes"))
            {
                _WithCodes = System.Convert.ToBoolean(mapPropName2Value["WithCodes"]);
            }
            if (mapPropName2Value.ContainsKey("IsArb"))
            {
                _IsArb = System.Convert.ToBoolean(mapPropName2Value["IsArb"]);
            }
            if (mapPropName2Value.ContainsKey("IsPeriodSCPI"))
            {
                _IsPeriodSCPI = System.Convert.ToBoolean(mapPropName2Value["IsPeriodSCPI"]);
            }
            if (mapPropName2Value.ContainsKey("IsBlockingCommand"))
            {
                _BlockingCommand = System.Convert.ToBoolean(mapPropName2Value["IsBlockingCommand"]);
            }
            if (mapPropName2Value.ContainsKey("IsCommandTriggerConfigChangeEvent"))
            {
                _CommandTriggerConfigChangeEvent = System.Convert.ToBoolean(mapPropName2Value["IsCommandTriggerConfigChangeEvent"]);
            }
            if (mapPropName2Value.ContainsKey("IsPhaseEnabled"))
            {
                _IsPhaseEnabled = System.Convert.ToBoolean(mapPropName2Value["IsPhaseEnabled"]);
            }

        }

        /// <summary>
        /// Value and SupportedUnits are split without a null check, so both must be non-null. This
        /// constructor never sets the blocking or config-change flags, so they keep their defaults
        /// of false and true.
        /// </summary>
        public SettingProperty(string Name, string Value, string Default, string Min, string Max, string Unit, string SupportedUnits, string Query, string Command, string Version
                                , string Licensed, bool WithCodes = true, bool IsArb = true, bool IsPeriodSCPI = true, bool IsPhaseEnabled = false)
        {
            _Name = Name;
            _Value = Value.Split('|');
            _DefaultValue = Default;
            _Min = Min;
            _Max = Max;
            _Unit = Unit;
            _SupportedUnits = SupportedUnits.Split('|');
            _QueryString = Query;
            _CommandString = Command;
            _Version = Version;
            _Licensed = Licensed;
            _WithCodes = WithCodes;
            _IsArb = IsArb;
            _IsPeriodSCPI = IsPeriodSCPI;
            _IsPhaseEnabled = IsPhaseEnabled;
        }

        public string Name { get { return _Name; } }
        /// <summary>
        /// SupportedValues and SupportedUnits are null when the XML attribute was absent.
        /// </summary>
        public string[] SupportedValues { get { return _Value; } }
        public string DefaultValue { get { return _DefaultValue; } }
        public string MaxValue { get { return _Max; } }
        public string MinValue { get { return _Min; } }
        public string Unit { get { return _Unit; } }
        public string[] SupportedUnits { get { return _SupportedUnits; } }
        public string QueryString { get { return _QueryString; } }
        public string CommandString { get { return _CommandString; } }
        public string Version { get { return _Version; } }
        public string Licensed { get { return _Licensed; } }
        public bool WithCodes { get { return _WithCodes; } }
        public bool IsArb { get { return _IsArb; } }
        public bool IsPeriodSCPI { get { return _IsPeriodSCPI; } }
        public bool IsBlockingCommand { get { return _BlockingCommand; } }
        public bool IsCommandTriggerConfigChangeEvent { get { return _CommandTriggerConfigChangeEvent; } }
        public bool IsPhaseEnabled { get { return _IsPhaseEnabled; } }

    }

    /// <summary>
    /// A singleton that caches parsed InstStaticData by model number. The cache belongs to the
    /// instance, while the configuration and the _bInit flag are static.
    /// </summary>
    public class StaticDataManager
    {
        /// <summary>
        /// Volatile, so the double-checked lock in Instance sees a fully assigned reference.
        /// </summary>
        private static volatile StaticDataManager _Instance;
        private static object syncRoot = new Object();

        private SortedList<string, InstStaticData> _InstStaticData;
        /// <summary>
        /// Marks that a file scan has completed since startup or since the last Refresh.
        /// </summary>
        private static bool _bInit;

        private static string _InstrVersion = "";
        private static string _ModelNo = "";
        private static string _LicenseOptions = "";

        private static string _SettingsFileName;

        private StaticDataManager()
        {
            _InstStaticData = new SortedList<string, InstStaticData>();
            _bInit = false;
        }

        /// <summary>
        /// The first access creates the instance and loads at once if SettingsFileName is already
        /// set. With ModelNo still empty, that load reads nothing and returns 0. _Instance is
        /// assigned before loading, so a failed load throws on this access, and later accesses
        /// return the same instance without retrying.
        /// </summary>
        public static StaticDataManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new StaticDataManager();
                            if( !string.IsNullOrEmpty(_SettingsFileName))
                            {
                                int nRet = _Instance.LoadStaticData();
                                if( nRet != 0 )
                                {
                                    throw new BenchVueException(nRet, "Not able to load static Data", "");
                                }
                            }
                        }
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Directory of the assembly that contains this code, used as the second place to look for
        /// the file.
        /// </summary>
        private string AssemblyExecutablePath
        {
            get
            {
                string strModuleName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Keeps the directory including its trailing separator, so a bare file name can be
                // appended.
                strModuleName = Path.GetDirectoryName(strModuleName) + Path.DirectorySeparatorChar;
                return strModuleName;
            }
        }

        /// <summary>
        /// Directory of the process's entry assembly, used as the last place to look for the file.
        /// </summary>
        private string AppExecutablePath
        {
            get
            {
                string strModuleName = System.Reflection.Assembly.GetEntryAssembly().Location;
                strModuleName = Path.GetDirectoryName(strModuleName) + Path.DirectorySeparatorChar;
                return strModuleName;
            }
        }
        /// <summary>
        /// Changing InstrVersion or LicenseOptions does not affect data already cached until
        /// Refresh is called.
        /// </summary>
        public static string SettingsFileName { get { return _SettingsFileName; } set { _SettingsFileName = value; } }
        public static string InstrVersion { get { return _InstrVersion; } set { _InstrVersion = value; } }
        public static string ModelNo { get { return _ModelNo; } set { _ModelNo = value; } }
        public static string LicenseOptions { get { return _LicenseOptions; } set { _LicenseOptions = value; } }

        /// <summary>
        /// Throws when no file name is set, and returns 0 without reading when ModelNo is empty.
        /// Otherwise it scans every Instrument element and stores a match in the cache by key.
        /// Errors return -1, except a missing file, which throws.
        /// </summary>
        private int LoadStaticData()
        {
            if (string.IsNullOrEmpty(_SettingsFileName))
            {
                throw new BenchVueException(-1, "Please provide Instrument Setting file name", "");
            }
            int nRet = 0;
            if (ModelNo == "")
            {
                return nRet;
            }

            string strSettingsXmlFile = "";
            // Looks for the file first as given, relative to the current directory, then beside
            // this assembly. If neither exists, it uses the entry assembly's directory without
            // checking, so a missing file shows up when the reader opens it.
            if (File.Exists(_SettingsFileName))
            {
                strSettingsXmlFile = _SettingsFileName;
            }

            else if (File.Exists(AssemblyExecutablePath + _SettingsFileName))
            {
                strSettingsXmlFile = AssemblyExecutablePath + _SettingsFileName;
            }
            else
            {
                strSettingsXmlFile = AppExecutablePath + _SettingsFileName;
            }

            XmlTextReader oXMLReader = null;
            try
            {
                oXMLReader = new XmlTextReader(strSettingsXmlFile);
                // With no resolver, external DTDs and entities named in the file are not fetched.
                oXMLReader.XmlResolver = null;
                // Whitespace nodes are skipped, so Read lands only on elements and other content.
                oXMLReader.WhitespaceHandling = WhitespaceHandling.None;

                while (oXMLReader.Read() && nRet == 0)
                {
                    if (oXMLReader.NodeType == XmlNodeType.Element &&
                        oXMLReader.Name.CompareTo("Instrument") == 0)
                    {

                        string instName = oXMLReader.GetAttribute("Name");
                        string channels = oXMLReader.GetAttribute("Channels");

                        // One Instrument entry may list several models, such as "A|B". A ModelNo
                        // of "B" matches it exactly.
                        string[] Instr = instName.Split('|');
                        // A skipped Instrument is not consumed as a unit. The loop reads through
                        // its descendants, and none of them match the tests here.
                        if (!Instr.Contains(ModelNo))
                        {
                            continue;
                        }
                        InstStaticData oStaticData = null;
                        if (Instr.Count() > 0)
                        {
                            string[] chanl = null;
                            if (channels != null)
                                chanl = channels.Split('|');
                            // The data is named after the first listed model, even when a later
                            // entry matched.
                            oStaticData = new InstStaticData("Instrument", Instr[0], chanl, InstrVersion, LicenseOptions);
                            nRet = oStaticData.LoadBlockSettings(oXMLReader);
                        }

                        // The data is stored only under the current ModelNo. Another model listed
                        // in the same entry causes its own parse when it is requested.
                        for (int nCount = 0; nCount < Instr.Count(); nCount++)
                        {
                            if (Instr[nCount] == ModelNo)
                            {
                                _InstStaticData[Instr[nCount]] = oStaticData;
                                break;
                            }
                        }
                    }
                    // The StaticData end tag ends the scan, even if more content follows.
                    if (oXMLReader.NodeType == XmlNodeType.EndElement &&
                        oXMLReader.Name.CompareTo("StaticData") == 0)
                    {
                        break;
                    }
                }
                // Set even when no instrument matched or a nested load returned -1.
                _bInit = true;
            }
            catch (ArgumentException)
            {
                nRet = -1;
            }
            catch (System.Xml.XmlException)
            {
                nRet = -1;
            }
            catch (FileNotFoundException)
            {
                nRet = -7005;
                // A missing file raises an exception here instead of returning a code.
                throw new BenchVueException(nRet, "File missing in installation directory : \"" + _SettingsFileName + "\"");
            }
            finally
            {
                // Runs on every path, including the rethrown missing-file exception.
                if (oXMLReader != null) oXMLReader.Close();
            }
            return nRet;
        }

        /// <summary>
        /// Passing a different model number changes the static ModelNo but does not clear the
        /// cache. Data for a model not yet cached is parsed from the file and added to the cache.
        /// Returns null when the model is unknown.
        /// </summary>
        public InstStaticData GetInstStaticData(string modelNo = "")
        {
            if (!string.IsNullOrEmpty(modelNo) && ModelNo != modelNo)
            {
                ModelNo = modelNo;
            }
            // The return code is not checked here. A failed or unmatched load just leaves the key
            // missing, so null is returned. An unknown model rereads the file on every call.
            if (!_bInit || !_InstStaticData.ContainsKey(ModelNo))
            {
                LoadStaticData();
            }
            InstStaticData oStaticData = null;

            if (_InstStaticData.ContainsKey(ModelNo))
            {
                oStaticData = _InstStaticData[ModelNo];
            }
            return oStaticData;
        }

        /// <summary>
        /// Empties the cache so that the next GetInstStaticData rereads the file with the current
        /// static settings. It does not reset those settings or the singleton.
        /// </summary>
        public void Refresh()
        {
            _bInit = false;
            _InstStaticData = new SortedList<string, InstStaticData>();
        }
    }
}
