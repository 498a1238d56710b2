namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the known OEM system integrators.
    /// </summary>
    public enum Oem
    {
        /// <summary>
        /// DorriDex is 0, so an unset Oem field reads as DorriDex.
        /// </summary>
        DorriDex = 0,

        HP = 1
    }
}
