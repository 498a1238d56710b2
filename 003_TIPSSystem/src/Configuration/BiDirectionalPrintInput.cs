namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Representation of the available tach inputs that are
    /// available for bi-directional printing.
    /// </summary>
    public enum BiDirectionalPrintInput
    {
        /// <summary>
        /// Values start at 3 to match the input numbers 3 to 6, so default value 0 matches no
        /// member.
        /// </summary>
        Input3 = 3,

        Input4,

        Input5,

        Input6
    }
}
