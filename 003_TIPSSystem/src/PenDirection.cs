namespace TIPSSystem
{
    /// <summary>
    /// No explicit values: Up is 0 and Down is 1.
    /// </summary>
    public enum PenDirection
    {
        /// <summary>   
        /// Pen pointing upward
        /// </summary>
        Up,

        /// <summary>
        /// Pen pointing downward
        /// </summary>
        Down
    }
}
