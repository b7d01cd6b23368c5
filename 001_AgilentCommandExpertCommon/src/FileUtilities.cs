using System.IO;

namespace Agilent.CommandExpert.Common
{
    /// <summary>
    /// File operations shared by the tool.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Deletes the file; a missing file is not an error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
