namespace TIPSSystem
{
    /// <summary>
    /// Defines the supported debouce rates for digital inputs.
    /// </summary>
    public enum InputDebounce
    {
        /// <summary>
        /// 1.5 microseconds
        /// </summary>
        µs_1_5 = 0,

        /// <summary>
        /// 16 microseconds
        /// </summary>
        µs_16,

        /// <summary>
        /// 1 millisecond
        /// </summary>
        ms_1,

        /// <summary>
        /// 65 milliseconds
        /// </summary>
        ms_65
    };
}
