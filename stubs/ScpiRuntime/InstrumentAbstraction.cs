// Stand-in for the SCPI runtime's instrument abstraction (not part of this repository):
// the source interface, its flags, its SCPI and callback-connection interfaces, and the
// configuration lookup, which here just makes a source on the given location.
using System;
using Agilent.CommandExpert.Scpi;

namespace Agilent.CommandExpert.InstrumentAbstraction
{
    [Flags]
    public enum RHFlags
    {
    }

    public interface ISource : IDisposable
    {
        void Connect();
        void Disconnect();
        void Reconnect();
    }

    public static class ConfigurationManager
    {
        public static ISource LoadConfiguration(string family, string language, string id, string location, RHFlags flags)
        {
            return new ScpiSource(location, -1);
        }
    }
}

namespace Agilent.CommandExpert.InstrumentAbstraction.Scpi
{
    public delegate void SendMessageType(int timeout, byte[] buffer, long length);

    public delegate void SendAndReceiveMessageType(int timeout, byte[] sendBuffer, long sendLength, out byte[] readBuffer, out int readLength);

    public interface ICallbackScpiConnection
    {
        void SetCallbacks(SendMessageType send, SendAndReceiveMessageType sendAndReceive);
    }

    public interface IScpiSource : ISource
    {
        ICallbackScpiConnection CallbackConnection { get; }
    }
}
