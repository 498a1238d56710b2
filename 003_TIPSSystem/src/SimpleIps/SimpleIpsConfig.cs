/*
 * Holds the Simple IPS settings: binary and ASCII port numbers, keep-alive timeout and data push
 * timeout. Both constructors first fill every property through SetDefault, and the TipsConfig
 * constructor then replaces only the keep-alive value.
 */
using TIPSSystem.Configuration;

namespace TIPSSystem.SimpleIps
{
    public class SimpleIpsConfig : ISimpleIpsConfig
    {
        public const int SIMPLEIPS_PORT2 = 4865;
        public const int SIMPLEIPS_PORT = 4864;

        public const int KEEP_ALIVE_PERIOD_IN_MSEC = 5000;

        public int PortBinary { get; set; }

        public int PortAscii { get; set; }

        public int KeepAliveTimeout { get; set; }

        public int DataPushTimeoutInSeconds { get; set; }

        public SimpleIpsConfig()
        {
            SetDefault();
        }

        public SimpleIpsConfig(TipsConfig tipsConfig)
        {
            SetDefault();
            // Must follow SetDefault, so the TipsConfig value overwrites the 5000 default while
            // ports 4864/4865 and the 10-second push timeout keep their defaults.
            this.KeepAliveTimeout = tipsConfig.SimpleIpsKeepAlivePeriod;
        }

        private void SetDefault()
        {
            this.PortBinary = SimpleIpsConfig.SIMPLEIPS_PORT;
            this.PortAscii = SimpleIpsConfig.SIMPLEIPS_PORT2;
            this.KeepAliveTimeout = SimpleIpsConfig.KEEP_ALIVE_PERIOD_IN_MSEC;
            this.DataPushTimeoutInSeconds = 10;
        }

    }
}
