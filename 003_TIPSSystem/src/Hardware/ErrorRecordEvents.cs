using TIPSSystem.Utilities;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// The error manager added an error record, or reported it again when repeated.
    /// </summary>
    public class ErrorAddedEvent
    {
        public ErrorRecord ErrorRecord { get; private set; }
        public bool Repeated { get; private set; }

        public ErrorAddedEvent(ErrorRecord record, bool repeated)
        {
            ErrorRecord = record;
            Repeated = repeated;
        }
    }

    /// <summary>
    /// The error manager cleared an error record.
    /// </summary>
    public class ErrorClearedEvent
    {
        public ErrorRecord ErrorRecord { get; private set; }

        public ErrorClearedEvent(ErrorRecord record)
        {
            ErrorRecord = record;
        }
    }

    /// <summary>
    /// The operator acknowledged an error record.
    /// </summary>
    public class ErrorAcknowledgedEvent
    {
        public ErrorRecord ErrorRecord { get; private set; }

        public ErrorAcknowledgedEvent(ErrorRecord record)
        {
            ErrorRecord = record;
        }
    }

    /// <summary>
    /// An error was shown to the operator.
    /// </summary>
    public class ErrorPopupEvent
    {
    }
}
