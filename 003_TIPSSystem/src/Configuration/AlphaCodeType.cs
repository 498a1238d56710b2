namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the different types of Alpha Code.
    /// </summary>
    public enum AlphaCodeType
    {
        /// <summary>
        /// Only Hour is explicit; the others follow in order, up to Year = 7.
        /// </summary>
        Hour = 0,

        Minute,

        Day,

        DayOfYear,

        Date,

        Week,

        Month,

        Year
    }
}
