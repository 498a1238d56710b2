namespace TIPSSystem.Utilities
{
    /// <summary>
    /// Defines the various error types that the system will monitor.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Unknown is -1, so default(ErrorType) is Error, not Unknown.
        /// </summary>
        Unknown = -1,
        Error = 0,
        Warning,
        InkError,
        InkWarning,
        SystemReady
    }
}
