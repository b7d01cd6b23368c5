/*
 * Opens a socket connection to the host and port on the command line, sends the query, prints the
 * reply and closes the connection. Any other argument count prints the usage and returns exit code
 * 2.
 */
using System;
using Keysight.BenchVue.InternalCommon.Instruments.IO;

namespace Examples.Query
{
    /// <summary>Usage: Query.exe HOST PORT QUERY, e.g. Query.exe 127.0.0.1 5025 "*IDN?"</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: Query.exe HOST PORT QUERY");
                return 2;
            }
            IO io = new IO();
            // int.Parse throws on a port that is not a number, so the program stops before any
            // connection is made.
            io.ConnectSockets(args[0], int.Parse(args[1]), 5000, 5000, false, true);
            Console.WriteLine(io.Query("{0}", args[2]));
            io.Close();
            return 0;
        }
    }
}
