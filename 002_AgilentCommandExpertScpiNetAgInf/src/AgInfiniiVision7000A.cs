namespace Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001 {
    using Agilent.CommandExpert.InstrumentAbstraction;
    using System;
    
    
    public class AgInfiniiVision7000A : System.IDisposable {
        
        /// <summary>
        /// Implements a RHTypes.ISource Instance for communicating with a physical resource.
        /// </summary>
        private Agilent.CommandExpert.InstrumentAbstraction.ISource _rh;
        
        /// <summary>
        /// When Custom Callback Connection is used, this function SendToDevice is used to send a command to a physical resource.
        /// </summary>
        private CommandType _sendMethod;
        
        /// <summary>
        /// When Custom Callback Connection is used, this function SendAndReceiveToDevice is used to send a query and process the response from a physical resource.
        /// </summary>
        private QueryType _sendReceiveMethod;
        
        /// <summary>
        /// SCPI Root Command ^:
        /// </summary>
        private Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.SCPI.SCPIClass _SCPIField;
        
        /// <summary>
        /// [FAMILY] Root Command ^
        /// </summary>
        private Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.Transport.TransportClass _TransportField;
        
        /// <summary>
        /// Constructors an instance of the ScpiNet instrument driver given a location string.
        /// </summary>
        public AgInfiniiVision7000A(string location) : 
                this(location, -1) {
        }
        
        /// <summary>
        /// Constructors an instance of the ScpiNet instrument driver given a location string and timeout specified in milliseconds.
        /// </summary>
        public AgInfiniiVision7000A(string location, int timeout) {
            // The two-argument constructor passes -1 as the timeout, so that value reaches
            // CreateSource whenever no timeout is given. The flags value 2 is passed unchanged to
            // both source-creation paths.
            Agilent.CommandExpert.InstrumentAbstraction.ISource source = Agilent.CommandExpert.Scpi.ScpiExecutionFactory.CreateSource(System.Reflection.Assembly.GetExecutingAssembly(), location, "7000A Series.idf", ((Agilent.CommandExpert.InstrumentAbstraction.RHFlags)(2)), timeout);
            if ((source == null)) {
                // Runs only when the factory returns null; the configuration is then loaded by the
                // instrument family name and identifier with the same location, but the timeout is
                // not passed on this path.
                source = Agilent.CommandExpert.InstrumentAbstraction.ConfigurationManager.LoadConfiguration("InfiniiVision 7000A Series Oscilloscopes", "SCPI", "8cb8d372-9356-4215-8f0b-4f73aa0f37da", location, ((Agilent.CommandExpert.InstrumentAbstraction.RHFlags)(2)));
            }
            this.Initialize(source);
        }
        
        /// <summary>
        /// Constructors an instance of the ScpiNet instrument driver.
        /// </summary>
        public AgInfiniiVision7000A(CommandType sendMethod, QueryType sendReceiveMethod) {
            // The "[CALLBACK]" location selects a source whose traffic goes through the supplied
            // delegates instead of an address. The cast on the next line assumes this source
            // implements IScpiSource and throws InvalidCastException otherwise.
            Agilent.CommandExpert.InstrumentAbstraction.ISource source = Agilent.CommandExpert.Scpi.ScpiExecutionFactory.CreateSource(System.Reflection.Assembly.GetExecutingAssembly(), "[CALLBACK]", "7000A Series.idf", ((Agilent.CommandExpert.InstrumentAbstraction.RHFlags)(2)));
            Agilent.CommandExpert.InstrumentAbstraction.Scpi.IScpiSource callbackSource = ((Agilent.CommandExpert.InstrumentAbstraction.Scpi.IScpiSource)(source));
            Agilent.CommandExpert.InstrumentAbstraction.Scpi.ICallbackScpiConnection callbackConnection = callbackSource.CallbackConnection;
            // The delegates are stored before the callbacks are registered and before Initialize
            // connects, so any traffic during Connect already finds them set.
            this._sendMethod = sendMethod;
            this._sendReceiveMethod = sendReceiveMethod;
            // The connection gets this instance's private forwarding methods rather than the
            // caller's delegates, so the stored fields are read at each call.
            callbackConnection.SetCallbacks(new Agilent.CommandExpert.InstrumentAbstraction.Scpi.SendMessageType(this.Command), new Agilent.CommandExpert.InstrumentAbstraction.Scpi.SendAndReceiveMessageType(this.Query));
            this.Initialize(source);
        }
        
        /// <summary>
        /// Gets the instrument driver command object.
        /// </summary>
        public virtual Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.SCPI.SCPIClass SCPI {
            get {
                return this._SCPIField;
            }
        }
        
        /// <summary>
        /// Gets the instrument driver command object.
        /// </summary>
        public virtual Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.Transport.TransportClass Transport {
            get {
                return this._TransportField;
            }
        }
        
        /// <summary>
        /// Initializes this instance of the ScpiNet instrument driver with a given instance of the RHTypes.ISource.
        /// </summary>
        private void Initialize(ISource rh) {
            // The source is stored before Connect, so Dispose and the connection methods can reach
            // it even if Connect throws; the command objects are created only after a successful
            // Connect and share the same source.
            this._rh = rh;
            rh.Connect();
            this._SCPIField = new Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.SCPI.SCPIClass(rh);
            this._TransportField = new Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.Transport.TransportClass(rh);
        }
        
        /// <summary>
        /// Callback function used to implement a custom connection if provided.
        /// </summary>
        public delegate void CommandType(int timeout, byte[] buffer, long length);
        
        /// <summary>
        /// Callback function used to implement a custom connection if provided.
        /// </summary>
        public delegate void QueryType(int timeout, byte[] sendBuffer, long sendLength, out byte[] readBuffer, out int readLength);
        
        /// <summary>
        /// Forwards to the caller's send delegate; it is set only by the callback constructor.
        /// </summary>
        private void Command(int timeout, byte[] buffer, long length) {
            this._sendMethod(timeout, buffer, length);
        }
        
        /// <summary>
        /// Forwards to the caller's query delegate, which must assign both out parameters with the
        /// response buffer and its length.
        /// </summary>
        private void Query(int timeout, byte[] sendBuffer, long sendLength, out byte[] readBuffer, out int readLength) {
            this._sendReceiveMethod(timeout, sendBuffer, sendLength, out readBuffer, out readLength);
        }
        
        /// <summary>
        /// Explicit implementation, so callers reach it only through an IDisposable reference or a
        /// using block; it disposes the shared source used by both command objects.
        /// </summary>
        void System.IDisposable.Dispose() {
            ((System.IDisposable)(this._rh)).Dispose();
        }
        
        /// <summary>
        /// Connect to the instrument driver.
        /// </summary>
        public virtual void Connect() {
            // These three methods act on the source created by the constructor, and the command
            // objects keep using that same source.
            this._rh.Connect();
        }
        
        /// <summary>
        /// Disconnect from  to the instrument driver.
        /// </summary>
        public virtual void Disconnect() {
            this._rh.Disconnect();
        }
        
        /// <summary>
        /// Reconnects to the instrument driver.
        /// </summary>
        public virtual void Reconnect() {
            this._rh.Reconnect();
        }
    }
}
