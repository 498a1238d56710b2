/*
 * Keeps a single process-wide manager that owns the socket server and maps each connected
 * SimpleIpsSocketClient to a SimpleIpsSocket wrapper. Entries are added from two sources, the
 * server's ClientConnected event and the bus's ClientConnectedEvent. Both check ContainsKey first,
 * so a client reported twice gets one entry. Entries are removed when ClientDisconnectedEvent
 * arrives. CreateInstance must run before Current returns anything but null.
 */
using System;
using System.Collections.Generic;

using Tsg.Utilities;
using Tsg.Messaging;
using Tsg.Communications;

namespace TIPSSystem.SimpleIps
{
    public class ClientConnectedEventArgs : EventArgs
    {
        public ISocketClient Client;
    }

    public class SimpleIpsSocketManager
    {
        /// <summary>
        /// After the first CreateInstance, later calls keep this instance and ignore their
        /// configuration argument.
        /// </summary>
        private static SimpleIpsSocketManager m_simpleIpsSocketManager;
        
        private ISimpleIpsConfig _config;
        /// <summary>
        /// Every handler that reads or changes this table locks it first.
        /// </summary>
        private Dictionary<SimpleIpsSocketClient, SimpleIpsSocket> m_connections;
        private SimpleIpsSocketServer m_socketServer;

        public static void CreateInstance(ISimpleIpsConfig config)
        {
            if (m_simpleIpsSocketManager == null)
            {
                m_simpleIpsSocketManager = new SimpleIpsSocketManager(config);
            }
        }

        public static SimpleIpsSocketManager Current
        {
            get
            {
                return m_simpleIpsSocketManager;
            }
        }

        public SimpleIpsSocketServer SocketServer
        {
            get
            {
                return m_socketServer;
            }
        }

        private SimpleIpsSocketManager(ISimpleIpsConfig config)
        {
            _config = config;
            // Create connections dictionary
            m_connections = new Dictionary<SimpleIpsSocketClient, SimpleIpsSocket>();

            // Create socket server
            m_socketServer = new SimpleIpsSocketServer(_config, typeof(SimpleIpsSocketClient));
            m_socketServer.ClientConnected += new EventHandler<ClientConnectedEventArgs>(m_socketServer_ClientConnected);

            EventManager.Register(this);
            // Both subscriptions are scoped to the server's Id, so only connection events from
            // this server reach the handlers below.
            EventManager.Subscribe(m_socketServer.Id, typeof(ClientConnectedEvent), this, OnClientConnected);
            EventManager.Subscribe(m_socketServer.Id, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
        }


        void m_socketServer_ClientConnected(object sender, ClientConnectedEventArgs e)
        {
            lock (m_connections)
            {
                // The client must be a SimpleIpsSocketClient; otherwise the cast yields null and
                // ContainsKey throws on the null key.
                var client = e.Client as SimpleIpsSocketClient;
                if (!m_connections.ContainsKey(client))
                {
                    m_connections.Add(client, new SimpleIpsSocket(client, _config));
                }
            }
        }

        private void OnClientConnected(Object eventData)
        {
            var ev = (ClientConnectedEvent)eventData;

            lock (m_connections)
            {
                var client = ev.Client as SimpleIpsSocketClient;
                if (!m_connections.ContainsKey(client))
                {
                    m_connections.Add(client, new SimpleIpsSocket(client, _config));
                }
            }
        }
        /// <summary>
        /// Removes the client from the connection table when it reports a disconnect; an unknown
        /// client is ignored. Its wrapper leaves the bus, or every later disconnect is delivered to
        /// each wrapper ever made.
        /// </summary>
        private void OnClientDiconnected(Object eventData)
        {
            var ev = (ClientDisconnectedEvent)eventData;

            lock (m_connections)
            {
                var client = ev.Client as SimpleIpsSocketClient;
                if (m_connections.ContainsKey(client))
                {
                    EventManager.Unregister(m_connections[client]);
                    m_connections.Remove(client);
                }
            }
        }

        /// <summary>
        /// Stops the server and unregisters from the bus, but does not clear the connection table.
        /// </summary>
        public void Shutdown()
        {
            // Shutdown the socket server
            Logger.AddLog(LogType.DEBUG, "SimpleIpsSocketManager", "Shutdown started.");

            m_socketServer.Shutdown();

            EventManager.Unregister(this);

            Logger.AddLog(LogType.DEBUG, "SimpleIpsSocketManager", "Shutdown done.");
        }
    }
}
