namespace TIPSSystem
{
    /// <summary>
    /// Named pen mountings. A line's mounting is kept as the PenDirection its pens take
    /// (LineConfig.DefaultPenMounting), so each mounting is the direction it sets.
    /// </summary>
    public static class PenMounting
    {
        /// <summary>
        /// Pens mounted on the rear side of the conveyor: they point the other way, which reverses
        /// the drop order.
        /// </summary>
        public const PenDirection RearMount = PenDirection.Down;

        /// <summary>
        /// Pen assembly turned bottom on top: pens point the other way, and pens B and C swap
        /// first image pixels.
        /// </summary>
        public const PenDirection BottomOnTop = PenDirection.Down;
    }
}
