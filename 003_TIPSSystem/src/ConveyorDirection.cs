namespace TIPSSystem
{
    /// <summary>
    /// Defines the direction of the conveyor associated
    /// with a print controller.
    /// </summary>
    public enum ConveyorDirection
    {
        /// <summary>
        /// The conveyor moves in the left to right direction.
        /// </summary>
        LeftToRight,

        /// <summary>
        /// The conveyor moves in the right to left direction.
        /// </summary>
        RightToLeft
    };
}
