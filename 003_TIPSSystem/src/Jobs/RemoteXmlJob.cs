using System;
using System.IO;

namespace TIPSSystem.Jobs
{
    /// <summary>
    /// Contains the job data from a file for a remote job.
    /// </summary>
    class RemoteXmlJob
    {
        /// <summary>
        /// The job name.
        /// </summary>
        public string JobName { get; private set; }

        /// <summary>
        /// The job data loaded from the file.
        /// </summary>
        public byte[] JobData { get; private set; }

        /// <summary>
        /// Initializs the instance
        /// </summary>
        public RemoteXmlJob()
        {
        }

        /// <summary>
        /// Loads the job from the remote job file.
        /// </summary>
        /// <param name="jobFilePath">The path to the job file.</param>
        public void Load(string jobFilePath)
        {
            // JobName is never set by this class.
            System.IO.FileStream fs = null;

            try
            {
                // A failure to open the file goes to the caller, which fails the load.
                fs = new FileStream(jobFilePath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                throw;
            }

            if (fs != null)
            {
                System.IO.BinaryReader br = new BinaryReader(fs);
                // The whole file is read into memory at once. Its length is cast to int, so files
                // of 2 GB or more are not supported.
                JobData = br.ReadBytes((int)fs.Length);
                br.Close();
            }
        }
    }
}
