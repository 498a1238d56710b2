// Stand-in for the maker's framework (Tsg.Discovery.DiscoveryMessages), which cannot be had: written from its callers.
using System.Collections.Generic;
using System.Net;
using Tsg.IO;

namespace Tsg.Discovery.DiscoveryMessages
{
    /// <summary>
    /// The loaded jobs of the controller at IpAddress. Wire layout: the address (4 bytes), the job
    /// count (Int32), then each job as a length-prefixed string.
    /// </summary>
    public class GetLoadedJobsListResponse : IBinaryReadWrite
    {
        private IPAddress m_ipAddress;
        private List<string> m_jobs;

        public GetLoadedJobsListResponse()
        {
            m_ipAddress = IPAddress.Any;
            m_jobs = new List<string>();
        }

        public GetLoadedJobsListResponse(IPAddress ipAddress, List<string> jobs)
        {
            m_ipAddress = ipAddress;
            m_jobs = jobs;
        }

        public IPAddress IpAddress
        {
            get { return m_ipAddress; }
        }

        public List<string> Jobs
        {
            get { return m_jobs; }
        }

        public void Read(TsgBinaryReader reader)
        {
            m_ipAddress = reader.ReadIPAddress();
            int count = reader.ReadInt32();
            m_jobs = new List<string>();
            for (int i = 0; i < count; i++)
            {
                m_jobs.Add(reader.ReadString());
            }
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(m_ipAddress);
            writer.Write(m_jobs.Count);
            foreach (string job in m_jobs)
            {
                writer.Write(job);
            }
        }
    }
}
