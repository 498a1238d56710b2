namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Stop method sent with a stop request to end a job at once (PrintController.AbortJob). It
    /// follows the values of Hardware.StopMethod.
    /// </summary>
    public enum StopMethod
    {
        /// <summary>
        /// The printer drops the job and its buffered pages immediately.
        /// </summary>
        Abort = 3
    }
}
