// Stand-in for the suite's message bus protocol library (not part of this repository): ArgMap and
// ArgList payloads, and a communication manager that routes calls in-process to registered services.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Keysight.CommunicationsFabric.Protocol
{
    /// <summary>String-keyed payload; the indexer throws KeyNotFoundException on a missing key.</summary>
    public class ArgMap : Dictionary<string, object>
    {
    }

    public class ArgList : List<object>
    {
    }

    public interface ICommunicationManager
    {
        string ServiceNode { get; }
        ArgMap CallWait(string node, string service, string operation, ArgMap args, int timeout);
        void Call(string node, string service, string operation, ArgMap args, Action<ArgMap> result, Action<string> error);
        /// <summary>Registers a handler of (operation, payload) under a service name and returns its unique id.</summary>
        string Register(string service, Func<string, ArgMap, ArgMap> handler);
        void Unregister(string uniqueId);
        /// <summary>The unique id of the service registered under this name, or null.</summary>
        string FindService(string service);
    }

    public class CommunicationManager : ICommunicationManager
    {
        private static readonly CommunicationManager _Instance = new CommunicationManager();
        private readonly Dictionary<string, Func<string, ArgMap, ArgMap>> _Services = new Dictionary<string, Func<string, ArgMap, ArgMap>>();
        internal volatile bool Connected;

        public static ICommunicationManager Instance { get { return _Instance; } }

        public string ServiceNode { get { return Environment.MachineName; } }

        private string Id(string node, string service) { return node + "/" + service; }

        public string Register(string service, Func<string, ArgMap, ArgMap> handler)
        {
            string id = Id(ServiceNode, service);
            lock (_Services) _Services[id] = handler;
            return id;
        }

        public void Unregister(string uniqueId)
        {
            lock (_Services) _Services.Remove(uniqueId);
        }

        public string FindService(string service)
        {
            string id = Id(ServiceNode, service);
            lock (_Services) return _Services.ContainsKey(id) ? id : null;
        }

        private ArgMap Invoke(string node, string service, string operation, ArgMap args)
        {
            if (!Connected)
                throw new InvalidOperationException("No connection to the communication fabric");
            Func<string, ArgMap, ArgMap> handler;
            lock (_Services)
            {
                if (!_Services.TryGetValue(Id(node, service), out handler))
                    throw new InvalidOperationException("Service '" + service + "' is not available on node '" + node + "'");
            }
            return handler(operation, args) ?? new ArgMap();
        }

        public ArgMap CallWait(string node, string service, string operation, ArgMap args, int timeout)
        {
            ArgMap reply = null;
            Exception failure = null;
            Thread call = new Thread(() =>
            {
                try
                {
                    reply = Invoke(node, service, operation, args);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }) { IsBackground = true };
            call.Start();
            if (!call.Join(timeout))
                throw new TimeoutException("Call " + operation + " to '" + service + "' timed out");
            if (failure != null)
                throw failure;
            return reply;
        }

        public void Call(string node, string service, string operation, ArgMap args, Action<ArgMap> result, Action<string> error)
        {
            new Thread(() =>
            {
                ArgMap reply;
                try
                {
                    reply = Invoke(node, service, operation, args);
                }
                catch (Exception e)
                {
                    error(e.Message);
                    return;
                }
                try
                {
                    result(reply);
                }
                catch (Exception)
                {
                    // A failing result callback must not end the process.
                }
            }) { IsBackground = true }.Start();
        }
    }

    public static class RemoteConnection
    {
        /// <summary>Connects this process to the fabric; calls fail until it has run.</summary>
        public static void Establish()
        {
            ((CommunicationManager)CommunicationManager.Instance).Connected = true;
        }
    }
}
