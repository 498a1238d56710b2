namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Marks responses that the director sends back; only these end a response wait.
    /// </summary>
    public interface IFromDirector
    {
    }
}
