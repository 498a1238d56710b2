// Stand-in for the maker's framework (Tsg.Discovery.DiscoveryMessages), which cannot be had: written from its callers.
using System.Net;
using Tsg.IO;

namespace Tsg.Discovery.DiscoveryMessages
{
    /// <summary>
    /// Asks the device at IpAddress to make itself seen. Wire layout: the address (4 bytes).
    /// </summary>
    public class FlashDevice : IBinaryReadWrite
    {
        private IPAddress m_ipAddress;

        public FlashDevice()
        {
            m_ipAddress = IPAddress.Any;
        }

        public IPAddress IpAddress
        {
            get { return m_ipAddress; }
        }

        public void Read(TsgBinaryReader reader)
        {
            m_ipAddress = reader.ReadIPAddress();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(m_ipAddress);
        }
    }
}
