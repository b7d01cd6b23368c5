using System;
using System.IO;

namespace Agilent.CommandExpert.Common
{
    /// <summary>
    /// Locations of the tool's files.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns the tool's per-user data folder, or the named folder inside it, creating it when create is true.
        /// </summary>
        public static string DataFileDirectoryPerUser(string subFolder, bool create)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Agilent", "Command Expert", subFolder);
            if (create)
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
