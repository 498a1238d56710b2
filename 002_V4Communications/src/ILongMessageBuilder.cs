namespace V4Communications
{
    /// <summary>
    /// Payload that reports its total length, then fills successive buffer chunks for sending.
    /// </summary>
    internal interface ILongMessageBuilder
    {
        int GetDataLength();
        int FillBuffer(byte[] buffer, int startPosition);
    }
}
