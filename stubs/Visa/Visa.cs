// Stand-in for the VISA COM library (ResourceManager, message sessions, FormattedIO488), which is not
// available here: it opens TCPIP SOCKET resources over TCP and does IEEE 488.2 block and list formatting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Ivi.Visa.Interop
{
    public interface IVisaSession { }

    public interface IBaseMessage { }

    public class ResourceManager
    {
        /// <summary>Opens "TCPIP[board]::host::port::SOCKET"; any other resource is not present here.</summary>
        public IVisaSession Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "")
        {
            Match m = Regex.Match(ResourceName ?? "", @"^TCPIP\d*::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new COMException("Insufficient location information or the requested device or resource is not present in the system.", unchecked((int)0xBFFF0011));
            }
            return new SocketSession(m.Groups[1].Value, int.Parse(m.Groups[2].Value), openTimeout);
        }
    }

    internal class SocketSession : IMessage
    {
        private readonly TcpClient client = new TcpClient();
        private readonly NetworkStream stream;
        private readonly byte[] buffer = new byte[4096];
        private int start, end;
        private bool locked;

        public SocketSession(string host, int port, int openTimeout)
        {
            IAsyncResult result = client.BeginConnect(host, port, null, null);
            if (!result.AsyncWaitHandle.WaitOne(openTimeout))
            {
                client.Close();
                throw new COMException("Timeout expired before operation completed.", unchecked((int)0xBFFF0015));
            }
            client.EndConnect(result);
            stream = client.GetStream();
            Timeout = 2000;
        }

        public int Timeout
        {
            get { return client.ReceiveTimeout; }
            set { client.ReceiveTimeout = value; }
        }

        /// <summary>When true, a read ends after the termination character '\n'.</summary>
        public bool TerminationCharacterEnabled { get; set; }

        /// <summary>
        /// This stub ignores the lock type, timeout and other sessions and always grants the lock,
        /// unlike VISA, which can fail with a timeout while another session holds the resource.
        /// </summary>
        public string LockRsrc(AccessMode type, int lockTimeout, string requestedKey)
        {
            locked = true;
            return requestedKey;
        }

        public void UnlockRsrc()
        {
            if (!locked)
            {
                throw new COMException("Session or object reference does not have the requested resource locked.", unchecked((int)0xBFFF009C));
            }
            locked = false;
        }

        public void Close()
        {
            client.Close();
        }

        /// <summary>Device clear: discards the input not yet read.</summary>
        public void Clear()
        {
            while (stream.DataAvailable)
            {
                stream.Read(buffer, 0, buffer.Length);
            }
            start = end = 0;
        }

        public byte[] Read(int count)
        {
            List<byte> data = new List<byte>();
            while (data.Count < count)
            {
                if (start == end)
                {
                    start = 0;
                    end = stream.Read(buffer, 0, buffer.Length);
                    if (end == 0)
                    {
                        throw new IOException("The connection was closed by the instrument.");
                    }
                }
                data.Add(buffer[start++]);
                if (TerminationCharacterEnabled && data[data.Count - 1] == '\n')
                {
                    break;
                }
            }
            return data.ToArray();
        }

        public string ReadString(int count)
        {
            return Encoding.ASCII.GetString(Read(count));
        }

        public int Write(ref byte[] buffer, int count)
        {
            stream.Write(buffer, 0, count);
            return count;
        }
    }

    public class FormattedIO488
    {
        public IMessage IO { get; set; }

        public void WriteString(string data, bool flushAndEND = true)
        {
            Send(Encoding.ASCII.GetBytes(data));
        }

        /// <summary>Reads up to the termination character (or the timeout when it is disabled).</summary>
        public string ReadString()
        {
            return IO.ReadString(int.MaxValue);
        }

        /// <summary>Sends the command, then data as a definite-length block ("#", digit count, length, bytes), then '\n' when flushAndEND.</summary>
        public void WriteIEEEBlock(string Command, object data, bool flushAndEND = true)
        {
            byte[] bytes = (byte[])data;
            string length = bytes.Length.ToString();
            Send(Encoding.ASCII.GetBytes(Command + "#" + length.Length + length).Concat(bytes).Concat(flushAndEND ? new[] { (byte)'\n' } : new byte[0]).ToArray());
        }

        /// <summary>Reads a definite ("#NL...") or indefinite ("#0...\n") length block of bytes.</summary>
        public object ReadIEEEBlock(IEEEBinaryType type, bool seekToBlock = false, bool flushToEND = true)
        {
            // Only single-byte elements are read here, unlike FormattedIO488, which also converts
            // blocks into other element types such as integers and floating-point numbers.
            if (type != IEEEBinaryType.BinaryType_UI1)
            {
                throw new NotSupportedException("Only BinaryType_UI1 blocks are supported.");
            }
            byte first = ReadBytes(1)[0];
            while (seekToBlock && first != '#')
            {
                first = ReadBytes(1)[0];
            }
            int digits = ReadBytes(1)[0] - '0';
            if (first != '#' || digits < 0 || digits > 9)
            {
                throw new COMException("A format specifier in the format string is invalid.", unchecked((int)0xBFFF003F));
            }
            if (digits == 0)
            {
                byte[] rest = IO.Read(int.MaxValue);
                return rest.Take(rest.Length - 1).ToArray();
            }
            byte[] block = ReadBytes(int.Parse(Encoding.ASCII.GetString(ReadBytes(digits))));
            if (flushToEND)
            {
                ReadString();
            }
            return block;
        }

        /// <summary>Reads one reply line and splits it at any of the separators into numbers where they parse, else text.</summary>
        public object ReadList(IEEEASCIIType type = IEEEASCIIType.ASCIIType_Any, string listSeperator = ",;")
        {
            // Other list types throw here, unlike FormattedIO488, which converts list items to the
            // requested numeric type.
            if (type != IEEEASCIIType.ASCIIType_Any)
            {
                throw new NotSupportedException("Only ASCIIType_Any lists are supported.");
            }
            double number;
            return ReadString().TrimEnd('\r', '\n').Split(listSeperator.ToCharArray())
                .Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : s).ToArray();
        }

        private void Send(byte[] bytes)
        {
            IO.Write(ref bytes, bytes.Length);
        }

        private byte[] ReadBytes(int count)
        {
            List<byte> data = new List<byte>(count);
            while (data.Count < count)
            {
                data.AddRange(IO.Read(count - data.Count));
            }
            return data.ToArray();
        }
    }
}
