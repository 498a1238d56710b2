namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Defines the supported protocol formats.
    /// </summary>
    public enum ProtocolFormat
    {
        /// <summary>
        /// Binary is 0, so an unset format is Binary.
        /// </summary>
        Binary = 0,

        Xml = 1
    }
}
