// Stand-in for the maker's framework (Tsg.Discovery), which cannot be had: written from its callers.
using System.Net;

namespace Tsg.Discovery
{
    /// <summary>
    /// A discovery message received from Sender.
    /// </summary>
    public class DiscoveryMessageEvent
    {
        private int m_messageId;
        private object m_message;
        private IPEndPoint m_sender;

        public DiscoveryMessageEvent(int messageId, object message, IPEndPoint sender)
        {
            m_messageId = messageId;
            m_message = message;
            m_sender = sender;
        }

        public int MessageId
        {
            get { return m_messageId; }
        }

        public object Message
        {
            get { return m_message; }
        }

        public IPEndPoint Sender
        {
            get { return m_sender; }
        }
    }
}
