namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the different preset ink configurations.
    /// </summary>
    public enum PresetInk
    {
        /// <summary>
        /// Default managed ink settings
        /// </summary>
        DefaultManaged = 1,

        /// <summary>
        /// Default non-managed ink settings
        /// </summary>
        DefaultNonManaged = 2
    }
}
