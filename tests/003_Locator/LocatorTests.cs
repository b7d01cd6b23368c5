/*
 * Checks BenchVueLocator through TestLocator, a subclass that exposes its protected members. The
 * tests cover reading a JSON config file placed beside the locator assembly, walking folders for
 * assemblies, and resolving assembly names by version folder. They also cover stepping through
 * fallback resolve types, parsing config booleans, and appending to the log. Assemblies are copies
 * of the xunit assert assembly placed under a unique relative folder. Dispose removes that folder
 * and the shared config file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Keysight.BenchVue.Common.Locator;
using Xunit;

namespace Tests.Locator
{
    /// <summary>
    /// Each member forwards to one protected member of BenchVueLocator without changing arguments
    /// or results.
    /// </summary>
    public class TestLocator : BenchVueLocator
    {
        public List<AssemblyInfo> Infos { get { return AssemblyInfos; } }
        public string[] SearchPaths { set { AssemblySearchPaths = value; } }
        public string[] Ignored { set { IgnoredFolders = value; } }
        public void Walk() { WalkAssemblyFolders(); }
        public string Resolve(string name) { return ResolveAssembly(name); }
        public void Fallback() { FallbackOnAssemblyResolve(); }
        public bool Valid { get { return IsResolveTypeValid; } }
        public bool Bool(string value) { return ToBoolean(value); }
        public void Write(string message) { Log(message); }
    }

    // One class: the tests share the config file beside the assembly and LightLog.Filename.
    public class LocatorTests : IDisposable
    {
        // Relative: on Linux GetBenchVueVersion finds no version in a path that starts with a separator.
        readonly string root = "loc_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Every test that calls Start writes this same file next to the locator assembly, so
        /// Dispose deletes it after each test.
        /// </summary>
        readonly string config = Path.Combine(Path.GetDirectoryName(typeof(BenchVueLocator).Assembly.Location), "Keysight.BenchVue.Common.Locator.config.json");

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so each test's
        /// folder and config are removed before the next test runs.
        /// </summary>
        public void Dispose()
        {
            File.Delete(config);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// The copy is a real assembly, so name, culture and public-key matching in resolution have
        /// real metadata to compare; the full path of the copy is returned.
        /// </summary>
        string Put(params string[] parts)
        {
            var file = Path.Combine(root, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Copy(typeof(Assert).Assembly.Location, file);
            return file;
        }

        /// <summary>
        /// Clearing SearchPaths keeps startup from scanning folders. The resolver is detached
        /// before the locator is handed back to the test.
        /// </summary>
        TestLocator Start(string json)
        {
            File.WriteAllText(config, json);
            var l = new TestLocator { SearchPaths = new string[0] };
            l.StartupForUnitTest();
            l.DettachAssemblyResolver();
            return l;
        }

        /// <summary>
        /// Joins every configurable setting with "|" and each array with ",", so one string compare
        /// checks them all.
        /// </summary>
        static string State(BenchVueLocator l)
        {
            return string.Join("|", l.BenchVueVersion, l.IncludeCommon, l.IncludeInternal, l.IncludePlatform, l.AllowFallbackResolveType,
                l.BenchVueDirectory, l.ConfigFilename, l.IsLogEnabled, l.IsLogVerbose, l.BenchVueDirectoryEnvVar, l.AssemblyResolveType,
                string.Join(",", l.AssemblyResolveFallbackOrder), string.Join(",", l.LocalAssemblyDirectories));
        }

        /// <summary>
        /// Config text with no header, or with a header of the locator's own Type, is applied. A
        /// header of another Type leaves every setting equal to a fresh TestLocator's.
        /// </summary>
        [Theory]
        [InlineData("", true)]
        [InlineData("\"Header\":{\"Type\":\"KEYSIGHT.BenchVue.Common.Locator.config\",\"Version\":\"1.0\"},", true)]
        [InlineData("\"Header\":{\"Type\":\"Other.config\"},", false)]
        public void StartupForUnitTestAppliesConfigOfItsType(string header, bool applied)
        {
            var l = Start("{" + header + "\"BenchVueVersion\":\"4.1\",\"IncludeCommon\":\"f\",\"IncludeInternal\":\"t\",\"IncludePlatform\":\"1\","
                + "\"AllowFallbackResolveType\":\"0\",\"BenchVueDirectory\":\"C:\\\\BV\",\"ConfigFilename\":\"x.json\",\"IsLogEnabled\":\"false\","
                + "\"IsLogVerbose\":\"TRUE\",\"BenchVueDirectoryEnvVar\":\"BVDIR\",\"AssemblyResolveType\":\"Directory\","
                + "\"AssemblyResolveFallbackOrder\":[\"UserPrompt\",\"Auto\"],\"LocalAssemblyDirectories\":[\"Lib\",\"Plugins\"]}");
            // The expected string shows the text conversions: "f" gives False, "t", "1" and "TRUE"
            // give True, "0" and "false" give False, and the escaped path reads as C:\BV.
            var expected = applied ? "4.1|False|True|True|False|C:\\BV|x.json|False|True|BVDIR|Directory|UserPrompt,Auto|Lib,Plugins" : State(new TestLocator());
            Assert.Equal(expected, State(l));
            Assert.False(l.RequiresBenchVueRunning);
            Assert.True(l.IsInitialized);
        }

        [Fact]
        public void BadConfigValueStopsReadingButKeepsEarlierSettings()
        {
            // The lowercase "directory" is rejected: AssemblyResolveType stays Auto and the
            // fallback order keeps its 4 default entries instead of the single one given.
            // IncludeInternal, read before the bad value, is still true.
            var l = Start("{\"IncludeInternal\":\"true\",\"AssemblyResolveType\":\"directory\",\"AssemblyResolveFallbackOrder\":[\"UserPrompt\"]}");
            Assert.True(l.IncludeInternal);
            Assert.Equal(AssemblyResolveType.Auto, l.AssemblyResolveType);
            Assert.Equal(4, l.AssemblyResolveFallbackOrder.Length);
        }

        [Fact]
        public void WalkListsAssembliesWithSuiteVersion()
        {
            // Layout: Common/3.5 holds a dll, an exe, a txt and Skip/d.dll; Internal/2.0/Sub holds
            // e.DLL; Other holds f.dll with no version folder.
            Put("Common", "3.5", "a.dll");
            Put("Common", "3.5", "b.exe");
            Put("Common", "3.5", "c.txt");
            Put("Common", "3.5", "Skip", "d.dll");
            Put("Internal", "2.0", "Sub", "e.DLL");
            Put("Other", "f.dll");
            // The missing second search path is passed over. The ignored entry "3.5/skip" excludes
            // the folder spelled "Skip", so matching ignores case. The result drops the txt file,
            // accepts an uppercase extension, takes the version from the version folder above a
            // subfolder, and gives an empty version when no such folder exists.
            var l = new TestLocator { SearchPaths = new[] { root, Path.Combine(root, "missing") }, Ignored = new[] { Path.Combine("3.5", "skip") } };
            l.Walk();
            Assert.Equal(new[] { "a.dll:3.5", "b.exe:3.5", "e.DLL:2.0", "f.dll:" },
                l.Infos.Select(i => i.NameWithExtension + ":" + i.BenchVueVersion).OrderBy(s => s, StringComparer.Ordinal));
        }

        [Theory]
        [InlineData("xunit.assert", "3.5", "3.5")]
        [InlineData("XUNIT.ASSERT, Culture=neutral, PublicKey={0}", "3.5", "3.5")]
        [InlineData("xunit.assert", "9.9", "Local")]
        [InlineData("xunit.assert, Culture=fr", "3.5", null)]
        [InlineData("xunit.assert, PublicKey={1}", "3.5", null)]
        [InlineData("xunit.other", "3.5", null)]
        public void ResolveAssemblyTakesFirstMatch(string name, string version, string folder)
        {
            // Common holds versions 3.4 and 3.5, and Local holds an unversioned copy; search paths
            // are taken in the order Common, then Local.
            Put("Common", "3.4", "xunit.assert.dll");
            Put("Common", "3.5", "xunit.assert.dll");
            Put("Local", "xunit.assert.dll");
            // The key is the assert assembly's public key as lowercase hex. {0} inserts it and {1}
            // inserts it with every 'a' changed to 'b', which no longer matches.
            var key = string.Concat(typeof(Assert).Assembly.GetName().GetPublicKey().Select(b => b.ToString("x2")));
            var l = new TestLocator { SearchPaths = new[] { Path.Combine(root, "Common"), Path.Combine(root, "Local") }, BenchVueVersion = version };
            l.Walk();
            // Expected: the requested version's folder wins over 3.4, and name case does not
            // matter. Version 9.9 has no folder, so Local is used. A culture of fr, a changed key
            // or another name resolves to null.
            var file = l.Resolve(string.Format(name, key, key.Replace('a', 'b')));
            Assert.Equal(folder, file == null ? null : Path.GetFileName(Path.GetDirectoryName(file)));
        }

        /// <summary>
        /// With fallback allowed, Auto moves to Directory and EnvironmentVariable moves to
        /// UserPrompt. UserPrompt stays put and leaves the type invalid. With fallback off, Auto
        /// stays and remains valid.
        /// </summary>
        [Theory]
        [InlineData(AssemblyResolveType.Auto, true, AssemblyResolveType.Directory, true)]
        [InlineData(AssemblyResolveType.EnvironmentVariable, true, AssemblyResolveType.UserPrompt, true)]
        [InlineData(AssemblyResolveType.UserPrompt, true, AssemblyResolveType.UserPrompt, false)]
        [InlineData(AssemblyResolveType.Auto, false, AssemblyResolveType.Auto, true)]
        public void FallbackMovesAlongOrder(AssemblyResolveType from, bool allow, AssemblyResolveType to, bool valid)
        {
            var l = new TestLocator { AssemblyResolveType = from, AllowFallbackResolveType = allow };
            l.Fallback();
            Assert.Equal(to, l.AssemblyResolveType);
            // With no type left to try, the search in DetermineBenchVueInstallDir ends.
            Assert.Equal(valid, l.Valid);
        }

        [Theory]
        [InlineData("T", true)]
        [InlineData("1", true)]
        [InlineData("False", false)]
        [InlineData("yes", false)]
        public void ToBooleanReadsConfigText(string value, bool expected)
        {
            // Only "T" and "1" among these give true; "yes" is not read as true.
            Assert.Equal(expected, new TestLocator().Bool(value));
        }

        [Fact]
        public void LogAppendsLinesCreatingFolder()
        {
            // LightLog.Filename is static, so it is saved first and restored in finally, so later
            // tests do not write into this test's folder.
            var old = LightLog.Filename;
            // The Logs folder does not exist yet under root; the first Write must create it.
            LightLog.Filename = Path.Combine(root, "Logs", "x.log");
            try
            {
                var l = new TestLocator { IsLogEnabled = true };
                l.Write("first");
                // The braces and backslashes appear unchanged at the end of the second line, so
                // the message is not treated as a format string.
                l.Write("C:\\{dir}\\a.dll");
                var lines = File.ReadAllLines(LightLog.Filename);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(" C:\\{dir}\\a.dll", lines[1]);
            }
            finally
            {
                LightLog.Filename = old;
            }
        }
    }
}
