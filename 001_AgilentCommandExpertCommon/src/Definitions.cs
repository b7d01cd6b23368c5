/*
 * Holds bug-report contact strings as public constants, which are copied into callers at compile
 * time, so changing one needs callers rebuilt.
 */
namespace Agilent.CommandExpert.Common
{
    public static class Definitions
    {
        /// <summary>
        /// The subject text is already percent-encoded, so anything appended to it must be encoded
        /// too.
        /// </summary>
        public const string BugEmailURI = "mailto:bug-reports@support.example?subject=Command%20Expert%20Bug%20Report:";
        public const string BugEmailAddress = "bug-reports@support.example";
        public const string BugEmailAddressStudio = "studio-help@support.example";
    }
}
