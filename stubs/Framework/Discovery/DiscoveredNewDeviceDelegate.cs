// Stand-in for the maker's framework (Tsg.Discovery), which cannot be had: written from its callers.
namespace Tsg.Discovery
{
    public delegate void DiscoveredNewDeviceDelegate(EthernetDevice device);
}
