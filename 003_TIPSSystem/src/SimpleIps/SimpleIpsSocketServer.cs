/*
 * Accepts TCP connections on the configured PortAscii port on a background thread, wraps each
 * accepted socket in a client of the type passed to the constructor, and keeps every live client
 * in a locked map. Client messages are passed on through ReceivedMessage. Each new client is
 * announced through ClientConnected before its Startup runs. A ClientDisconnectedEvent from
 * EventManager removes the client and is fired again under this server's Id. Listening starts in
 * the constructor, so Shutdown must be called to end the thread and unregister the server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using System.Net;

using Tsg.Communications;
using Tsg.Messaging;
using Tsg.Threading;
using Tsg.Utilities;
using System.Collections;

namespace TIPSSystem.SimpleIps
{
    public class SimpleIpsSocketServer
    {
        private ISimpleIpsConfig _config;

        public event EventHandler<EventArgs> ReceivedMessage;
        public event EventHandler<ClientConnectedEventArgs> ClientConnected;

        private TcpListener m_listener;
        private Thread m_listenThread;

        /// <summary>
        /// Map from each client to itself, used as a set. The listener thread, event handlers and
        /// GetConnections all reach it, so every access locks the dictionary.
        /// </summary>
        private Dictionary<ISocketClient, ISocketClient> m_connections;
        private Guid m_id;
        private Type _socketClientType;

        private bool m_shutingDown;

        public Guid Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// socketClientType must implement ISocketClient and have a public constructor taking
        /// (Socket, ISimpleIpsConfig, bool). That is checked only when a connection arrives, inside
        /// the listener thread.
        /// </summary>
        public SimpleIpsSocketServer(ISimpleIpsConfig config, Type socketClientType)
        {
            _config = config;
            m_id = Guid.NewGuid();
            m_connections = new Dictionary<ISocketClient, ISocketClient>();
            _socketClientType = socketClientType;

            m_shutingDown = false;
            m_listener = new TcpListener(IPAddress.Any, _config.PortAscii);
            m_listenThread = new Thread(ListenerThread);
            m_listenThread.IsBackground = true;
            m_listenThread.Name = "SimpleIpsListener";
            m_listenThread.Start();

            EventManager.Register(this, m_id);

            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
        }

        /// <summary>
        /// Stopping the listener makes a blocked AcceptSocket throw, so the loop wakes, sees the
        /// flag and ends. If the thread has not ended within 1000 ms, it is aborted.
        /// </summary>
        public void Shutdown()
        {
            m_shutingDown = true;
            m_listener.Stop();

            if (m_listenThread != null)
            {
                if (m_listenThread.Join(1000) == false)
                {
                    try
                    {
                        m_listenThread.Abort();
                    }
                    catch (ThreadAbortException)
                    {
                    }
                }
                m_listenThread = null;
            }
            EventManager.Unregister(m_id);
        }

        /// <summary>
        /// If Start fails, for example because the port is already in use, the error is logged and
        /// the thread ends without accepting anything.
        /// </summary>
        private void ListenerThread()
        {
            try
            {
                m_listener.Start();
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, "SimpleIpsSocketServer", "Cannot listen on port {0} ({1})", _config.PortAscii, ex.Message);
                return;
            }

            while (m_shutingDown == false)
            {
                Socket newSocket = null;
                try
                {
                    // When Shutdown stops the listener, AcceptSocket throws while newSocket is
                    // still null, so the catch does nothing and the loop condition ends the
                    // thread.
                    newSocket = m_listener.AcceptSocket();
                    
                    newSocket.Blocking = true;
                    // Linger is turned off, so closing the socket returns at once instead of
                    // waiting for unsent data.
                    LingerOption lo = new LingerOption(false, 0);
                    newSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
                    newSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

                    System.Reflection.ConstructorInfo ci = _socketClientType.GetConstructor(new System.Type[] { typeof(Socket), typeof(ISimpleIpsConfig), typeof(bool) });
                    if (ci == null)
                    {
                        throw new System.ApplicationException("ISocketClient object is missing required constructor");
                    }

                    ISocketClient client = (ISocketClient)ci.Invoke(new object[] { newSocket, _config, false });
                    client.ReceivedMessage += new EventHandler<EventArgs>(ReceivedMessageFromClient);

                    // The client is stored before ClientConnected and Startup, so handlers of that
                    // event already find it in GetConnections.
                    lock (m_connections)
                    {
                        m_connections.Add(client, client);
                    }

                    Logger.AddLog(LogType.Error, "SimpleIpsSocketServer", "Connected to client, IP:{0}", newSocket.RemoteEndPoint.ToString());
                    if (ClientConnected != null)
                    {
                        ClientConnected(this, new ClientConnectedEventArgs() { Client = client });
                    }
                    client.Startup(newSocket);
                }
                catch (Exception ex)
                {
                    // An accepted connection that cannot be set up is closed, not left open.
                    if (newSocket != null)
                    {
                        Logger.AddLog(LogType.Error, "SimpleIpsSocketServer", "Client not served ({0})", ex.Message);
                        newSocket.Close();
                    }
                }
            }
            Logger.AddLog(LogType.Error, "SimpleIpsSocketServer", "ListenerThread terminated!");
        }

        private void ReceivedMessageFromClient(object sender, EventArgs e)
        {
            if (ReceivedMessage != null)
            {
                ReceivedMessage(sender, e);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while clients connect
        /// or disconnect.
        /// </summary>
        public ArrayList GetConnections()
        {
            ArrayList ret = new ArrayList();
            lock (m_connections)
            {
                foreach (ISocketClient client in m_connections.Values)
                {
                    ret.Add(client);
                }
            }
            return ret;
        }

        /// <summary>
        /// Acts only for clients still in the map, so a repeated disconnect for the same client is
        /// ignored. That includes the event this method fires, should it come back here. Removal,
        /// re-fire and Disconnect all run under the lock.
        /// </summary>
        private void OnClientDiconnected(object eventData)
        {
            ClientDisconnectedEvent disconnected = (ClientDisconnectedEvent)eventData;

            lock (m_connections)
            {
                if (m_connections.ContainsKey(disconnected.Client))
                {
                    m_connections.Remove(disconnected.Client);
                    Logger.AddLog(LogType.Error, "SimpleIpsSocketServer", "Disconnected from client, IP:{0}", disconnected.Client.RemoteEndPoint);
                    EventManager.FireEvent(m_id, new ClientDisconnectedEvent(disconnected.Client));
                    disconnected.Client.Disconnect(null);
                }
            }
        }
    }
}
