namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the different operating modes of running the data in reverse.
    /// </summary>
    public enum BiDirectionalPrintReverseState
    {
        /// <summary>
        /// Printing enabled when the State is > 1.0 Volt
        /// </summary>
        ActiveHigh = 1,

        /// <summary>
        /// Printing enabled when the State is less than 1.0 volt (1-N on a Print Controller)
        /// </summary>
        ActiveLow = 2
    }
}
