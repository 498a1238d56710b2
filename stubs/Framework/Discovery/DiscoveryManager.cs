// Stand-in for the maker's framework (Tsg.Discovery), which cannot be had: written from its callers.
using System.Collections.Generic;
using System.Net;
using Tsg.IO;

namespace Tsg.Discovery
{
    /// <summary>
    /// Holds the started discovery handlers and sends discovery messages through them.
    /// </summary>
    public class DiscoveryManager
    {
        private static readonly DiscoveryManager s_current = new DiscoveryManager();

        private List<IDiscoveryHandler> m_handlers = new List<IDiscoveryHandler>();

        public static DiscoveryManager Current
        {
            get { return s_current; }
        }

        /// <summary>
        /// Starts the handler and adds it.
        /// </summary>
        public void RegisterHandler(IDiscoveryHandler handler)
        {
            handler.Startup();
            lock (m_handlers)
            {
                m_handlers.Add(handler);
            }
        }

        /// <summary>
        /// Shuts every handler down and forgets them.
        /// </summary>
        public void Shutdown()
        {
            lock (m_handlers)
            {
                foreach (IDiscoveryHandler handler in m_handlers)
                {
                    handler.Shutdown();
                }
                m_handlers.Clear();
            }
        }

        /// <summary>
        /// Sends the message to ipAddress through every handler.
        /// </summary>
        public void SendMessage(IPAddress ipAddress, DiscoveryMessageType messageType, IBinaryReadWrite message)
        {
            lock (m_handlers)
            {
                foreach (IDiscoveryHandler handler in m_handlers)
                {
                    handler.SendMessage(ipAddress, (int)messageType, message);
                }
            }
        }
    }
}
