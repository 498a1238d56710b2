namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Specifies the direction of the message.
    /// </summary>
    public enum MsgType
    {
        // Send
        SENT = 0,

        // Received
        RECEIVED
    }
}
