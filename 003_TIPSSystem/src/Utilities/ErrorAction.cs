namespace TIPSSystem.Utilities
{
    /// <summary>
    /// Indicates whether an error is new, already been acknowledged, or cleared.
    /// </summary>
    public enum ErrorAction
    {
        /// <summary>
        /// Values are implicit from 0, so default(ErrorAction) is New and Unknown is 4.
        /// </summary>
        New,

        OpAck,

        OpCleared,

        SysCleared,

        Unknown
    }
}
