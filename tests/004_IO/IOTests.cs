/*
 * Checks the IO class against a StubInstrument InstrumentListener on a loopback port, over both
 * raw socket and VISA socket connections. The tests cover writes, queries, line and binary reads,
 * IEEE definite-length blocks and timeouts. They also cover failed connections, the debug log
 * file, and the checks on resource descriptors and addresses. Each connected test opens its own
 * listener on port 0 and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Keysight.BenchVue.InternalCommon.Instruments.IO;
using StubInstrument;
using Xunit;

namespace Tests.InternalCommonIO
{
    public class IOSocketsTests
    {
        /// <summary>
        /// Binding to port 0 makes the system pick a free loopback port; the listener is stopped
        /// right away, so nothing is listening on the returned port.
        /// </summary>
        internal static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("localhost")]
        public void SocketsWriteQueryReadAndBlocks(string host)
        {
            // Port 0 lets the system pick the port; instrument.Port reports the port it chose.
            using (InstrumentListener instrument = new InstrumentListener(0))
            {
                IO io = new IO();
                // The last argument is the throwException flag seen in
                // FailedConnectReturnsFalseOrThrows; the two 2000 values are timeouts.
                Assert.True(io.ConnectSockets(host, instrument.Port, 2000, 2000, true, false));
                // Even when connecting by "localhost", IP ends up as a numeric address and
                // Hostname is filled in.
                Assert.True(IO.IsIPAddress(io.IP));
                Assert.False(string.IsNullOrEmpty(io.Hostname));
                // Write takes format arguments, so this sends "FREQ 10", which the stub echoes
                // back for FREQ?.
                io.Write("FREQ {0}", 10);
                Assert.Equal("10", io.Query("FREQ?"));
                io.Write("*IDN?");
                // Read(100, false) and ReadSocketLineX keep the trailing newline, while ReadLine
                // strips it.
                Assert.Equal(InstrumentListener.Identity + "\n", io.Read(100, false));
                io.Write("*IDN?");
                Assert.Equal(InstrumentListener.Identity, io.ReadLine());
                io.Write("*IDN?");
                Assert.Equal(InstrumentListener.Identity + "\n", io.ReadSocketLineX());
                byte[] data = { 0, 10, 35, 255, 44 };
                // The header for 5 bytes is "#15", following the pattern in
                // BuildsDefiniteSizeBlockHeader. A newline follows the data, and reading it back
                // as one block must give the same five bytes.
                io.WriteBinary(Encoding.ASCII.GetBytes("DATA ").Concat(IO.GetBinaryDefiniteSizeBlockHeader(data.Length)).Concat(data).Concat(new byte[] { 10 }).ToArray());
                io.Write("DATA?");
                Assert.Equal(data, io.ReadBinaryDefiniteSizeBlocks(1)[0]);
                // While connected, changing any of these five settings throws.
                foreach (Action change in new Action[] { () => io.IP = "x", () => io.Hostname = "x", () => io.ConnectionString = "x", () => io.ResourceDescriptor = "x", () => io.IOType = IO.IOTypeEnum.VISA })
                {
                    Assert.Throws<Exception>(change);
                }
                // With AttemptIPResolve on, setting Hostname while connected does not throw. After
                // Close, setting IP is allowed.
                io.AttemptIPResolve = true;
                io.Hostname = "x";
                io.Close();
                Assert.False(io.Connected);
                io.IP = "x";
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedConnectReturnsFalseOrThrows(bool throwException)
        {
            IO io = new IO();
            // Nothing listens on ClosedPort, so the connect fails; the last argument decides
            // between returning false and throwing.
            Func<bool> connect = () => io.ConnectSockets("127.0.0.1", ClosedPort(), 2000, 2000, false, throwException);
            if (throwException)
            {
                Assert.Contains("Unable to connect", Assert.Throws<Exception>(() => connect()).Message);
            }
            else
            {
                Assert.False(connect());
            }
            Assert.False(io.Connected);
        }

        [Theory]
        [InlineData("#15hello,#13abc", 2, null)]
        [InlineData("#15hello,#10,#13abc", 3, null)]
        [InlineData("x5hello", 1, "Unexpected block header.")]
        [InlineData("#15hello;#13abc", 2, "Comma not found.")]
        [InlineData("#15hello,#13abc", 1, "Trailing endline not found in binary block")]
        public void ReadsDefiniteSizeBlocks(string reply, int count, string error)
        {
            using (InstrumentListener instrument = new InstrumentListener(0))
            {
                IO io = new IO();
                io.ConnectSockets("127.0.0.1", instrument.Port, 2000, 2000, false, true);
                // The stub answers LIST? with the text set by LIST.
                io.Write("LIST " + reply);
                io.Write("LIST?");
                if (error != null)
                {
                    Assert.Equal(error, Assert.Throws<Exception>(() => io.ReadBinaryDefiniteSizeBlocks(count)).Message);
                }
                else
                {
                    // Stripping the headers gives the expected text: "#15hello,#13abc" becomes
                    // "hello,abc", and the empty block makes "hello,,abc".
                    Assert.Equal(reply.Replace("#15", "").Replace("#13", "").Replace("#10", ""), string.Join(",", io.ReadBinaryDefiniteSizeBlocks(count).Select(Encoding.ASCII.GetString)));
                }
                io.Close();
            }
        }

        [Theory]
        [InlineData(0, "#10")]
        [InlineData(1234, "#41234")]
        [InlineData(int.MaxValue, null)]
        public void BuildsDefiniteSizeBlockHeader(int length, string header)
        {
            if (header == null)
            {
                Assert.Throws<Exception>(() => IO.GetBinaryDefiniteSizeBlockHeader(length));
            }
            else
            {
                Assert.Equal(header, Encoding.ASCII.GetString(IO.GetBinaryDefiniteSizeBlockHeader(length)));
            }
        }

        [Fact]
        public void ReceiveTimeoutEndsAReadWithNoReply()
        {
            using (InstrumentListener instrument = new InstrumentListener(0))
            {
                IO io = new IO();
                // The getter throws before any connection exists.
                Assert.Throws<Exception>(() => io.ReceiveTimeout);
                io.ConnectSockets("127.0.0.1", instrument.Port, 2000, 2000, false, true);
                io.ReceiveTimeout = 300;
                Assert.Equal(300, io.ReceiveTimeout);
                // No query was sent, so ReadLine waits the 300 ms and then fails with an
                // IOException or a subtype.
                Assert.ThrowsAny<IOException>(() => io.ReadLine());
                io.Close();
            }
        }
    }

    public class IOVisaTests
    {
        /// <summary>
        /// Builds a VISA socket descriptor for the listener's port on 127.0.0.1.
        /// </summary>
        private static string Socket(int port)
        {
            return "TCPIP0::127.0.0.1::" + port + "::SOCKET";
        }

        [Fact]
        public void VisaWriteQueryBlocksListsAndClear()
        {
            using (InstrumentListener instrument = new InstrumentListener(0))
            {
                IO io = new IO();
                // ReceiveTimeout reports the 2000 passed to ConnectVISA.
                Assert.True(io.ConnectVISA(Socket(instrument.Port), 2000, 2000, false));
                Assert.Equal(2000, io.ReceiveTimeout);
                io.Write("FREQ 10");
                Assert.Equal("10", io.Query("FREQ?"));
                byte[] data = { 0, 10, 35, 255, 44 };
                // WriteIEEEBlock sends the prefix followed by a block, and QueryBinaryData returns
                // only the data bytes.
                io.WriteIEEEBlock("DATA ", data);
                Assert.Equal(data, io.QueryBinaryData("DATA?"));
                io.Write("*IDN?");
                // ReadBinary(5) returns the first five bytes of the identity reply and leaves the
                // rest unread.
                Assert.Equal("Stand", Encoding.ASCII.GetString(io.ReadBinary(5)));
                io.DeviceClear();
                // After DeviceClear, the unread rest of the identity reply does not show up ahead
                // of the FREQ? answer.
                Assert.Equal("10", io.Query("FREQ?"));
                io.ReceiveTimeout = 300;
                Assert.ThrowsAny<IOException>(() => io.ReadLine());
                io.bDisableTerminationChar = true;
                // With no query pending, the read times out with termination on and with it
                // disabled. After termination is restored, the next query works again.
                Assert.ThrowsAny<IOException>(() => io.ReadBinary(5));
                io.bDisableTerminationChar = false;
                Assert.Equal("10", io.Query("FREQ?"));
                // Close's FinalReleaseComObject throws for a session that is not a COM object.
                Assert.IsType<ArgumentException>(Record.Exception(() => io.Close()));
                Assert.False(io.Connected);
            }
        }

        [Theory]
        [InlineData("1.5,2.25,-3")]
        [InlineData("#131.5,2.25;-3")]
        public void QueryFloatDataReadsAList(string reply)
        {
            using (InstrumentListener instrument = new InstrumentListener(0))
            {
                IO io = new IO();
                io.ConnectVISA(Socket(instrument.Port), 2000, 2000, true);
                io.Write("VOLT " + reply);
                Assert.Equal(new[] { 1.5f, 2.25f, -3f }, io.QueryFloatData("VOLT?"));
                // Close's exception is captured and ignored, as in the test above.
                Record.Exception(() => io.Close());
            }
        }

        [Theory]
        [InlineData("GPIB0::7::INSTR", false)]
        [InlineData("GPIB0::7::INSTR", true)]
        [InlineData(null, false)]
        public void UnknownResourceReturnsFalseOrThrows(string descriptor, bool throwException)
        {
            IO io = new IO();
            // A null case stands for a VISA socket on a port where nothing listens.
            descriptor = descriptor ?? Socket(IOSocketsTests.ClosedPort());
            if (throwException)
            {
                // The message starts with "Unable to connect to " followed by the descriptor.
                Assert.StartsWith("Unable to connect to " + descriptor, Assert.Throws<Exception>(() => io.ConnectVISA(descriptor, 2000, 2000, true)).Message);
            }
            else
            {
                Assert.False(io.ConnectVISA(descriptor, 2000, 2000, false));
            }
            Assert.False(io.Connected);
        }
    }

    public class IODebugTests
    {
        [Fact]
        public void DebugFileHoldsALinePerOperation()
        {
            using (InstrumentListener instrument = new InstrumentListener(0))
            {
                // With Debug on, each operation writes a tab-separated line to
                // debug_ioout_unitA.txt in the working directory.
                IO io = new IO { Debug = true };
                io.ConnectSockets("127.0.0.1", instrument.Port, 2000, 2000, false, true);
                io.Write("*IDN?");
                io.Read(100, true);
                io.Close();
                // Skips everything up to and including the header line starting with "Time", then
                // splits each remaining line on tabs.
                string[][] lines = File.ReadAllLines("debug_ioout_unitA.txt").SkipWhile(l => !l.StartsWith("Time")).Skip(1).Select(l => l.Split('\t')).ToArray();
                // Column 4 holds the operation name and column 2 the thread id. Column 6 holds the
                // data, showing the written newline as \n and the read identity without it.
                Assert.Equal(new[] { "ConnectSockets", "Write", "Read", "Close" }, lines.Select(l => l[4]));
                Assert.All(lines, l => Assert.Equal(Thread.CurrentThread.ManagedThreadId.ToString(), l[2]));
                Assert.Equal("*IDN?\\n", lines[1][6]);
                Assert.Equal(InstrumentListener.Identity, lines[2][6]);
            }
        }
    }

    public class IODescriptorTests
    {
        [Theory]
        [InlineData("GPIB0::7::INSTR", true, false, false, false)]
        [InlineData("TCPIP0::host::inst0::INSTR", false, true, false, false)]
        [InlineData("TCPIP0::host::5025::SOCKET", false, true, true, false)]
        [InlineData("tcpip0::host::5025::socket", false, false, true, false)]
        [InlineData("TCPIP0::host::5025::SOCKET:", false, true, false, false)]
        [InlineData("asrl1::instr", false, false, false, true)]
        [InlineData(null, false, false, false, false)]
        public void DescriptorChecks(string descriptor, bool gpib, bool lan, bool socket, bool rs232)
        {
            IO io = new IO { ResourceDescriptor = descriptor };
            Assert.Equal(new[] { gpib, lan, socket, rs232 }, new[] { io.IsConnectionGPIB(), io.IsConnectionLAN(), io.IsConnectionVISASockets(), io.IsConnectionRS232() });
        }

        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("::1", true)]
        [InlineData("5025", true)]
        [InlineData("localhost", false)]
        [InlineData("", false)]
        public void IsIPAddress(string text, bool expected)
        {
            Assert.Equal(expected, IO.IsIPAddress(text));
        }
    }
}
