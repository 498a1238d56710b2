using System;
using System.Collections.Concurrent;
using System.Net;
using ImagerStandIn;
using Tsg.Discovery;
using V4Communications;
using Xunit;

namespace Tests.V4
{
    /// <summary>
    /// V4: broadcast discovery and IP assignment (needs the broadcast route of test.sh).
    /// </summary>
    [Collection("ImagerStandIn")]
    public class DiscoveryTests
    {
        /// <summary>
        /// Takes devices until one matches and discards the others. Each wait is at most 5000 ms,
        /// so this fails once 5 s pass without any new device.
        /// </summary>
        private static EthernetDevice Next(BlockingCollection<EthernetDevice> found, Predicate<EthernetDevice> match)
        {
            EthernetDevice device;
            while (found.TryTake(out device, 5000))
            {
                if (match(device))
                {
                    return device;
                }
            }
            Assert.Fail("No matching device discovered");
            // Assert.Fail throws, so this line only gives every path a value.
            return null;
        }

        [Fact]
        public void DiscoverFindsTheImagerAndAssignIPAddressChangesIt()
        {
            using (PrintEngine engine = new PrintEngine(14, 5060526))
            {
                engine.Start();
                V4DiscoveryHandler handler = new V4DiscoveryHandler();
                BlockingCollection<EthernetDevice> found = new BlockingCollection<EthernetDevice>();
                // Subscribe before Startup and Discover so that no answer is lost.
                handler.DiscoveredNewDevice += found.Add;
                handler.Startup();
                try
                {
                    string mac = engine.MACAddress.ToString();
                    handler.Discover();
                    // Match on the MAC, because other devices on the broadcast route may answer
                    // too.
                    EthernetDevice device = Next(found, d => d.MACAddress.ToString() == mac);
                    Assert.Equal(mac, device.Name);
                    Assert.Equal(IPAddress.Loopback, device.IPAddress);

                    IPAddress address = IPAddress.Parse("10.1.2.3");
                    Assert.True(handler.AssignIPAddress(engine.MACAddress, address, IPAddress.Parse("255.255.255.0"), IPAddress.Parse("10.1.2.1")));
                    handler.Discover();
                    // The earlier loopback answer may still be queued, so the new address must
                    // match as well.
                    device = Next(found, d => d.MACAddress.ToString() == mac && d.IPAddress.Equals(address));
                    Assert.Equal(IPAddress.Parse("255.255.255.0"), device.IPMask);
                    Assert.Equal(IPAddress.Parse("10.1.2.1"), device.IPGateway);
                }
                finally
                {
                    // Shutdown also runs when an assertion fails.
                    handler.Shutdown();
                }
            }
        }
    }
}
