namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Purges the pens of every printer of the line (02 10 03); PurgeCycleCompleted follows.
    /// </summary>
    public class ExecutePurge : ddBaseCmd, IToDirector
    {
        public ExecutePurge()
            : base(ddCommand.Execute_Purge)
        {
        }
    }
}
