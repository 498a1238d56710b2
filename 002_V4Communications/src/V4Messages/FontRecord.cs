namespace V4Communications.V4Messages
{
    /// <summary>
    /// A font for the engine's internal RIP (STORE_INTERNAL_RIP_FONT 121).
    /// </summary>
    public class FontRecord : RawRecord
    {
    }
}
