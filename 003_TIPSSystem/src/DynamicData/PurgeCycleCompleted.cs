namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Sent when every printer of the line has finished its purge (02 26 03).
    /// </summary>
    public class PurgeCycleCompleted : ddBaseCmd
    {
        public PurgeCycleCompleted()
            : base(ddCommand.Purge_Cycle_Completed)
        {
        }
    }
}
