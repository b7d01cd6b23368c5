// Stand-in for the SCPI runtime's source factory and sources (not part of this repository):
// a source keeps its location, timeout and connection state and parses no instrument
// definition file; the "[CALLBACK]" location gives a callback connection that keeps its delegates.
using System;
using System.Reflection;
using Agilent.CommandExpert.InstrumentAbstraction;
using Agilent.CommandExpert.InstrumentAbstraction.Scpi;

namespace Agilent.CommandExpert.Scpi
{
    public static class ScpiExecutionFactory
    {
        public static ISource CreateSource(Assembly assembly, string location, string idf, RHFlags flags)
        {
            return CreateSource(assembly, location, idf, flags, -1);
        }

        public static ISource CreateSource(Assembly assembly, string location, string idf, RHFlags flags, int timeout)
        {
            return new ScpiSource(location, timeout);
        }
    }

    public class ScpiSource : IScpiSource
    {
        public ScpiSource(string location, int timeout)
        {
            Location = location;
            Timeout = timeout;
            if (location == "[CALLBACK]")
                CallbackConnection = new CallbackScpiConnection();
        }

        public string Location { get; private set; }
        public int Timeout { get; private set; }
        public bool IsConnected { get; private set; }
        public int Connections { get; private set; }
        public bool IsDisposed { get; private set; }
        public ICallbackScpiConnection CallbackConnection { get; private set; }

        public void Connect()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            IsConnected = true;
            Connections++;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Reconnect()
        {
            Disconnect();
            Connect();
        }

        public void Dispose()
        {
            Disconnect();
            IsDisposed = true;
        }
    }

    public class CallbackScpiConnection : ICallbackScpiConnection
    {
        public SendMessageType Send { get; private set; }
        public SendAndReceiveMessageType SendAndReceive { get; private set; }

        public void SetCallbacks(SendMessageType send, SendAndReceiveMessageType sendAndReceive)
        {
            Send = send;
            SendAndReceive = sendAndReceive;
        }
    }
}
