/*
 * Accepts TCP clients for one line on its own background thread and keeps the live connections in
 * a map that other code reads through GetConnections. Each accepted socket becomes a client object
 * built by reflection from the configured type, and its received messages are relayed through this
 * server's ReceivedMessage event. A disconnect event for a held client removes it, re-raises the
 * event under this server's id and disconnects it. Shutdown sets the stop flag and stops the
 * listener, which ends the accept loop.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;

using Tsg.Communications;
using Tsg.Messaging;
using Tsg.Utilities;

namespace TIPSSystem.DynamicData
{
    public class ddSocketServer
    {
        #region Member Variables
        private IddConfig _config;
        private TcpListener m_listener;
        private Thread m_listenThread;
        /// <summary>
        /// Keyed by the client itself and used as a set of live connections; it is guarded by
        /// locking the dictionary.
        /// </summary>
        private Dictionary<ISocketClient, ISocketClient> m_connections;
        private Guid m_id;
        /// <summary>
        /// This type must provide a constructor taking Socket and IddConfig; the accept loop looks
        /// it up for every connection.
        /// </summary>
        private Type _socketClientType;
        private int m_serverPort;
        private bool m_shutingDown;
        #endregion

        #region Member Functions
        public ddSocketServer(int lineIndex, IddConfig config, Type socketClientType)
        {
            _config = config;
            m_id = Guid.NewGuid();
            m_connections = new Dictionary<ISocketClient, ISocketClient>();
            _socketClientType = socketClientType;
            m_shutingDown = false;

            // Each line listens on its own port: with PortAscii 5000, line index 2 listens on
            // 5002.
            m_serverPort = _config.PortAscii + lineIndex;
            m_listener = new TcpListener(System.Net.IPAddress.Any, m_serverPort);
            m_listenThread = new Thread(new ThreadStart(ListenerThread));
            m_listenThread.IsBackground = true;
            m_listenThread.Name = string.Format("ddListener_{0}", m_serverPort);
            m_listenThread.Start();

            EventManager.Register(this, m_id);
            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent),
                this,
                new EventManager.ProcessEventHandler(OnClientDiconnected));
        }

        /// <summary>
        /// Stopping the listener makes a blocked AcceptSocket throw, so the loop sees the flag and
        /// exits. A thread still running after one second is aborted.
        /// </summary>
        public void Shutdown()
        {
            m_shutingDown = true;
            m_listener.Stop();

            if (m_listenThread != null)
            {
                if (!m_listenThread.Join(1000))
                {
                    try
                    {
                        m_listenThread.Abort();
                    }
                    catch (ThreadAbortException) { }
                }

                m_listenThread = null;
            }

            EventManager.Unregister(m_id);
        }

        private void ListenerThread()
        {
            try
            {
                // If the port cannot be bound, the error is logged and the thread ends, leaving
                // the server with no connections.
                m_listener.Start();
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, "ddSocketServer", "Cannot listen on port {0} ({1})", new object[] { m_serverPort, ex.Message });
                return;
            }

            while (!m_shutingDown)
            {
                Socket newSocket = null;
                try
                {
                    // A failed accept leaves newSocket null, so the catch below closes only
                    // sockets that were actually accepted.
                    newSocket = m_listener.AcceptSocket();

                    newSocket.Blocking = true;
                    // Lingering is turned off, so closing the socket does not wait for unsent
                    // data.
                    LingerOption lo = new LingerOption(false, 0);
                    newSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
                    newSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

                    ConstructorInfo ci = _socketClientType.GetConstructor(new Type[] { typeof(Socket), typeof(IddConfig) });
                    if (ci == null)
                    {
                        throw new ApplicationException("ISocketClient object is missing required constructor");
                    }

                    ISocketClient newConnection = ci.Invoke(new object[] { newSocket, _config }) as ISocketClient;
                    // The relay handler is attached before the client is stored and before Startup
                    // is called on it.
                    newConnection.ReceivedMessage += new EventHandler<EventArgs>(ReceivedMessageFromClient);

                    lock (m_connections)
                    {
                        m_connections.Add(newConnection, newConnection);
                    }

                    Logger.AddLog(LogType.Info,
                        "ddSocketServer",
                        "Connected to client, IP:{0}", new object[] { newSocket.RemoteEndPoint.ToString() });

                    EventManager.FireEvent(m_id, new ClientConnectedEvent(newConnection));
                    newConnection.Startup(newSocket);
                }
                catch (Exception ex)
                {
                    // An accepted connection that cannot be set up is closed, not left open.
                    if (newSocket != null)
                    {
                        Logger.AddLog(LogType.Error, "ddSocketServer", "Client not served ({0})", new object[] { ex.Message });
                        newSocket.Close();
                    }
                }
            }

            Logger.AddLog(LogType.Info, "ddSocketServer", "ListenerThread terminated!", new object[] { });
        }

        public event EventHandler<EventArgs> ReceivedMessage;

        private void ReceivedMessageFromClient(object sender, EventArgs e)
        {
            if (ReceivedMessage != null)
            {
                ReceivedMessage(sender, e);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while clients connect or
        /// disconnect.
        /// </summary>
        public List<ISocketClient> GetConnections()
        {
            List<ISocketClient> cloneOfConnections;
            lock (m_connections)
            {
                cloneOfConnections = new List<ISocketClient>(m_connections.Values);
            }

            return cloneOfConnections;
        }

        /// <summary>
        /// Acts only on clients this server holds. If the re-raised event reaches this handler
        /// again, the client is already gone from the map and the event is ignored.
        /// </summary>
        private void OnClientDiconnected(object eventData)
        {
            ClientDisconnectedEvent cde = eventData as ClientDisconnectedEvent;

            lock (m_connections)
            {
                if (m_connections.ContainsKey(cde.Client))
                {
                    m_connections.Remove(cde.Client);

                    Logger.AddLog(LogType.Info,
                    "ddSocketServer",
                    "Disconnected from client, IP:{0}", new object[] { cde.Client.RemoteEndPoint });

                    EventManager.FireEvent(m_id, new ClientDisconnectedEvent(cde.Client));

                    cde.Client.Disconnect(null);
                }
            }
        }
        #endregion

        #region Member Properties
        public Guid Id { get { return m_id; } }
        #endregion
    }
}
