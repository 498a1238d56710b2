namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Asks whether the line is ready to print (02 12 03); answered with SystemReady or SystemNotReady.
    /// </summary>
    public class GetSystemStatus : ddBaseCmd, IToDirector
    {
        public GetSystemStatus()
            : base(ddCommand.Get_System_Status)
        {
        }
    }
}
