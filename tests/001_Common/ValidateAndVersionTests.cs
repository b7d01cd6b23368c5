/*
 * Tests XMLValidate against a small schema, VersionHelper's version strings for this library and
 * for the xUnit assembly, and the parts of the bug report mail link.
 */
using System.IO;
using Agilent.CommandExpert.Common;
using Xunit;

namespace Tests.Common
{
    public class ValidateAndVersionTests
    {
        /// <summary>
        /// GetTempFileName creates the file; each test deletes what it made.
        /// </summary>
        static string Temp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Theory]
        [InlineData("<r><n>1</n><n>2</n></r>", 0)]
        [InlineData("<r><n>x</n><n>2</n><n>y</n></r>", 2)]
        public void ValidateCollectsEveryError(string xml, int errors)
        {
            string xsd = Temp("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='r'><xs:complexType><xs:sequence>"
                + "<xs:element name='n' type='xs:int' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element></xs:schema>");
            string file = Temp(xml);
            var v = new XMLValidate(new[] { xsd }, file);
            Assert.Equal(errors == 0, v.IsValid);
            Assert.Equal(errors, v.ValidationErrors.Length);
            File.Delete(xsd);
            File.Delete(file);
        }

        [Fact]
        public void VersionComesFromFileVersionOrTargetsFile()
        {
            // This library's file version has build part 0, so VersionVariables.targets beside it is read.
            var own = typeof(VersionHelper).Assembly;
            Assert.Equal("1.0.1", VersionHelper.GetBuildVersion(own));
            Assert.Equal("1.0", VersionHelper.GetVersion(own));
            Assert.Equal("1", VersionHelper.GetBuildNumber(own));
            int major, minor, build;
            VersionHelper.GetVersion(out major, out minor, out build);
            Assert.Equal(new[] { 1, 0, 1 }, new[] { major, minor, build });
            // Here the version comes from the xUnit assembly's own file version, not from a
            // targets file.
            Assert.Equal("2.9.3", VersionHelper.GetBuildVersion(typeof(FactAttribute).Assembly));
        }

        [Fact]
        public void BugReportLinkNamesAddressAndSubject()
        {
            // The mail link parses as a URI whose user info and host together give the bug report
            // address.
            var link = new System.Uri(Definitions.BugEmailURI);
            Assert.Equal(Definitions.BugEmailAddress, link.UserInfo + "@" + link.Host);
            Assert.StartsWith("?subject=", link.Query);
        }
    }
}
