namespace TIPSSystem
{
    /// <summary>
    /// Defines the supported hardware types.
    /// </summary>
    public enum HardwareType
    {
        /// <summary>
        /// Unknown or not set.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// HP Headers
        /// </summary>
        HP = 1
    }
}
