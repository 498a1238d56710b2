/*
 * Exposes read-only binary and ASCII port numbers plus a keep-alive timeout.
 */
using System.Xml.Serialization;

namespace TIPSSystem.DynamicData
{
    public interface IddConfig
    {
        int PortBinary { get; }
        int PortAscii { get; }
        int KeepAliveTimeout { get; }
    }
}
