namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Asks a line to start the remote XML job it has loaded.
    /// </summary>
    public class StartRemoteXMLJobEvent
    {
        public int LineNumber { get; set; }
        public string JobName { get; set; }
    }
}
