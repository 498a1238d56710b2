using Tsg.Utilities;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Define the configuration features of the simple ips interface.
    /// </summary>
    public interface ISimpleIpsConfig
    {
        int PortBinary { get; }

        int PortAscii { get; }

        int KeepAliveTimeout { get; }

        /// <summary>
        /// The only member not shared with IddConfig; its unit is seconds.
        /// </summary>
        int DataPushTimeoutInSeconds { get; }
    }
}
