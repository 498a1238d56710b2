namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// No member is zero, so default(DD_Errors) matches none of these values.
    /// </summary>
    public enum DD_Errors
    {
        // Pen buffer exhausted anticipation array (time to appear for trigger input is negative)
        PEN_BUFFER_UNDERFLOW = 0x01,

        // invalid command or command out of sequence received
        ILLEGAL_COMMAND = 0x02
    }
}
