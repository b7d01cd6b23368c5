/*
 * Talks to a test instrument over either a VISA session (COM interop) or a raw TCP socket, and
 * offers text, binary, IEEE block and query calls on top of that. ConnectVISA or ConnectSockets
 * sets IOType, and every later read, write and timeout call branches on that value to reach VisaIO
 * or SocketStream. All I/O runs inside a lock on the shared Lock object, and Query holds it across
 * its write and read. Connected stays true from a successful connect until Close, and while it is
 * true most property setters throw. ResourceDescriptor also decides whether the RS232 delay and
 * the VISA termination character apply, and Debug mirrors each logged call into a text file.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using Ivi.Visa.Interop;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.InternalCommon.Instruments.IO
{
    /// <summary>
    /// Not thread-affine: any thread may call in, and the Lock object is what keeps two threads
    /// from mixing bytes on the one connection.
    /// </summary>
    public class IO : INotifyPropertyChanged
    {
        public enum IOTypeEnum
        {
            NotSet,
            VISA,
            Sockets
        };

        // Private members
        private ResourceManager VisaRM;
        /// <summary>
        /// Holds the opened VISA session in its IO property. It is null until ConnectVISA succeeds,
        /// so VISA paths touched before that throw.
        /// </summary>
        private FormattedIO488 VisaIO;
        /// <summary>
        /// Read by ConnectVISA and Close, which take and release an exclusive VISA lock when it is
        /// true.
        /// </summary>
        private bool _VisaLockingEnabled = false;
        private string _ResourceDescriptor;
        private TcpClient Socket;
        private NetworkStream SocketStream;
        private string _Hostname;
        private string _IP;
        /// <summary>
        /// Only ReadBinary reads this, and only on a VISA connection.
        /// </summary>
        public bool bDisableTerminationChar = false;
        /// <summary>
        /// Set through the IOType property. NotSet makes reads and writes do nothing and makes
        /// ReceiveTimeout throw.
        /// </summary>
        private IOTypeEnum _IOType;
        private string _ConnectionString;
        private string DebugFilename;
        private FileStream DebugFile;
        private StreamWriter DebugWriter;
        /// <summary>
        /// Message thrown by the setters below when a connection is open.
        /// </summary>
        string UnableToChangeValueException = "Unable to change value when connected.";
        /// <summary>
        /// Milliseconds slept after writes and reads when the resource descriptor starts with an
        /// ASRL (serial) interface.
        /// </summary>
        public int RS232Delay = 270;

        //
        // Public Members
        //

        /// <summary>
        /// VISA Resource Descriptor
        /// </summary>
        public string ResourceDescriptor
        {
            get
            {
                return _ResourceDescriptor;
            }
            set
            {
                // While connected the value is fixed. Close clears Connected, so the descriptor
                // can change again after it.
                if (!Connected)
                {
                    _ResourceDescriptor = value;
                }
                else
                {
                    throw new Exception(UnableToChangeValueException);
                }
                OnPropertyChanged("ResourceDescriptor");
            }
        }

        /// <summary>
        /// Hostname
        /// </summary>
        public string Hostname
        {
            get
            {
                return _Hostname;
            }
            set
            {
                // With AttemptIPResolve true the hostname may still change while connected, which
                // lets a late lookup store its result.
                if (!Connected || AttemptIPResolve)
                {
                    _Hostname = value;
                }
                else
                {
                    throw new Exception(UnableToChangeValueException);
                }
                OnPropertyChanged("Hostname");
            }
        }


        /// <summary>
        /// IP
        /// </summary>
        public string IP
        {
            get
            {
                return _IP;
            }
            set
            {
                if (!Connected)
                {
                    _IP = value;
                }
                else
                {
                    throw new Exception(UnableToChangeValueException);
                }
                OnPropertyChanged("IP");
            }
        }

        /// <summary>
        /// Connected Indicated the state of the class
        /// </summary>
        public bool Connected { get; protected set; }

        /// <summary>
        /// IOType indicate which connection type is established. VISA, Sockets
        /// </summary>
        public IOTypeEnum IOType
        {
            get
            {
                return _IOType;
            }
            set
            {
                // Unlike the other setters this one raises no PropertyChanged.
                if (!Connected)
                {
                    _IOType = value;
                }
                else
                {
                    throw new Exception(UnableToChangeValueException);
                }
            }
        }

        /// <summary>
        /// ConnectVISA stores the resource descriptor here and ConnectSockets stores the host or IP
        /// string it was given.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
            set
            {
                if (!Connected)
                {
                    _ConnectionString = value;
                }
                else
                {
                    throw new Exception(UnableToChangeValueException);
                }
                OnPropertyChanged("ConnectionString");
            }
        }

        /// <summary>
        /// AttemptIPResolve Lookup the hostname from the ip address. This takes time.
        /// </summary>
        public bool AttemptIPResolve { get; set; }


        /// <summary>
        /// ReceiveTimeout
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                // Taken so a timeout change can't land in the middle of another thread's read. The
                // value is in milliseconds for both transports.
                lock (Lock)
                {
                    int timeout = 0;
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        timeout = Socket.ReceiveTimeout;
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        timeout = VisaIO.IO.Timeout;
                    }
                    else
                    {
                        // Before any connect IOType is NotSet, so both getter and setter land
                        // here.
                        throw new Exception("Set initial value in Connect.");
                    }
                    return timeout;
                }
            }
            set
            {
                lock (Lock)
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        Socket.ReceiveTimeout = value;
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        VisaIO.IO.Timeout = value;
                    }
                    else
                    {
                        throw new Exception("Set initial value in Connect.");
                    }
                }
            }
        }

        /// <summary>
        /// Lock
        /// </summary>
        public object Lock { get; private set; }

        /// <summary>
        /// Debug
        /// </summary>
        private bool _Debug { get; set; }
        public bool Debug
        {
            get
            {
                return _Debug;
            }
            set
            {
                // The backing flag is set before the file opens, but WriteDebug is only called
                // behind an if (Debug) check, so every call finds DebugWriter open.
                _Debug = value;
                // Setting true creates or truncates debug_ioout_unitA.txt in the current working
                // directory and writes a header, closing a file opened by an earlier true. Setting
                // false leaves the file open until Close.
                if (value)
                {
                    CloseDebugFile();
                    // Initialize debug output

                    // Create side logging
                    DebugFilename = string.Format("debug_ioout_unit{0}.txt", "A");
                    DebugFile = new FileStream(DebugFilename, FileMode.Create, FileAccess.Write);
                    DebugWriter = new StreamWriter(DebugFile);
                    DebugWriter.WriteLine(string.Format("Log start {0} {1}\n\n", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString()));
                    DebugWriter.WriteLine("Time\t\t\tThread ID\tFunction\t\tParameters/Output/Input");
                }
            }
        }

        /// <summary>
        /// The values come from the params array. A byte[] argument stays a single element and is
        /// decoded as ASCII, while a byte[][] converts to object[] by array covariance, so each of
        /// its blocks becomes its own value.
        /// </summary>
        private void WriteDebug(string function, params object[] values)
        {
            // One line per call; byte arrays are shown as ASCII and newlines escaped.
            DebugWriter.WriteLine(string.Format("{0}\t\t{1}\t\t{2}\t\t{3}", DateTime.Now.ToString("HH:mm:ss.fff"), Thread.CurrentThread.ManagedThreadId, function, string.Join(", ", values.Select(v => v is byte[] ? Encoding.ASCII.GetString((byte[])v) : v))).Replace("\n", "\\n"));
        }

        /// <summary>
        /// StreamWriter.Close flushes buffered lines and then closes its stream. The fields aren't
        /// nulled, so a later Debug = true opens a new file.
        /// </summary>
        private void CloseDebugFile()
        {
            if (DebugWriter != null)
            {
                DebugWriter.Close();
            }
            if (DebugFile != null)
            {
                DebugFile.Close();
            }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public IO()
        {
            // These setters run with Connected false, so they can't throw. Debug = false opens no
            // file.
            IOType = IOTypeEnum.NotSet;
            Lock = new object();
            Debug = false;
        }

        ~IO()
        {
        }

        // Misc functions

        /// <summary>
        /// Lock the current thread if any functions are called. 
        /// This is used when we want a segment of code to not be interupted.
        /// </summary>
        public void ISLock()
        {
        }



        //
        // Public member functions
        //

        //
        // Connect
        // 
        // VISA Connection
        public bool ConnectVISA(string resourceDescriptor, int connectTimeout, int receiveTimeout, bool bThrowException)
        {
            // A failure anywhere in this block is logged and then either rethrown as a new
            // exception or turned into false. Connected stays false either way.
            try
            {
                // Create instance of resource manager 
                VisaRM = new ResourceManager();

                // Create instance of VISA object
                VisaIO = new FormattedIO488();

                // These run before Open because IsConnectionRS232 and IsConnectionVISASockets read
                // ResourceDescriptor. If a connection is already open, the ConnectionString setter
                // throws here and the catch below handles it.
                ConnectionString = resourceDescriptor;
                ResourceDescriptor = resourceDescriptor;

                IOType = IOTypeEnum.VISA;

                // connectTimeout is passed as the open timeout in milliseconds, and NO_LOCK leaves
                // the session shared.
                VisaIO.IO = (IMessage)VisaRM.Open(resourceDescriptor, AccessMode.NO_LOCK, connectTimeout, "");

                // Serial and VISA socket sessions don't end a read on their own, so turning on the
                // termination character makes ReadString stop at the line end.
                if (IsConnectionRS232() || IsConnectionVISASockets())
                {
                    VisaIO.IO.TerminationCharacterEnabled = true;
                }

                if (_VisaLockingEnabled)
                {
                    VisaIO.IO.LockRsrc(Ivi.Visa.Interop.AccessMode.EXCLUSIVE_LOCK, 5000, "");    // lock the resource for 5 seconds
                }
            }
            catch (Exception ex)
            {
                string errString = string.Format("Unable to connect to {0} {1}.", resourceDescriptor, ex.Message);
                BenchVueLogger.Instance.Log(errString);

                if (bThrowException)
                {
                    throw new Exception(errString);
                }
                else
                {
                    return false;
                }
            }

            ConnectionString = resourceDescriptor;
            ResourceDescriptor = resourceDescriptor;

            // The receive timeout, in milliseconds, only applies once the session exists.
            VisaIO.IO.Timeout = receiveTimeout;
            IOType = IOTypeEnum.VISA;

            // Set last, so a connect that fails part way never reports Connected.
            Connected = true;

            if (Debug)
            {
                WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, resourceDescriptor, connectTimeout, receiveTimeout, bThrowException);
            }

            return true;
        }

        public bool ConnectSockets(string iphostname, int port, int connectTimeout, int receiveTimeout, bool bLookupHostname, bool bThrowException)
        {
            // Attempt to connect
            Socket = new TcpClient();
            // The async connect with a wait handle is what lets the connect timeout apply. A plain
            // TcpClient.Connect has no timeout parameter.
            IAsyncResult result = Socket.BeginConnect(iphostname, port, null, null);

            // Waits at most connectTimeout milliseconds. On timeout or refusal the client is closed,
            // which abandons the pending connect.
            bool success = result.AsyncWaitHandle.WaitOne(connectTimeout, true) && Socket.Connected;

            // Connection failed.
            if (!success)
            {
                Socket.Close();
                if (bThrowException)
                {
                    throw new Exception(string.Format("Unable to connect to {0} port {1}.", iphostname, port));
                }
                else
                {
                    return false;
                }
            }

            // Connection success
            Socket.EndConnect(result);

            // If iphostname contains an IP address
            if (IsIPAddress(iphostname))
            {
                IP = iphostname;
                // Do a reverse lookup?
                if (bLookupHostname)
                {
                    // Runs after the socket is connected but before Connected is set. A DNS
                    // exception here propagates whatever bThrowException says, and Connected stays
                    // false.
                    IPHostEntry hostinfo = Dns.GetHostEntry(iphostname);
                    Hostname = hostinfo.HostName;
                }
            }
            else
            {
                Hostname = iphostname;
                // When several addresses come back, only the first is kept as IP.
                IPAddress[] ip = Dns.GetHostAddresses(iphostname);
                if (ip.Length > 0)
                {
                    IP = ip[0].ToString();
                }
            }

            ConnectionString = iphostname;

            // Connection success
            Socket.ReceiveTimeout = receiveTimeout;
            // Disables Nagle batching, so each short command is sent at once instead of waiting to
            // be joined with later writes.
            Socket.NoDelay = true;
            IOType = IOTypeEnum.Sockets;
            // Create stream
            SocketStream = Socket.GetStream();

            Connected = true;

            if (Debug)
            {
                WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, iphostname, port, connectTimeout, receiveTimeout, bLookupHostname, bThrowException);
            }
            return true;
        }

        public void Close()
        {
            // Cleared first, so the property setters accept new values once Close returns, even if
            // a release step below throws.
            Connected = false;
            // Connection will be closed
            if (IOType == IOTypeEnum.Sockets)
            {
                Socket.Close();
            }
            else if (IOType == IOTypeEnum.VISA)
            {
                // Release the IO
                if ((VisaIO != null))
                {
                    // The session is unlocked and closed before its COM wrapper is released.
                    // Releasing first would leave nothing to call Close on.
                    if (VisaIO.IO != null)
                    {
                        if (_VisaLockingEnabled)
                        {
                            VisaIO.IO.UnlockRsrc();
                        }
                        VisaIO.IO.Close();
                        // FinalReleaseComObject drops every runtime reference to the COM object at
                        // once, not just one.
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(VisaIO.IO);
                    }
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(VisaIO);
                }
                if ((VisaRM != null))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(VisaRM);
                }

                VisaIO = null;
                VisaRM = null;

                GC.Collect();  // GC via collect is required for FinalReleaseComObject to Free the COM Objects.
            }

            // Logged before the debug file closes. Any debug write after Close would hit the
            // closed writer.
            if (Debug)
            {
                WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            CloseDebugFile();
        }

        //
        // Static members
        //
        public static bool IsIPAddress(string iphostname)
        {
            // Accepts both IPv4 and IPv6 text forms. The parsed value is thrown away.
            return IPAddress.TryParse(iphostname, out IPAddress test);
        }

        //
        // Internal Functions
        //
        void HandleException(Exception ex)
        {
            throw ex;
        }

        /// <summary>
        ///  Event Handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the setters for ResourceDescriptor, Hostname, IP and ConnectionString, after
        /// the value is stored.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        //
        // Commands
        //
        public void Write(string format, params object[] args)
        {
            // Always appends the line end.
            Write(true, format, args);
        }

        public void Write(bool appendEndline, string format, params object[] args)
        {
            lock (Lock)
            {
                // The lock is reentrant for one thread, so Query can call this while already
                // holding Lock.
                string command;

                // Format command
                command = string.Format(format, args);

                // Example: "*IDN?" is sent as "*IDN?\n". Text already ending in '\n' is left
                // alone, and an empty formatted command throws on the index check.
                if (appendEndline)
                {
                    // Make sure our newline is '\n' rather that "\r\n"
                    if (command[command.Length - 1] != '\n')
                    {
                        command += '\n';
                    }
                }

                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        // ASCII encoding turns any character above 127 into '?'.
                        byte[] buffer = Encoding.ASCII.GetBytes(command);
                        SocketStream.Write(buffer, 0, buffer.Length);
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        VisaIO.WriteString(command);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, command.Replace("\n", "\\n"));
                }

                // The serial delay follows every write, giving the instrument time before the next
                // command.
                if (IsConnectionRS232())
                {
                    Thread.Sleep(RS232Delay);
                }
            }
        }

        /// <summary>
        /// Sends the bytes exactly as given, with no line end added and no RS232 delay.
        /// </summary>
        public void WriteBinary(byte[] data)
        {
            // Lock thread
            lock (Lock)
            {
                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        SocketStream.Write(data, 0, data.Length);
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        VisaIO.IO.Write(ref data, data.Length);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, data);
                }
            }
        }

        public void WriteIEEEBlock(string command, byte[] data, bool flushEnd = true)
        {
            // Lock thread
            lock (Lock)
            {
                try
                {
                    // Uses the VISA formatted IO whatever IOType is, so it needs a VISA
                    // connection.
                    VisaIO.WriteIEEEBlock(command, data, flushEnd);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Builds an IEEE 488.2 definite-length header, '#', then the digit count, then the length
        /// digits. Example: 1500 has 4 digits, giving the 6 bytes "#41500". Lengths from
        /// 1,000,000,000 up have 10 digits and throw.
        /// </summary>
        public static byte[] GetBinaryDefiniteSizeBlockHeader(int dataLength)
        {
            int blockLength;
            byte[] blockBytes, lengthBytes;
            blockLength = dataLength.ToString().Length;

            if (blockLength < 0 || blockLength > 9)
            {
                //INVALID_BLOCK_LENGTH
                throw new Exception("Size of Length is out of bounds for WriteBinaryDefiniteSizeBlock.");
            }

            // Two bytes hold '#' and the digit count, and the rest hold the decimal length.
            blockBytes = new byte[2 + blockLength];

            blockBytes[0] = Encoding.ASCII.GetBytes("#")[0];
            blockBytes[1] = Encoding.ASCII.GetBytes(blockLength.ToString())[0];

            lengthBytes = Encoding.ASCII.GetBytes(dataLength.ToString());
            int i = 2;
            foreach (byte b in lengthBytes)
            {
                blockBytes[i] = b;
                i++;
            }
            return blockBytes;
        }

        //
        // Read Commands
        //

        // Read one line
        public string Read()
        {
            // Reads one line with surrounding whitespace trimmed, by way of ReadLine.
            return ReadLine();
        }


        /// <summary>
        /// Reads at most readCount bytes. Socket reads stop early at a line end, and trimEndline
        /// removes only trailing '\n' characters, not '\r'.
        /// </summary>
        public string Read(int readCount, bool trimEndline)
        {
            string str;

            // Lock thread
            lock (Lock)
            {
                // If IOType is NotSet, neither branch runs and the empty string is returned.
                str = string.Empty;

                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        str = ReadSocket(readCount);
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        str = VisaIO.IO.ReadString(readCount);
                    }
                    if (trimEndline)
                    {
                        str = str.TrimEnd(new char[] { '\n' });
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

                if (IsConnectionRS232())
                {
                    Thread.Sleep(RS232Delay);
                }

                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, str.Replace("\n", "\\n"));
                }
            }
            return str;
        }

        /// <summary>
        /// Unlike Read(int, bool), this writes no debug line.
        /// </summary>
        public string ReadLine(bool trimEndline = true)
        {
            string str;

            lock (Lock)
            {
                str = string.Empty;

                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        str = ReadSocketLine();
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        str = VisaIO.ReadString();
                    }
                    if (trimEndline)
                    {
                        // Trim removes whitespace at both ends, so " +1.0E+00\r\n" becomes
                        // "+1.0E+00".
                        str = str.Trim();
                    }

                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
                if (IsConnectionRS232())
                {
                    System.Threading.Thread.Sleep(RS232Delay);
                }
            }

            return str;
        }

        /// <summary>
        /// Reads one byte at a time until '\n' arrives, so it never takes bytes of a later reply.
        /// The line end is kept in the result.
        /// </summary>
        private string ReadSocketLine()
        {
            string str = string.Empty;

            char c;
            do
            {
                // ReadByte returns -1 once the stream has ended, and Convert.ToChar(-1) then
                // throws OverflowException.
                c = Convert.ToChar(SocketStream.ReadByte());
                str += c;
            }
            while (str[str.Length - 1] != '\n');

            return str;
        }

        /// <summary>
        /// Reads in 512-byte chunks and stops once the last byte received so far is '\n'. Any bytes
        /// that arrive after that '\n' in the same chunk are returned with it.
        /// </summary>
        public string ReadSocketLineX()
        {
            byte[] total = null;
            int receivecount = 0;
            do
            {
                byte[] receive = new byte[512];
                int count = SocketStream.Read(receive, 0, receive.Length);
                if (count == 0)
                {
                    throw new Exception("Connection closed before the reply ended.");
                }
                if (total == null)
                {
                    // The first chunk is kept whole, so only its first count bytes are valid.
                    // receivecount marks where the valid data ends.
                    total = receive;
                }
                else
                {
                    // Only the bytes received so far are kept, so the reply stays contiguous.
                    byte[] temp = total;
                    // Example: 300 bytes, then 200 ending in '\n', gives an 812-byte array. The
                    // decode below reads only its first 500 bytes.
                    total = new byte[receivecount + receive.Length];
                    Array.Copy(temp, total, receivecount);
                    Array.Copy(receive, 0, total, receivecount, count);
                }
                receivecount += count;
            }
            while (total[receivecount - 1] != 10);
            return Encoding.ASCII.GetString(total, 0, receivecount);
        }

        /// <summary>
        /// Stops when the last byte received is '\n' or the buffer is full. The stop test sees only
        /// the last byte of each chunk.
        /// </summary>
        protected string ReadSocket(int readCount)
        {
            byte[] buffer = new byte[readCount];
            int receivecount = 0;
            do
            {
                // A zero readCount asks for zero bytes, which returns 0 and takes the
                // closed-connection path.
                int count = SocketStream.Read(buffer, receivecount, buffer.Length - receivecount);
                if (count == 0)
                {
                    throw new Exception("Connection closed before the reply ended.");
                }
                receivecount += count;
            }
            while (buffer[receivecount - 1] != 10 && receivecount < readCount);

            return Encoding.ASCII.GetString(buffer, 0, receivecount);
        }


        /// <summary>
        /// Unlike the text reads, this applies no RS232 delay.
        /// </summary>
        public byte[] ReadBinary(int readCount)
        {
            byte[] data;
            bool isTerminationCharacterEnabled;

            lock (Lock)
            {
                data = null;
                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        // On sockets the result always has exactly readCount bytes.
                        data = ReadSocketBinary(readCount);
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        isTerminationCharacterEnabled = false;
                        // Binary data may contain the termination byte. When
                        // bDisableTerminationChar is set, the termination character is turned off
                        // for this read so it cannot end early, and the previous setting is
                        // restored afterwards, also when the read fails.
                        if (bDisableTerminationChar)
                        {
                            isTerminationCharacterEnabled = VisaIO.IO.TerminationCharacterEnabled;
                            VisaIO.IO.TerminationCharacterEnabled = false;
                        }
                        try
                        {
                            // VISA may return fewer than readCount bytes, for example when the end
                            // indicator arrives first.
                            data = VisaIO.IO.Read(readCount);
                        }
                        finally
                        {
                            if (bDisableTerminationChar)
                            {
                                VisaIO.IO.TerminationCharacterEnabled = isTerminationCharacterEnabled;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    HandleException(ex);
                }
                if (Debug)
                {
                    // Note that this debug will only work for ASCII data type
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, data);
                }

            }
            return data;
        }

        /// <summary>
        /// Each Read asks only for the bytes still missing, so the total ends exactly at readCount.
        /// A zero readCount takes the closed-connection path.
        /// </summary>
        protected byte[] ReadSocketBinary(int readCount)
        {
            byte[] buffer = new byte[readCount];
            int receivecount = 0;
            do
            {
                int count = SocketStream.Read(buffer, receivecount, buffer.Length - receivecount);
                if (count == 0)
                {
                    throw new Exception("Connection closed before all bytes arrived.");
                }
                receivecount += count;
            }
            while (receivecount < readCount);

            if (receivecount != readCount)
            {
                throw (new Exception("read more bytes than expected."));
            }

            return buffer;
        }


        /// <summary>
        /// Parses blocksCount definite-length blocks separated by ',' with a final '\n'. Example
        /// for two blocks: "#15hello,#212abcdefghijkl\n" gives "hello" and "abcdefghijkl".
        /// </summary>
        public byte[][] ReadBinaryDefiniteSizeBlocks(int blocksCount)
        {
            byte[][] data;
            byte[] twoBytes, oneByte;
            int headerBlockLength;
            int currentBlockLength;
            int blockIndex;

            // Lock thread
            lock (Lock)
            {

                oneByte = new byte[1];
                data = new byte[blocksCount][];
                try
                {
                    for (blockIndex = 0; blockIndex < blocksCount; blockIndex++)
                    {
                        // Get first two bytes
                        twoBytes = ReadBinary(2);
                        // 35 is ASCII '#'.
                        if (twoBytes[0] != 35)
                        {
                            throw new Exception("Unexpected block header.");
                        }

                        // Get the length of the length string
                        oneByte[0] = twoBytes[1];
                        // A non-digit byte after '#' makes int.Parse throw FormatException.
                        headerBlockLength = int.Parse(Encoding.ASCII.GetString(oneByte));
                        if (headerBlockLength < 0 || headerBlockLength > 9)
                        {
                            throw new Exception("Unexpected size of length string.");
                        }

                        // Get the length
                        twoBytes = ReadBinary(headerBlockLength);
                        currentBlockLength = int.Parse(Encoding.ASCII.GetString(twoBytes));
                        // "#10" is a valid empty block and gets a zero-length array with no
                        // further read.
                        if (currentBlockLength > 0)
                        {
                            // read the binary block
                            data[blockIndex] = ReadBinary(currentBlockLength);

                        }
                        else
                        {
                            // read empty block
                            data[blockIndex] = new byte[0];
                        }
                        // A ',' must follow every block except the last, which must be followed by
                        // '\n'.
                        if (blockIndex != (blocksCount - 1))
                        {
                            // read trailing "," token
                            oneByte = ReadBinary(1);
                            if (oneByte[0] != ',')
                            {
                                throw new Exception("Comma not found.");
                            }
                        }
                        else
                        {
                            // Read trailing "\n" token
                            oneByte = ReadBinary(1);
                            if (oneByte[0] != '\n')
                            {
                                throw new Exception("Trailing endline not found in binary block");
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    HandleException(ex);
                }
                if (Debug)
                {
                    // Note that this debug will only work for ASCII data type
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name, data);
                }
            }

            return data;
        }


        //
        // Queries
        //
        public string Query(bool writeAppendEndline, int readCount, bool readTrimEndline, string format, params object[] args)
        {
            // This overload passes readCount and trimEndline through to Read(int, bool). It does
            // not read up to a line end.
            string writeCommand;
            string readReply;

            // Lock thread
            lock (Lock)
            {

                writeCommand = string.Format(format, args);

                // Logs only the method name. The Write and Read calls inside log the command and
                // the reply.
                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

                // Send query
                Write(writeAppendEndline, writeCommand);

                // Write has already slept once on serial links, so a serial query waits twice
                // RS232Delay before reading.
                if (IsConnectionRS232())
                {
                    Thread.Sleep(RS232Delay);
                }

                // Get response
                readReply = Read(readCount, readTrimEndline);
            }
            return readReply;
        }

        /// <summary>
        /// Sends the command with a line end and returns the next line, trimmed.
        /// </summary>
        public string Query(string format, params object[] args)
        {
            string writeCommand;
            string readReply;

            // Lock thread
            lock (Lock)
            {
                writeCommand = string.Format(format, args);

                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

                // Send query
                Write(true, writeCommand);

                // Get response
                readReply = ReadLine();
            }
            return readReply;
        }

        public byte[] QueryBinaryData(string format, params object[] args)
        {
            string writeCommand;
            byte[] readbytes;

            // Lock thread
            lock (Lock)
            {
                writeCommand = string.Format(format, args);
                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

                // Send query
                Write(true, writeCommand);

                // Get response
                readbytes = null;
                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        // The VISA formatted IO parses the IEEE block header itself and returns
                        // the payload as unsigned bytes.
                        readbytes = VisaIO.ReadIEEEBlock(IEEEBinaryType.BinaryType_UI1, false, true) as byte[];
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);

                }


                if (IsConnectionRS232())
                {
                    Thread.Sleep(RS232Delay);
                }

            }

            return readbytes;
        }



        // Works for both BinaryDefinite or binary Indefinite
        public float[] QueryFloatData(string format, params object[] args)
        {
            string writeCommand;
            float[] readfloats;
            object[] obj;
            string firstItem;
            char digitCountChar;
            int digitCount;

            lock (Lock)
            {
                writeCommand = string.Format(format, args);
                if (Debug)
                {
                    WriteDebug(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

                // Send query
                Write(true, writeCommand);

                readfloats = null;

                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {
                        // The reply is split on ',' and ';' into items. When the reply is a binary
                        // block, only the first item carries the block header.
                        obj = (object[])VisaIO.ReadList(IEEEASCIIType.ASCIIType_Any, ",;");
                        if (obj.Length > 0 && obj[0].ToString().Contains('#'))
                        {
                            // Get indefinite binary.
                            firstItem = obj[0].ToString().Trim(new char[] { '#' });
                            digitCountChar = firstItem[0];
                            digitCount = Convert.ToInt16(digitCountChar.ToString(), 10);
                            // remove the # and replace with empty space.
                            firstItem = firstItem.Substring(digitCount + 1);
                            if (!string.IsNullOrEmpty(firstItem.Trim()))
                            {
                                obj[0] = float.Parse(firstItem);
                            }
                        }
                        readfloats = new float[obj.Length];
                        for (int i = 0; i < readfloats.Length; i++)
                        {
                            // Every item goes through float.Parse, so the first item counts only
                            // after its header has been removed above.
                            readfloats[i] = float.Parse(obj[i].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }


                if (IsConnectionRS232())
                {
                    Thread.Sleep(RS232Delay);
                }

            }
            return readfloats;

        }


        //
        //  Device Specific 
        //
        // Others
        public void DeviceClear()
        {
            // Lock thread
            lock (Lock)
            {

                try
                {
                    if (IOType == IOTypeEnum.Sockets)
                    {
                        // The exception is caught just below and rethrown by HandleException.
                        throw (new System.NotImplementedException());
                    }
                    else if (IOType == IOTypeEnum.VISA)
                    {

                        // Asks the VISA layer to send a device clear to the instrument.
                        VisaIO.IO.Clear();
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Looks only at the part before the first ':', and the match is case-sensitive.
        /// "GPIB0::22::INSTR" is true, but a lowercase "gpib0" is false.
        /// </summary>
        public bool IsConnectionGPIB()
        {
            try
            {
                if (ResourceDescriptor != null)
                {
                    return ResourceDescriptor.Split(new char[] { ':' })[0].Contains("GPIB");
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsConnectionLAN()
        {
            try
            {
                if (ResourceDescriptor != null)
                {
                    // Same test as IsConnectionGPIB, checking for "TCPIP" in the interface part.
                    return ResourceDescriptor.Split(new char[] { ':' })[0].Contains("TCPIP");
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Upper-cases the descriptor and tests the last ':' part. Example:
        /// "TCPIP0::host::5025::SOCKET" ends in "SOCKET" and returns true.
        /// </summary>
        public bool IsConnectionVISASockets()
        {
            string resourceDescriptor = ResourceDescriptor;
            try
            {
                if (!string.IsNullOrEmpty(resourceDescriptor))
                {
                    string[] splittedInput = resourceDescriptor.ToUpperInvariant().Split(new char[] { ':' });

                    string lastString = null;
                    if (splittedInput.Length > 0)
                    {
                        lastString = splittedInput.Last();
                    }
                    if (!string.IsNullOrEmpty(lastString))
                    {
                        return lastString.Contains("SOCKET");
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tests whether the first ':' part, after upper-casing, contains "ASRL". Write, Read,
        /// ReadLine and the queries use this to decide whether to sleep RS232Delay.
        /// </summary>
        public bool IsConnectionRS232()
        {
            string resourceDescriptor = ResourceDescriptor;
            try
            {
                if (!string.IsNullOrEmpty(resourceDescriptor))
                {
                    string[] splittedInput = resourceDescriptor.ToUpperInvariant().Split(new char[] { ':' });

                    string firstString = null;
                    if (splittedInput.Length > 0)
                    {
                        firstString = splittedInput.First();
                    }
                    if (!string.IsNullOrEmpty(firstString))
                    {
                        return firstString.Contains("ASRL");
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
