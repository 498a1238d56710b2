using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Tsg.Communications;
using Tsg.Messaging;
using Tsg.Utilities;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// One TCP link of the dynamic-data protocol. A reader thread cuts the stream into commands
    /// (ddCommandFactory.ReadBytes) and acknowledges pages with DataAcknowledge and IToDirector
    /// commands with CommandAcknowledge. A writer thread sends the queued commands one at a time,
    /// waiting up to 10 s for the acknowledgement a page or an IToDirector command expects, and
    /// sends a keep-alive after KeepAliveTimeout of idle time.
    /// </summary>
    public class ddSocketClient : ISocketClient
    {
        private const int BUFFER_SIZE = 13 * 1024;
        public event EventHandler<EventArgs> ReceivedMessage;
        public event EventHandler<EventArgs> SentMessage;

        private IddConfig _config;
        private String m_serverIpAddress = "";
        private int m_serverPort = 0;
        private Socket m_socket = null;
        private bool m_connected = false;
        private object m_sendLock = new object();
        private object m_readerLock = new object();

        private int m_ackTimeout = 10000;
        private AutoResetEvent m_receivedAckEvent = new AutoResetEvent(false);
        private AutoResetEvent m_receivedDAckEvent = new AutoResetEvent(false);
        private ManualResetEvent m_killThreadEvent = new ManualResetEvent(false);
        private Semaphore m_messageSemaphore = new Semaphore(0, int.MaxValue);
        private Queue<IddCommand> m_messageQueue = new Queue<IddCommand>();

        private readonly ddMessageResponse m_messageResponse = new ddMessageResponse();
        private AutoResetEvent m_receivedResponseEvent = new AutoResetEvent(false);

        private Thread m_readerThread = null;
        private ThreadPriority m_readerThreadPriority = ThreadPriority.Normal;
        private Thread m_writerThread = null;
        private ThreadPriority m_writerThreadPriority = ThreadPriority.Normal;

        /// <summary>
        /// A client that connects to serverIpAddress:port on Connect.
        /// </summary>
        public ddSocketClient(int port, string serverIpAddress, IddConfig config)
        {
            _config = config;
            m_serverIpAddress = serverIpAddress;
            m_serverPort = port;
        }

        /// <summary>
        /// An accepted socket, served once Startup is called. The server end is the local end, so
        /// ServerPortNumber is the listening port (PortAscii + line index).
        /// </summary>
        public ddSocketClient(Socket socket, IddConfig config)
        {
            _config = config;
            IPEndPoint local = (IPEndPoint)socket.LocalEndPoint;
            m_serverIpAddress = local.Address.ToString();
            m_serverPort = local.Port;
            m_socket = socket;
        }

        public void Startup(Socket socket)
        {
            SetSocket(socket);
        }

        public String ServerIpAddress { get { return m_serverIpAddress; } }
        public int ServerPortNumber { get { return m_serverPort; } }
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                Socket socket = m_socket;
                if ((socket != null) && socket.Connected)
                {
                    return (socket.RemoteEndPoint as IPEndPoint);
                }
                else
                {
                    return new IPEndPoint(new IPAddress(0), 0);
                }
            }
        }
        public ThreadPriority ReaderThreadPriority
        {
            get
            {
                return m_readerThreadPriority;
            }
            set
            {
                m_readerThreadPriority = value;
                // Under the lock the reader ends under: an ended thread's priority cannot be set.
                lock (m_readerLock)
                {
                    if (m_readerThread != null)
                    {
                        m_readerThread.Priority = m_readerThreadPriority;
                    }
                }
            }
        }
        public ThreadPriority WriterThreadPriority
        {
            get
            {
                return m_writerThreadPriority;
            }
            set
            {
                m_writerThreadPriority = value;
                if (m_writerThread != null)
                {
                    m_writerThread.Priority = m_writerThreadPriority;
                }
            }
        }

        private void SetSocket(Socket socket)
        {
            m_socket = socket;
            m_killThreadEvent.Reset();
            m_connected = true;

            // Create socket reader thread
            m_readerThread = new Thread(ReaderThread);
            m_readerThread.Name = "ddSocketClient.ReaderThread";
            m_readerThread.IsBackground = true;
            m_readerThread.Priority = m_readerThreadPriority;
            m_readerThread.Start(socket);

            // Create socket writer thread
            m_writerThread = new Thread(WriterThread);
            m_writerThread.Name = "ddSocketClient.WriterThread";
            m_writerThread.IsBackground = true;
            m_writerThread.Priority = m_writerThreadPriority;
            m_writerThread.Start();
        }

        /// <summary>
        /// Connects within 2 s; on failure the client stays unconnected and the failure is logged.
        /// </summary>
        public void Connect()
        {
            IPEndPoint remoteIpEndpoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

            // Create TCP/IP socket
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(false, 0));
            socket.NoDelay = true;
            try
            {
                IAsyncResult result = socket.BeginConnect(remoteIpEndpoint, null, null);
                if (result.AsyncWaitHandle.WaitOne(2000, false))
                {
                    socket.EndConnect(result);
                    SetSocket(socket);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Info, "ddSocketClient", "Cannot connect to {0}: {1}", remoteIpEndpoint, ex.Message);
            }
            socket.Close();
        }

        public void Dispose()
        {
            Disconnect(null);
        }
        public bool IsConnected()
        {
            return m_connected;
        }

        /// <summary>
        /// Closes the socket and ends both threads (never the calling one). Safe to call again.
        /// </summary>
        public void Disconnect(Thread callingThread)
        {
            lock (this)
            {
                m_connected = false;
                m_killThreadEvent.Set();

                // Close existing connection; this ends the reader's Receive.
                if (m_socket != null)
                {
                    try
                    {
                        m_socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    m_socket.Close();
                    m_socket = null;
                }

                StopThread(m_readerThread, callingThread);
                m_readerThread = null;
                StopThread(m_writerThread, callingThread);
                m_writerThread = null;

                lock (m_messageQueue)
                {
                    m_messageQueue.Clear();
                }
            }
        }

        private static void StopThread(Thread thread, Thread callingThread)
        {
            if ((thread == null) || ReferenceEquals(thread, callingThread) || ReferenceEquals(thread, Thread.CurrentThread))
                return;
            if (!thread.Join(1000))
            {
                try
                {
                    thread.Abort();
                }
                catch (ThreadAbortException) { }
            }
        }

        private void ReaderThread(object socketObject)
        {
            Socket socket = (Socket)socketObject;
            byte[] buffer = new byte[BUFFER_SIZE];
            List<byte> received = new List<byte>();
            int bytesRead;

            while (true)
            {
                // A socket error is treated the same as zero bytes.
                try
                {
                    bytesRead = socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                }
                catch (Exception)
                {
                    bytesRead = 0;
                }

                if (bytesRead <= 0)
                {
                    Logger.AddLog(LogType.Debug, "ddSocketClient", "Lost socket connection because we read 0 bytes");
                    OnDisconnected();
                    lock (m_readerLock)
                    {
                        if (ReferenceEquals(m_readerThread, Thread.CurrentThread))
                            m_readerThread = null;
                    }
                    break;
                }

                for (int i = 0; i < bytesRead; i++)
                {
                    received.Add(buffer[i]);
                }
                try
                {
                    ProcessReceived(received);
                }
                catch (Exception ex)
                {
                    Logger.AddLog(LogType.Error, "ddSocketClient", "Receive Exception ({0})!", ex.Message);
                }
            }
        }

        /// <summary>
        /// Takes every whole command off the front of received. A frame waits for its 03, a page
        /// for its form feed (or the control byte that ends it early). An unknown command is
        /// answered with ImagerError(ILLEGAL_COMMAND) and skipped through its 03; a bad frame is
        /// skipped the same way, and a stray control byte alone.
        /// </summary>
        private void ProcessReceived(List<byte> received)
        {
            while (received.Count > 0)
            {
                byte[] data = received.ToArray();
                if ((data[0] == 0x02) && (data.Length < 2))
                    return;

                IddCommand command = null;
                int used;
                try
                {
                    used = ddCommandFactory.ReadBytes(data, out command);
                    if ((data[0] != 0x02) && (used == data.Length) && (data[used - 1] != 12))
                        return;
                }
                catch (ddIncompleteCommandException)
                {
                    return;
                }
                catch (ddUnknownCommandException unknownException)
                {
                    Send(new ImagerError((uint)DD_Errors.ILLEGAL_COMMAND, unknownException));
                    used = SkipFrame(data);
                }
                catch (ddException ex)
                {
                    Logger.AddLog(LogType.Info, "ddSocketClient", "Dropped bad data ({0})", ex.Message);
                    used = SkipFrame(data);
                }
                received.RemoveRange(0, used);

                if (command != null)
                {
                    command.Source = RemoteEndPoint;
                    OnReceivedMessage(command);
                }
            }
        }

        private static int SkipFrame(byte[] data)
        {
            if (data[0] != 0x02)
                return 1;
            int end = Array.IndexOf(data, (byte)0x03, 1);
            return (end == -1) ? data.Length : end + 1;
        }

        private void WriterThread()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { m_killThreadEvent, m_messageSemaphore };

            while (true)
            {
                int waitIndex = WaitHandle.WaitAny(waitHandles, _config.KeepAliveTimeout, false);
                if (waitIndex == 0)
                {
                    break;
                }
                if (waitIndex == WaitHandle.WaitTimeout)
                {
                    Send(new ddKeepAliveCmd());
                    continue;
                }

                IddCommand msg = null;
                lock (m_messageQueue)
                {
                    if (m_messageQueue.Count > 0)
                        msg = m_messageQueue.Dequeue();
                }
                if ((msg == null) || !Send(msg))
                    continue;

                // Pages wait for DataAcknowledge, IToDirector commands for CommandAcknowledge;
                // a timeout counts as a lost link.
                WaitHandle ackEvent = null;
                if (msg.MessageID == (byte)ddCommand.PrintDynamicData)
                    ackEvent = m_receivedDAckEvent;
                else if (msg is IToDirector)
                    ackEvent = m_receivedAckEvent;
                if ((ackEvent != null)
                    && (WaitHandle.WaitAny(new WaitHandle[] { m_killThreadEvent, ackEvent }, m_ackTimeout, false) == WaitHandle.WaitTimeout))
                {
                    Logger.AddLog(LogType.Info, "ddSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", msg.MessageID);
                    OnDisconnected();
                }
            }
        }

        /// <summary>
        /// Runs on the reader thread: acknowledgements release the writer's wait, pages and
        /// IToDirector commands are acknowledged at once, then every command is passed on.
        /// </summary>
        private void OnReceivedMessage(IddCommand command)
        {
            if (command.MessageID == (byte)ddCommand.Command_Acknowledge)
            {
                m_receivedAckEvent.Set();
            }
            else if (command.MessageID == (byte)ddCommand.Data_Acknowledge)
            {
                m_receivedDAckEvent.Set();
            }
            else if (command.MessageID == (byte)ddCommand.PrintDynamicData)
            {
                Send(new DataAcknowledge());
            }
            else if (command is IToDirector)
            {
                Send(new CommandAcknowledge(command.MessageID));
            }

            // Under the lock that ddSocketManager wraps this client under: a ddSocket hears the
            // command only if it was added before, and then the manager passes nothing on.
            lock (this)
            {
                EventHandler<EventArgs> handler = ReceivedMessage;
                if (handler != null)
                {
                    handler(this, new ddMessageEventArgs() { Command = command });
                }
            }

            // A keep-alive never answers a request.
            if (command.MessageID != (byte)ddCommand.KeepAlive)
            {
                lock (m_messageResponse)
                {
                    if (m_messageResponse.Waiting && (command.MessageID == m_messageResponse.ResponseMessageID))
                    {
                        m_messageResponse.ResponseData = command;
                        m_receivedResponseEvent.Set();
                    }
                }
            }
        }

        public void SendMessage(IddCommand msg)
        {
            lock (m_messageQueue)
            {
                m_messageQueue.Enqueue(msg);
            }
            m_messageSemaphore.Release(1);
        }

        /// <summary>
        /// Sends msg and waits up to timeout ms for a command with responseMessageId. One request
        /// at a time; returns false at once when not connected.
        /// </summary>
        public bool SendMessageAndGetResponse(IddCommand msg, byte responseMessageId, int timeout, ref IddCommand responseMsg)
        {
            if (!m_connected)
                return false;

            responseMsg = null;
            lock (m_messageResponse)
            {
                m_messageResponse.SentMessage = msg;
                m_messageResponse.ResponseMessageID = responseMessageId;
                m_messageResponse.ResponseData = null;
                m_messageResponse.Waiting = true;
                m_receivedResponseEvent.Reset();
            }

            SendMessage(msg);

            bool returnValue = m_receivedResponseEvent.WaitOne(timeout, false);
            lock (m_messageResponse)
            {
                if (returnValue)
                {
                    responseMsg = m_messageResponse.ResponseData;
                }
                m_messageResponse.Waiting = false;
            }
            return returnValue;
        }

        private bool Send(IddCommand msg)
        {
            byte[] bytes = msg.BuildMessage();

            bool returnValue = true;
            try
            {
                lock (m_sendLock)
                {
                    m_socket.Send(bytes, SocketFlags.None);
                }

                EventHandler<EventArgs> handler = SentMessage;
                if (handler != null)
                {
                    handler(this, new ddMessageEventArgs() { Command = msg });
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Debug, "ddSocketClient", "Socket Send Exception ({0})!", ex.Message);
                returnValue = false;
            }

            if (returnValue == false)
            {
                OnDisconnected();
            }
            return returnValue;
        }

        /// <summary>
        /// Reports a lost link while connected; ddSocket and ddSocketServer then call Disconnect.
        /// </summary>
        internal void OnDisconnected()
        {
            if (!m_connected)
                return;
            Logger.AddLog(LogType.Info, "ddSocketClient (OnDisconnected)", "Lost socket connection!");
            EventManager.FireEvent(Guid.Empty, new ClientDisconnectedEvent(this));
        }
    }
}
