namespace TIPSSystem.Configuration
{
    /// <summary>
    /// Defines the letters that identify a pen.
    /// </summary>
    public enum PenLetter
    {
        /// <summary>
        /// No pen
        /// </summary>
        None = 0,

        /// <summary>
        /// Values are the ASCII codes of the letters, so casting to char gives 'A' to 'D'.
        /// </summary>
        A = 65,

        B = 66,

        C = 67,

        D = 68
    };
}
