namespace TIPSSystem
{
    /// <summary>
    /// Defines the supported vertical resolutions that can be
    /// achieved by the system.
    /// </summary>
    public enum VerticalResolution
    {
        /// <summary>
        /// Values rise as resolution falls: 600 dpi is 0 and 150 dpi is 2.
        /// </summary>
        DPI_600 = 0,
        DPI_300 = 1,
        DPI_150 = 2
    }
}
