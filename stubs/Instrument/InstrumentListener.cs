// Stand-in for a SCPI instrument on the network (a device, not rebuilt): listens on a loopback TCP port,
// reads one command or query a line, keeps the last value sent for each command header and answers
// "HDR?" with it (a definite-length block is kept and sent back as it came), "*IDN?" with its identity,
// and forgets all on "*RST".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StubInstrument
{
    public class InstrumentListener : IDisposable
    {
        public const string Identity = "Stand-in,Instrument,0,1.0";
        private readonly TcpListener listener;
        private readonly Dictionary<string, byte[]> values = new Dictionary<string, byte[]>();

        /// <summary>Starts listening on 127.0.0.1 at port (0 picks a free one).</summary>
        public InstrumentListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    for (byte[] message = ReadMessage(stream); message != null; message = ReadMessage(stream))
                    {
                        byte[] reply = Execute(message);
                        if (reply != null)
                        {
                            reply = reply.Concat(new[] { (byte)'\n' }).ToArray();
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // A closed or malformed connection ends this client only.
                }
            }
        }

        /// <summary>Reads up to '\n'; a definite-length block ("#", digit count, length, bytes) is taken whole, so its bytes may hold '\n'.</summary>
        private static byte[] ReadMessage(Stream stream)
        {
            MemoryStream message = new MemoryStream();
            int b = stream.ReadByte();
            while (b != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                message.WriteByte((byte)b);
                bool block = b == '#';
                b = stream.ReadByte();
                if (block && b >= '1' && b <= '9')
                {
                    message.WriteByte((byte)b);
                    byte[] length = ReadExact(stream, b - '0');
                    byte[] data = ReadExact(stream, int.Parse(Encoding.ASCII.GetString(length)));
                    message.Write(length, 0, length.Length);
                    message.Write(data, 0, data.Length);
                    b = stream.ReadByte();
                }
            }
            return message.ToArray();
        }

        private static byte[] ReadExact(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int n = 0, got; n < count; n += got)
            {
                if ((got = stream.Read(data, n, count - n)) == 0)
                {
                    throw new IOException("The connection was closed.");
                }
            }
            return data;
        }

        /// <summary>Runs one message ("HDR value", "HDR?", "*IDN?", "*RST"); returns the reply without '\n', or null.</summary>
        private byte[] Execute(byte[] message)
        {
            string text = Encoding.ASCII.GetString(message);
            int space = text.IndexOf(' ');
            string header = (space < 0 ? text : text.Substring(0, space)).ToUpperInvariant();
            lock (values)
            {
                if (header == "*RST")
                {
                    values.Clear();
                }
                else if (header == "*IDN?")
                {
                    return Encoding.ASCII.GetBytes(Identity);
                }
                else if (header.EndsWith("?"))
                {
                    byte[] value;
                    return values.TryGetValue(header.TrimEnd('?'), out value) ? value : new byte[0];
                }
                else
                {
                    values[header] = message.Skip(space < 0 ? message.Length : space + 1).ToArray();
                }
            }
            return null;
        }
    }

    public static class Program
    {
        /// <summary>Usage: StubInstrument.exe PORT; runs until stopped (Ctrl+C).</summary>
        public static void Main(string[] args)
        {
            using (InstrumentListener instrument = new InstrumentListener(int.Parse(args[0])))
            {
                Console.WriteLine("Instrument listening on 127.0.0.1:{0}", instrument.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
