// Stand-in for the suite's interop services layer (not part of this repository): services that
// register on the in-process message bus, and the lookup of an application's service by its
// resource description (the name the service registered under).
using System;
using System.Collections.Generic;
using System.Threading;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum InteropsServiceType
    {
        ApplicationDataStreaming,
        ApplicationDataStreamingSource,
        OTraceDataStreams,
        Data,
    }

    public delegate ArgMap KCFServiceDelegate(ServiceParameters parms);

    public class ServiceParameters
    {
        public string OperationId { get; set; }
        public ArgMap Payload { get; set; }
    }

    public interface IInteropsServiceContract
    {
        bool CanHandleServiceRequest(string OperationID);
        ArgMap OnService(ServiceParameters svcParms);
    }

    /// <summary>A service registered on the bus under its name; calls go to OnService.</summary>
    public class InteropsService : IInteropsServiceContract, IDisposable
    {
        protected Dictionary<string, KCFServiceDelegate> _SupportedOperations = new Dictionary<string, KCFServiceDelegate>();
        protected string _CommUniqueId;

        public InteropsService(string name, InteropsServiceType type)
        {
            _CommUniqueId = CommunicationManager.Instance.Register(name, (operation, payload) => OnService(new ServiceParameters { OperationId = operation, Payload = payload }));
        }

        public virtual bool CanHandleServiceRequest(string OperationID)
        {
            return _SupportedOperations.ContainsKey(OperationID);
        }

        public virtual ArgMap OnService(ServiceParameters svcParms)
        {
            KCFServiceDelegate handler;
            return _SupportedOperations.TryGetValue(svcParms.OperationId, out handler) ? handler(svcParms) : null;
        }

        public virtual void Dispose()
        {
            CommunicationManager.Instance.Unregister(_CommUniqueId);
        }
    }

    public class InteropApplication
    {
        public string PluginName { get; set; }
    }

    public class ApplicationInteropServiceProxy
    {
        private static readonly HashSet<string> _Unavailable = new HashSet<string>();

        /// <summary>
        /// The application whose service is registered under the resource description, unless that
        /// service marked itself unavailable for the interop type; null when there is none.
        /// </summary>
        public InteropApplication GetInteropService(InteropsServiceType type, string resourceDescription)
        {
            string id = CommunicationManager.Instance.FindService(resourceDescription);
            lock (_Unavailable)
            {
                if (id == null || _Unavailable.Contains(id + "|" + type))
                    return null;
            }
            return new InteropApplication { PluginName = resourceDescription };
        }

        public void UpdateInteropAvailability(string commUniqueId, InteropsServiceType type, bool available)
        {
            lock (_Unavailable)
            {
                if (available)
                    _Unavailable.Remove(commUniqueId + "|" + type);
                else
                    _Unavailable.Add(commUniqueId + "|" + type);
            }
        }
    }

    public static class MUtilities
    {
        /// <summary>Waits up to timeout ms for a service to be registered under the name.</summary>
        public static bool WaitForServiceReady(string name, int timeout, ICommunicationManager commManager)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (commManager.FindService(name) == null)
            {
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }

    public static class Constant
    {
        public const int DefaultKFCallTimeout = 10000;
    }
}
