/*
 * Loads instrument static data from an XML file written next to the StaticDataManager assembly. It
 * checks how model aliases, version-gated entries, license-gated entries and reloads are resolved.
 * The manager is a shared singleton driven by static properties, so each test sets
 * SettingsFileName, version and license options before calling Refresh and reads results only
 * afterwards.
 */
using System;
using System.IO;
using Keysight.BenchVue.InternalCommon.TypeSystem;
using Xunit;

namespace Tests.InternalCommonTypeSystem
{
    public class StaticDataTests
    {
        /// <summary>
        /// Pipe-separated names are aliases and pipe-separated values are lists. Range appears
        /// twice, once unversioned and once with Version 2.0, while Opt, Fine and the Lic block
        /// carry Licensed options.
        /// </summary>
        const string Xml = @"<StaticData>
  <Instrument Name='M1|M1B' Channels='CH1|CH2'>
    <SettingProperty Name='Range' Values='1|10' Default='1' />
    <SettingProperty Name='Range' Values='1|10|100' Version='2.0' />
    <SettingProperty Name='Speed' Values='Fast' Version='3.0' />
    <SettingProperty Name='Opt' Values='X' Licensed='OPT1' />
    <SettingBlock BlockType='Math' Name='Top' />
    <SettingBlock BlockType='Function' Name='Func'>
      <SettingBlock BlockType='Math' Name='None' />
      <SettingBlock BlockType='Function' Name='Volt|DCV'>
        <SettingProperty Name='Unit' Values='V|mV' IsArb='false' />
        <SettingProperty Name='Fine' Values='on' Licensed='OPT2' />
        <SettingBlock BlockType='Math' Name='Lic' Licensed='OPT1'><SettingProperty Name='Null' Values='0' /></SettingBlock>
      </SettingBlock>
    </SettingBlock>
  </Instrument>
  <Instrument Name='M2'><SettingProperty Name='Range' Values='RANGE2' /></Instrument>
</StaticData>";

        static string Settings(string xml)
        {
            // The file is written beside the assembly, and only the bare file name is returned for
            // use as SettingsFileName.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(StaticDataManager).Assembly.Location), "StaticDataTests.xml"), xml);
            return "StaticDataTests.xml";
        }

        static InstStaticData Load(string model, string version, string options)
        {
            // These are set before Refresh so the reload applies this version and these options.
            StaticDataManager.InstrVersion = version;
            StaticDataManager.LicenseOptions = options;
            StaticDataManager.Instance.Refresh();
            return StaticDataManager.Instance.GetInstStaticData(model);
        }

        [Theory]
        [InlineData("2.1", "OPT1,OPT2", "1|10|100", "Opt|Range", "Lic")]
        [InlineData("", "", "1|10", "Range", "")]
        [InlineData("3.0", "OPT12", "1|10|100", "Opt|Range|Speed", "")]
        public void LoadsModelByVersionAndLicense(string version, string options, string range, string props, string volt)
        {
            StaticDataManager.SettingsFileName = Settings(Xml);
            InstStaticData data = Load("M1B", version, options);
            // Loading by the alias M1B yields the first alias, M1, as the name.
            Assert.Equal(Tuple.Create("M1", "CH1|CH2"), Tuple.Create(data.Name, string.Join("|", data.Channels)));
            Assert.Equal(range, string.Join("|", data.GetProperty("Range").SupportedValues));
            Assert.Equal(props, string.Join("|", data.GetAllProperties));
            // Name lists come back sorted, and the block named Volt|DCV is listed under both of
            // its names.
            Assert.Equal("Func|Top", string.Join("|", data.GetAllBlock));
            Assert.Equal("DCV|None|Volt", string.Join("|", data.GetSettingBlock("Func").GetAllBlock));
            SettingBlock dcv = data.GetSettingBlock("Func").GetSettingBlock("DCV");
            // Both aliases lead to the same block, so Volt and DCV list the same children.
            Assert.Equal(volt, string.Join("|", data.GetSettingBlock("Func").GetSettingBlock("Volt").GetAllBlock));
            Assert.Equal(volt, string.Join("|", dcv.GetAllBlock));
            Assert.Equal(options.Contains("OPT2"), dcv.GetProperty("Fine") != null);
            Assert.False(dcv.GetProperty("Unit").IsArb);
        }

        [Fact]
        public void SecondModelAndRefresh()
        {
            StaticDataManager.SettingsFileName = Settings(Xml);
            Assert.NotNull(Load("M1", "", ""));
            Assert.Equal("RANGE2", StaticDataManager.Instance.GetInstStaticData("M2").GetProperty("Range").SupportedValues[0]);
            // An unknown model gives null rather than an exception.
            Assert.Null(StaticDataManager.Instance.GetInstStaticData("M9"));
            // The file is rewritten, but cached data still reports RANGE2 until Refresh rereads
            // it.
            Settings(Xml.Replace("RANGE2", "RANGE3"));
            Assert.Equal("RANGE2", StaticDataManager.Instance.GetInstStaticData("M2").GetProperty("Range").SupportedValues[0]);
            StaticDataManager.Instance.Refresh();
            Assert.Equal("RANGE3", StaticDataManager.Instance.GetInstStaticData("M2").GetProperty("Range").SupportedValues[0]);
        }
    }
}
