using System.Text;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Starts a job on the line: 02 15, the job name as text, 03.
    /// </summary>
    public class StartJob : ddBaseCmd, IToDirector
    {
        public string JobName { get; set; }

        public StartJob()
            : base(ddCommand.StartJob)
        {
        }

        protected override byte[] Payload
        {
            get { return Encoding.Default.GetBytes(JobName ?? string.Empty); }
            set { JobName = Encoding.Default.GetString(value); }
        }
    }
}
