namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Fired when a line starts or its serial configuration changes, so ComPortManager (re)opens
    /// the line's port.
    /// </summary>
    public class ComPortConfigurationChangedEvent
    {
        public int LineNumber { get; private set; }

        public ComPortConfigurationChangedEvent(int lineNumber)
        {
            LineNumber = lineNumber;
        }
    }
}
