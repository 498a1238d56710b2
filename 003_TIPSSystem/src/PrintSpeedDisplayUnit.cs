namespace TIPSSystem
{
    /// <summary>
    /// Display option enumeration for the print speed.
    /// </summary>
    public enum PrintSpeedDisplayUnit
    {
        /// <summary>
        /// Only the first is explicit; FeetPerMinute is 1 and MetersPerMinute is 2.
        /// </summary>
        InchesPerSecond = 0,
        FeetPerMinute,
        MetersPerMinute
    }
}
