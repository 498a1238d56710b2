// Stand-in for the maker's framework (Tsg.Communications), which cannot be had: written from its callers.
namespace Tsg.Communications
{
    /// <summary>
    /// Client's connection ended.
    /// </summary>
    public class ClientDisconnectedEvent
    {
        private ISocketClient m_client;

        public ClientDisconnectedEvent(ISocketClient client)
        {
            m_client = client;
        }

        public ISocketClient Client
        {
            get { return m_client; }
        }
    }
}
