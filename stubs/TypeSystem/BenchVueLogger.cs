// Stand-in for the suite's common type system logger (not part of this repository):
// appends each line, with its time, to BenchVue.log in the temporary folder.
using System;
using System.IO;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class BenchVueLogger
    {
        private static readonly BenchVueLogger _instance = new BenchVueLogger();

        public static BenchVueLogger Instance
        {
            get { return _instance; }
        }

        public string LogFile
        {
            get { return Path.Combine(Path.GetTempPath(), "BenchVue.log"); }
        }

        public void Log(string message)
        {
            lock (this)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("o") + " " + message + Environment.NewLine);
            }
        }
    }
}
