namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Marks the dynamic-data commands that a host sends to the director; the receiver
    /// acknowledges them and DynamicDataProcessor acts on them.
    /// </summary>
    public interface IToDirector
    {
    }
}
