using System;
using System.IO;

namespace Agilent.CommandExpert.Common
{
    /// <summary>
    /// Facts about the running installation.
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// The folder this assembly was loaded from (its original folder, also when shadow copied).
        /// </summary>
        public static string BinPath
        {
            get { return Path.GetDirectoryName(new Uri(typeof(EnvironmentHelper).Assembly.CodeBase).LocalPath); }
        }
    }
}
