/*
 * Checks that XDiff.Diff turns two XML documents into a list of actions that can be applied to the
 * start document to reproduce the end document. It also checks that writing the actions, reading
 * them back and writing them again gives identical bytes. A second test searches that list for the
 * span covering one subtree. It then applies the list to a document that lacks the nodes it
 * targets and checks the warnings and the text report that result.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Agilent.CommandExpert.Common.XDiff;
using Xunit;

namespace Tests.Common
{
    public class XDiffTests
    {
        /// <summary>
        /// One customization instance is passed to Diff, Apply and WriteWarnings, so diffing,
        /// applying and reporting all run with the same settings.
        /// </summary>
        static readonly XDiffCustomization Custom = new XDiffCustomization();

        /// <summary>
        /// Each call parses into a new XmlDocument, so the start text can be parsed a second time
        /// for Apply after Diff has used the first copy.
        /// </summary>
        static XmlDocument Doc(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>
        /// The cases cover changed and added attributes, edited text, reordered siblings, a removed
        /// trailing text node, a new sibling with the same name placed first, and an attribute and
        /// comment moving between elements.
        /// </summary>
        [Theory]
        [InlineData("<?xml version=\"1.0\"?><r><a x='1'> t </a><b/><k/></r>", "<?xml version=\"1.0\" encoding=\"utf-8\"?><r><a x='2' y='3'> u v </a><c><d>v</d></c><k/></r>")]
        [InlineData("<r><a/><b/><c/></r>", "<r><c/><a/><b/></r>")]
        [InlineData("<r>x<b/>y</r>", "<r>x<b/></r>")]
        [InlineData("<r><a>1</a></r>", "<r><a>2</a><a>1</a></r>")]
        [InlineData("<r><a/><c x='0'><!--n--></c></r>", "<r><a x='0'><!--n--></a><c/></r>")]
        public void DiffScriptSurvivesWriteReadAndApplyGivesEndDocument(string start, string end)
        {
            var actions = XDiff.Diff(Doc(start), Doc(end), Custom);
            var written = new MemoryStream();
            XDiff.WriteActions(written, actions);
            var read = XDiff.ReadActions(new MemoryStream(written.ToArray()));
            var again = new MemoryStream();
            XDiff.WriteActions(again, read);
            // Writing the read-back list must give the same bytes as the first write, so any field
            // lost by ReadActions shows up here.
            Assert.Equal(written.ToArray(), again.ToArray());

            var doc = Doc(start);
            // Apply returns its warnings; an empty list means every action found its target, and
            // the OuterXml compare then checks the result matches the end document exactly.
            Assert.Empty(XDiff.Apply(doc, read, Custom));
            Assert.Equal(Doc(end).OuterXml, doc.OuterXml);
        }

        [Fact]
        public void SearchFindsSubtreeSpanAndApplyReportsMissingNodes()
        {
            var actions = XDiff.Diff(Doc("<r><a><b>1</b></a><c/></r>"), Doc("<r><a><b>2</b></a><d/></r>"), Custom);
            // The path is element r at any index, then element a with Index left at its default.
            var path = new List<XDiffSearchContext>
            {
                new XDiffSearchContext { NodeType = XmlNodeType.Element, Key = "r", Index = XDiffSearchContext.AnyIndex },
                new XDiffSearchContext { NodeType = XmlNodeType.Element, Key = "a" }
            };
            int first, last;
            // The asserts show that first points at the a action and last is one past the span:
            // actions[last - 1] is the TraverseParent that closes a, and the span holds 6 actions.
            Assert.True(XDiff.SearchActions(actions, path, out first, out last));
            Assert.Equal("a", actions[first].Key);
            Assert.Equal(XDiffActionType.TraverseParent, actions[last - 1].Type);
            Assert.Equal(6, last - first);
            // Changing the second step to a key that is not in the diff makes the search fail.
            path[1].Key = "zz";
            Assert.False(XDiff.SearchActions(actions, path, out first, out last));

            // The target has neither a nor c, yet the insertion of d under r still happens; the
            // two missing children each give a ChildNotFound warning, skipping 0 and then 5
            // actions.
            var doc = Doc("<r><x/></r>");
            var warnings = XDiff.Apply(doc, actions, Custom);
            Assert.Equal("<r><x /><d /></r>", doc.OuterXml);
            Assert.Equal(new[] { XDiffWarningType.ChildNotFound, XDiffWarningType.ChildNotFound }, warnings.ConvertAll(w => w.Type).ToArray());
            Assert.Equal(new[] { 0, 5 }, warnings.ConvertAll(w => w.ActionSkipCount).ToArray());

            var report = new MemoryStream();
            // The UTF-8 report carries each warning's type and skipped count, along with
            // surrounding XML that includes the r element.
            XDiff.WriteWarnings(report, warnings, Custom);
            string text = Encoding.UTF8.GetString(report.ToArray());
            Assert.Contains("Warning: ChildNotFound", text);
            Assert.Contains("XDiff Actions skipped: 5", text);
            Assert.Contains("<r>", text);
        }
    }
}
