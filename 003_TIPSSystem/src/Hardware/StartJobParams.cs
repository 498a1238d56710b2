namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Options for LineController.StartJob.
    /// </summary>
    public class StartJobParams
    {
        /// <summary>
        /// True when the page data comes from a dynamic-data client, so the job's user variable
        /// values are not sent at start.
        /// </summary>
        public bool DynamicDataMode { get; set; }
    }
}
