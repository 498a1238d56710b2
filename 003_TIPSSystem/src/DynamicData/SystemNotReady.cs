namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// The line is not ready to print (02 23 03).
    /// </summary>
    public class SystemNotReady : ddBaseCmd
    {
        public SystemNotReady()
            : base(ddCommand.System_Not_Ready)
        {
        }
    }
}
