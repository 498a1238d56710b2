// Stand-in for the maker's framework (Tsg.Discovery.DiscoveryMessages), which cannot be had: written from its callers.
using System.Net;
using Tsg.IO;

namespace Tsg.Discovery.DiscoveryMessages
{
    /// <summary>
    /// Asks the controller at IpAddress for its loaded jobs. Wire layout: the address (4 bytes).
    /// </summary>
    public class GetLoadedJobsList : IBinaryReadWrite
    {
        private IPAddress m_ipAddress;

        public GetLoadedJobsList()
        {
            m_ipAddress = IPAddress.Any;
        }

        public GetLoadedJobsList(IPAddress ipAddress)
        {
            m_ipAddress = ipAddress;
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
