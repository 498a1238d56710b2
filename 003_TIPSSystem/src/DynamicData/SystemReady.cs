namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// The line is ready to print (02 24 03).
    /// </summary>
    public class SystemReady : ddBaseCmd
    {
        public SystemReady()
            : base(ddCommand.System_Ready)
        {
        }
    }
}
