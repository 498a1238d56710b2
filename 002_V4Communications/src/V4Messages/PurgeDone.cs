namespace V4Communications.V4Messages
{
    /// <summary>
    /// PURGE_DONE carries no body; Imager fires an instance of this as the event.
    /// </summary>
    public class PurgeDone
    {
    }
}
