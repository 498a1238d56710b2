namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Stops the line's job (02 14 03).
    /// </summary>
    public class StopJob : ddBaseCmd, IToDirector
    {
        public StopJob()
            : base(ddCommand.StopJob)
        {
        }
    }
}
