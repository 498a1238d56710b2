namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Asks the line to start a job, from a print controller input or from a dynamic-data
    /// client (the sender, to which the result goes back).
    /// </summary>
    public class IO_StartJobEvent
    {
        public bool FromInput { get; private set; }
        public ISender Sender { get; private set; }
        public string JobName { get; set; }

        public IO_StartJobEvent(bool fromInput, ISender sender)
        {
            FromInput = fromInput;
            Sender = sender;
        }
    }

    /// <summary>
    /// Asks the line to stop its job.
    /// </summary>
    public class IO_StopJobEvent
    {
    }

    /// <summary>
    /// Asks to clear the system errors and warnings; Source names the input that asked.
    /// </summary>
    public class IO_ClearSystemErrorsAndWarningsEvent
    {
        public string Source { get; set; }
    }
}
