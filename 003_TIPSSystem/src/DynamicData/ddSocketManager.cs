using System;
using System.Collections.Generic;

using Tsg.Utilities;
using Tsg.Messaging;
using Tsg.Communications;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// One ddSocketServer per line, listening on PortAscii + line index. Every accepted client is
    /// wrapped in a ddSocket, which raises its commands as ddEvent.
    /// </summary>
    public class ddSocketManager
    {
        private static ddSocketManager m_ddSocketManager;

        private IddConfig _config;
        private Dictionary<ddSocketClient, ddSocket> m_connections;
        private List<ddSocketServer> m_socketServers;

        /// <summary>
        /// Only the first call creates the manager; later calls are ignored until Shutdown.
        /// </summary>
        public static void CreateInstance(IddConfig config, int numberOfLines)
        {
            if (m_ddSocketManager == null)
            {
                m_ddSocketManager = new ddSocketManager(config, numberOfLines);
            }
        }

        public static ddSocketManager Current
        {
            get
            {
                return m_ddSocketManager;
            }
        }

        /// <summary>
        /// The servers by line index.
        /// </summary>
        public List<ddSocketServer> SocketServers
        {
            get
            {
                return m_socketServers;
            }
        }

        private ddSocketManager(IddConfig config, int numberOfLines)
        {
            _config = config;
            m_connections = new Dictionary<ddSocketClient, ddSocket>();
            m_socketServers = new List<ddSocketServer>();

            EventManager.Register(this);
            for (int lineIndex = 0; lineIndex < numberOfLines; lineIndex++)
            {
                ddSocketServer server = new ddSocketServer(lineIndex, _config, typeof(ddSocketClient));
                server.ReceivedMessage += new EventHandler<EventArgs>(OnServerReceivedMessage);
                EventManager.Subscribe(server.Id, typeof(ClientConnectedEvent), this, OnClientConnected);
                EventManager.Subscribe(server.Id, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
                m_socketServers.Add(server);
            }
        }

        /// <summary>
        /// Wraps the client once; returns the new wrapper, or null if it was wrapped already. It
        /// runs under the client's lock, which the client holds while it passes on a command, so a
        /// wrapper is added between two commands and hears every later one itself.
        /// </summary>
        private ddSocket AddClient(ddSocketClient client)
        {
            lock (client)
            lock (m_connections)
            {
                if (m_connections.ContainsKey(client))
                    return null;
                ddSocket socket = new ddSocket(client, _config);
                m_connections.Add(client, socket);
                return socket;
            }
        }

        private void OnClientConnected(Object eventData)
        {
            AddClient((ddSocketClient)((ClientConnectedEvent)eventData).Client);
        }

        /// <summary>
        /// A client's first command can come before the bus delivers ClientConnectedEvent. It then
        /// wraps the client here and is passed on by the new ddSocket, which hears the later ones
        /// itself.
        /// </summary>
        private void OnServerReceivedMessage(object sender, EventArgs e)
        {
            ddSocket socket = AddClient((ddSocketClient)sender);
            if (socket != null)
            {
                socket.OnReceivedMessage(sender, e);
            }
        }

        /// <summary>
        /// The wrapper is dropped but not disposed: queued ddEvents may still answer through it.
        /// Its bus subscription goes, or every later disconnect is delivered to each wrapper ever made.
        /// </summary>
        private void OnClientDiconnected(Object eventData)
        {
            ddSocketClient client = ((ClientDisconnectedEvent)eventData).Client as ddSocketClient;

            lock (m_connections)
            {
                if ((client != null) && m_connections.ContainsKey(client))
                {
                    EventManager.Unregister(m_connections[client]);
                    m_connections.Remove(client);
                }
            }
        }

        /// <summary>
        /// Stops the servers and event handling; connections already open are left as they are.
        /// </summary>
        public void Shutdown()
        {
            Logger.AddLog(LogType.Debug, "ddSocketManager", "Shutdown started.");

            foreach (ddSocketServer server in m_socketServers)
            {
                server.Shutdown();
            }
            EventManager.Unregister(this);
            m_ddSocketManager = null;

            Logger.AddLog(LogType.Debug, "ddSocketManager", "Shutdown done.");
        }
    }
}
