namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Fired when a ComPortClient opens its port (Connecting true) or loses it (false).
    /// </summary>
    public class ComPortClientConnectionEvent
    {
        public ComPortClient Client { get; private set; }
        public bool Connecting { get; private set; }

        public ComPortClientConnectionEvent(ComPortClient client, bool connecting)
        {
            Client = client;
            Connecting = connecting;
        }
    }
}
