namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Marks commands that a host sends to the director.
    /// </summary>
    public interface IToDirector
    {
    }
}
