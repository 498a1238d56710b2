// Stand-in for the maker's framework (Tsg.Communications), which cannot be had: written from its callers.
namespace Tsg.Communications
{
    /// <summary>
    /// A socket server accepted Client.
    /// </summary>
    public class ClientConnectedEvent
    {
        private ISocketClient m_client;

        public ClientConnectedEvent(ISocketClient client)
        {
            m_client = client;
        }

        public ISocketClient Client
        {
            get { return m_client; }
        }
    }
}
