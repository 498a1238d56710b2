namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Only the first value is explicit; the next two follow as 1 and 2.
    /// </summary>
    public enum PulseWarmEnum
    {
        /// <summary>
        /// Enable pulse warming
        /// </summary>
        pulseWarmEnable = 0,

        /// <summary>
        /// Off with off delay timeout
        /// </summary>
        pulseWarmDisable,

        /// <summary>
        /// Off with no timeout
        /// </summary>
        pulseWarmOffNoPage
    }
}
