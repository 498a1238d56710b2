namespace TIPSSystem
{
    /// <summary>
    /// Defines the supported external IO module types.
    /// </summary>
    public enum ExternalIOModule
    {
        /// <summary>
        /// External I/O Module not available with the scanner.
        /// </summary>
        None = 0,

        /// <summary>
        /// Digital I/O Module with 16 Inputs, 16 Outputs, and 8 Analogs (Scanner)
        /// </summary>
        Ontrak_ADR2205 = 1,

        /// <summary>
        /// Digital I/O Module with 8 Outputs, 4 Inputs, 10-30 V Transient Voltage Solid State Inputs.
        /// </summary>
        Pencom2OutputOnly = 2
    }
}
