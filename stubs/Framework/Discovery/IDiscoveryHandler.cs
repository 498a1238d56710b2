// Stand-in for the maker's framework (Tsg.Discovery), which cannot be had: written from its callers.
using System;
using System.Net;
using Tsg.IO;

namespace Tsg.Discovery
{
    /// <summary>
    /// Finds devices of one kind on the network and sends them discovery messages.
    /// </summary>
    public interface IDiscoveryHandler
    {
        event DiscoveredNewDeviceDelegate DiscoveredNewDevice;

        Type HandlerType { get; }

        void Startup();
        void Discover();
        void Shutdown();
        void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message);
    }
}
