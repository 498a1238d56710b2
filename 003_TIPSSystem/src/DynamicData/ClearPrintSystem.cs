namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Clears the line's print system and its page queue (02 11 03).
    /// </summary>
    public class ClearPrintSystem : ddBaseCmd, IToDirector
    {
        public ClearPrintSystem()
            : base(ddCommand.Clear_Print_System)
        {
        }
    }
}
