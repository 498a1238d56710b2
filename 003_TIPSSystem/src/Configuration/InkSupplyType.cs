namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the different types of ink supply.
    /// </summary>
    public enum InkSupplyType
    {
        /// <summary>
        /// Cartridge based ink supply.
        /// </summary>
        Cartridge,

        /// <summary>
        /// Bulk based ink supply.
        /// </summary>
        Bulk
    }
}
