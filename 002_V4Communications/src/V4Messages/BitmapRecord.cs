namespace V4Communications.V4Messages
{
    /// <summary>
    /// A bitmap for the engine's internal RIP (STORE_INTERNAL_RIP_BITMAP 125).
    /// </summary>
    public class BitmapRecord : RawRecord
    {
    }
}
