namespace TIPSSystem
{
    /// <summary>
    /// Imperial is 0, so an unset unit makes Units pass inch values through unchanged.
    /// </summary>
    public enum SystemUnit
    {
        // US Customary Unit
        Imperial = 0,

        // Metric Unit
        Metric = 1
    }
}
