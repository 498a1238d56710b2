using System;
using System.Text;
using System.IO;
using System.Net;

namespace TIPSSystem.Jobs
{
	#region OnBoardRipJob

	/// --------------------------------------------------------------------------------
	/// <summary>
	/// This class has the job data and the job full path for a print engine
	/// </summary>
	/// --------------------------------------------------------------------------------
	public class OnBoardRIPJob
	{
		private string m_jobFullPath;
		private string m_jobName;
		private byte[] m_jobData;
        private int m_jobSchema;

		/// <summary>
		/// Initializes a new instance of the OnBoardRIPJob class.
		/// </summary>
		/// <param name="jobFullPath">The full path for the job file.</param>
		public OnBoardRIPJob(string jobFullPath)
		{
			m_jobFullPath = jobFullPath;
			// The name is the text between the last backslash and the last dot. For example,
			// "...\Foo\Foo_2.ijs" gives "Foo_2".
			int startPos = m_jobFullPath.LastIndexOf('\\');
			int extPos = m_jobFullPath.LastIndexOf('.');
			m_jobName = m_jobFullPath.Substring(startPos + 1, extPos - startPos - 1);
		}

		public string JobFullPath
		{
			get 
			{
				return m_jobFullPath;
			}
			set
			{
				m_jobFullPath = value;
			}
		}

		public string JobName
		{
			get
			{
				return m_jobName;
			}
			set
			{
				m_jobName = value;
			}
		}

		public byte[] JobData
		{
			get 
			{
				return m_jobData;
			}
		}

        /// <summary>
        /// Gets the job schema.
        /// </summary>
        public int JobSchema
        {
            get
            {
                return m_jobSchema;
            }
        }

		public void Load()
		{
            System.IO.FileStream fs = null;

            try
            {
                // A failure to open the file goes to the caller, which fails the load.
                fs = new FileStream(m_jobFullPath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                throw;
            }

            if (fs != null)
            {
                System.IO.BinaryReader br = new BinaryReader(fs);
                m_jobData = br.ReadBytes((int)fs.Length);
                br.Close();
            }

            // The first four bytes hold the schema in big-endian order. For example, bytes 00 00
            // 00 03 give 3.
            m_jobSchema = BitConverter.ToInt32(m_jobData, 0);
            m_jobSchema = IPAddress.NetworkToHostOrder(m_jobSchema);            
		}

        /// <summary>
        /// Updates the pages to print in the loaded job.
        /// </summary>
        /// <param name="pagesToPrintLimit"></param>
        /// <returns></returns>
        public bool UpdatePagesToPrintLimit(int pagesToPrintLimit)
        {
            bool bSuccess = false;
            // The value is written as four big-endian bytes at offsets 87 through 90, so the data
            // must be at least 91 bytes long. For example, 5 is written as 00 00 00 05. Only the
            // copy in memory changes; the file is not rewritten.
            if (m_jobData != null && m_jobData.Length >= 91)
            {
                byte[] bytesPagesToPrint = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(pagesToPrintLimit));
                int startPos = 87;
                for (int i = 0; i < bytesPagesToPrint.Length; ++i)
                {
                    m_jobData[startPos + i] = bytesPagesToPrint[i];
                }
                bSuccess = true;
            }
            return bSuccess;
        }
    }

    #endregion // OnBoardRIPJob
}
