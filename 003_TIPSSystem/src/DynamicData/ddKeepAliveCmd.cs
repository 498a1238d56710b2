namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Keep-alive (02 30 03), sent on a link that has been idle for the keep-alive period.
    /// </summary>
    public class ddKeepAliveCmd : ddBaseCmd
    {
        public ddKeepAliveCmd()
            : base(ddCommand.KeepAlive)
        {
        }
    }
}
