/*
 * Keeps one TCP connection that exchanges serialized simple-IPS commands, using a reader thread, a
 * writer thread and callers' threads. The reader thread receives bytes and feeds them to a
 * MessageParser. It turns each complete message into a command, acknowledges it and raises
 * ReceivedMessage. It also hands a matching reply to a caller blocked in
 * SendMessageAndGetResponse. The writer thread takes queued commands one at a time, sends each and
 * waits for its Ack, and queues a KeepAlive whenever no message arrives within the keep-alive
 * timeout. Both threads share a TimeoutWatchdog that times a partially received message, plus a
 * Send method that writes under a lock on the socket. Any send failure, ack timeout or end of
 * stream publishes ClientDisconnectedEvent. The queue, semaphore and events only exist after
 * SetSocket has run, whether through the socket constructor, Startup or a successful Connect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

using Tsg.Communications;
using Tsg.Threading;
using Tsg.Utilities;
using Tsg.Messaging;

using TIPSSystem.Utilities;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Carries both the client and the command for ReceivedMessage and SentMessage. Those events
    /// are declared with plain EventArgs, so handlers must cast to this type to read either field.
    /// </summary>
    public class AsciiMessageEventArgs : EventArgs
    {
        public ISocketClient Client;
        public ISimpleIpsCommand Command;
    }

    public class SimpleIpsSocketClient : ISocketClient
    {
        /// <summary>
        /// This is only the initial limit; every constructor replaces it with
        /// DataPushTimeoutInSeconds * 1000 through SetTimeoutInMsec.
        /// </summary>
        private const int INCOMPLETE_XML_TIMEOUT_IN_MSEC = 30 * 1000;
        /// <summary>
        /// Sets the most bytes taken by one Receive call. A message longer than this arrives over
        /// several reads and is assembled by the parser.
        /// </summary>
        private const int BUFFER_SIZE = 13 * 1024;
        public event EventHandler<EventArgs> ReceivedMessage;
        public event EventHandler<EventArgs> SentMessage;

        private List<byte> _largeCommand = new List<byte>();

        /// <summary>
        /// Times how long a partial message has sat in the parser. The reader starts and resets it,
        /// and both threads may report its expiry, so every access to it is made under its SyncRoot
        /// lock.
        /// </summary>
        TimeoutWatchdog _watchdog = new TimeoutWatchdog(INCOMPLETE_XML_TIMEOUT_IN_MSEC);

        private ISimpleIpsConfig _config;
        private String m_serverIpAddress = "";
        private int m_serverPort = 0;
        private Socket m_socket = null;
        private Thread m_connectThread = null;
        private AutoResetEvent m_connectEvent = null;
        private bool m_connected = false;

        private bool m_keepAlivesEnabled = true;
        /// <summary>
        /// Sets how many milliseconds the writer waits for an Ack after each message, and also how
        /// long Disconnect pauses. The constructors overwrite this value from the configuration.
        /// </summary>
        private int m_ackTimeout = 10000;
        /// <summary>
        /// OnReceivedMessage sets this event when an Ack arrives. Because it resets automatically,
        /// each Ack releases exactly one wait in the writer thread.
        /// </summary>
        private AutoResetEvent m_receivedAckEvent = null;
        /// <summary>
        /// A manual-reset event is used so that, once Disconnect sets it, it stays signalled for
        /// every later WaitAny in the writer.
        /// </summary>
        private ManualResetEvent m_killThreadEvent = null;
        /// <summary>
        /// Counts queued messages. SendMessage releases it once per enqueue, and each wake of the
        /// writer consumes one count.
        /// </summary>
        private Semaphore m_messageSemaphore = null;
        private Queue<ISimpleIpsCommand> m_messageQueue = null;

        /// <summary>
        /// Holds the single outstanding SendMessageAndGetResponse request. The reader thread fills
        /// in ResponseData when a command with the expected ID arrives.
        /// </summary>
        private SimpleIpsMessageResponse m_messageResponse;
        private AutoResetEvent m_receivedResponseEvent = null;

        private Thread m_readerThread = null;
        private ThreadPriority m_readerThreadPriority = ThreadPriority.Normal;
        private Thread m_writerThread = null;
        private ThreadPriority m_writerThreadPriority = ThreadPriority.Normal;

        /// <summary>
        /// Creates an outbound client that stores the target address and configured port but has no
        /// socket yet. Connect must succeed before SendMessage is used, because the queue and
        /// semaphore are created by SetSocket.
        /// </summary>
        public SimpleIpsSocketClient(String serverIpAddress, ISimpleIpsConfig config)
        {
            _config = config;
            // Init must run before the timeouts are applied, because it resets m_ackTimeout to 10
            // s. For example, DataPushTimeoutInSeconds = 30 gives 30000 ms for both the watchdog
            // and the ack wait.
            Init();
            _watchdog.SetTimeoutInMsec(config.DataPushTimeoutInSeconds * 1000);
            m_ackTimeout = config.DataPushTimeoutInSeconds * 1000;

            m_serverIpAddress = serverIpAddress;
            m_serverPort = _config.PortAscii;
        }
        /// <summary>
        /// Wraps an already connected socket and starts the reader and writer threads before
        /// returning.
        /// </summary>
        public SimpleIpsSocketClient(Socket socket, ISimpleIpsConfig config)
        {
            _config = config;
            Init();
            _watchdog.SetTimeoutInMsec(config.DataPushTimeoutInSeconds * 1000);
            m_ackTimeout = config.DataPushTimeoutInSeconds * 1000;

            SetSocket(socket);
        }
        /// <summary>
        /// Stores the keep-alive choice but attaches no socket and starts no threads. Startup
        /// supplies the socket later.
        /// </summary>
        public SimpleIpsSocketClient(Socket socket, ISimpleIpsConfig config, bool keepAliveEnabled)
        {
            _config = config;
            Init();
            _watchdog.SetTimeoutInMsec(config.DataPushTimeoutInSeconds * 1000);
            m_ackTimeout = config.DataPushTimeoutInSeconds * 1000;

            m_keepAlivesEnabled = keepAliveEnabled;
        }
        /// <summary>
        /// Attaches a connected socket and starts both worker threads. It pairs with the
        /// constructor that takes no socket at creation.
        /// </summary>
        public void Startup(Socket socket)
        {
            SetSocket(socket);
        }
        
        /// <summary>
        /// Returns connection fields to their defaults and clears the watchdog. It does not touch
        /// _config, m_messageResponse or _largeCommand.
        /// </summary>
        private void Init()
        {
            m_serverIpAddress = "";
            m_serverPort = 0;
            m_socket = null;
            m_connectThread = null;
            m_connectEvent = null;
            m_connected = false;
            m_readerThreadPriority = ThreadPriority.Normal;
            m_writerThreadPriority = ThreadPriority.Normal;
            m_ackTimeout = 10 * 1000;
            m_keepAlivesEnabled = true;
            m_receivedAckEvent = null;
            m_killThreadEvent = null;
            m_messageSemaphore = null;
            m_messageQueue = null;
            m_readerThread = null;
            m_writerThread = null;
            _watchdog.Reset();
        }

        public String ServerIpAddress { get { return m_serverIpAddress; } }
        public int ServerPortNumber { get { return m_serverPort; } }
        /// <summary>
        /// With no connected socket, returns an endpoint with address 0 and port 0 instead of null,
        /// so callers always get an object.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                if ((m_socket != null) && m_socket.Connected)
                {
                    return (m_socket.RemoteEndPoint as IPEndPoint);
                }
                else
                {
                    return new IPEndPoint(new IPAddress(0), 0);
                }
            }
        }
        /// <summary>
        /// When the thread already exists, the new priority applies to it at once; otherwise the
        /// value is stored and applied when SetSocket creates the thread.
        /// </summary>
        public ThreadPriority ReaderThreadPriority
        {
            get
            {
                return m_readerThreadPriority;
            }
            set
            {
                m_readerThreadPriority = value;
                if (m_readerThread != null)
                {
                    m_readerThread.Priority = m_readerThreadPriority;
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

        /// <summary>
        /// The event is created before the thread starts so that ConnectCallback has an event to
        /// set for the first attempt.
        /// </summary>
        private void StartConnectThread()
        {
            m_connectEvent = new AutoResetEvent(false);

            // Create socket connect thread
            m_connectThread = new Thread(ConnectThread);
            m_connectThread.Name = "SimpleIpsSocketClient.ConnectThread";
            m_connectThread.IsBackground = true;
            m_connectThread.Start();
        }

        /// <summary>
        /// The synchronisation objects and the queue are created before either thread starts,
        /// because both threads use them from their first loop pass. Calling this again replaces
        /// them with fresh, empty instances.
        /// </summary>
        private void SetSocket(Socket socket)
        {
            m_connected = true;
            m_socket = socket;

            m_killThreadEvent = new ManualResetEvent(false);
            m_receivedAckEvent = new AutoResetEvent(false);
            m_messageSemaphore = new Semaphore(0, int.MaxValue);
            m_messageQueue = new Queue<ISimpleIpsCommand>();
            m_messageResponse = new SimpleIpsMessageResponse();
            m_receivedResponseEvent = new AutoResetEvent(false);

            // Create socket reader thread
            m_readerThread = new Thread(ReaderThread);
            m_readerThread.Name = "SimpleIpsSocketClient.ReaderThread";
            m_readerThread.IsBackground = true;
            m_readerThread.Priority = m_readerThreadPriority;
            m_readerThread.Start();

            // Create socket writer thread
            m_writerThread = new Thread(WriterThread);
            m_writerThread.Name = "SimpleIpsSocketClient.WriterThred";
            m_writerThread.IsBackground = true;
            m_writerThread.Priority = m_writerThreadPriority;
            m_writerThread.Start();
        }

        /// <summary>
        /// Retries until a connection succeeds, building a new socket for each attempt and allowing
        /// about 2 s per attempt. On success it hands the socket to SetSocket, which starts the
        /// reader and writer.
        /// </summary>
        private void ConnectThread()
        {
            Boolean connected = false;
            IPEndPoint remoteIpEndpoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

            while (!connected)
            {
                // Create TCP/IP socket
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // With linger disabled, Close returns at once instead of blocking on unsent data,
                // so a failed attempt is discarded quickly.
                LingerOption lingerOption = new LingerOption(false, 0);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
                socket.BeginConnect(remoteIpEndpoint, new AsyncCallback(ConnectCallback), socket);

                // Wait for connect event to be signalled; a late signal of an earlier attempt
                // leaves this socket unconnected
                if (m_connectEvent.WaitOne(2000, false) && socket.Connected)
                {
                    connected = true;
                    SetSocket(socket);
                }
                else
                {
                    // Close socket
                    socket.Close();
                }
            }
        }

        private void ConnectCallback(IAsyncResult result)
        {
            // BeginConnect passes the attempt's own socket as the state object, so the callback
            // completes that particular connection.
            Socket socket = (Socket)result.AsyncState;

            try
            {
                // Complete the connection; a refused connection throws here and leaves the event
                // unset, so the waiting thread times out and closes the socket.
                socket.EndConnect(result);

                m_connectEvent.Set();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The parser is local to this thread, so the bytes of a partial message live only here.
        /// The watchdog is checked once per loop pass, just before each blocking Receive, so here
        /// an expiry is only noticed after a read returns.
        /// </summary>
        private void ReaderThread()
        {
            Boolean killThread = false;
            byte[] buffer = new byte[BUFFER_SIZE];
            int bytesRead;
            MessageParser parser = new MessageParser();

            while (!killThread)
            {

                // Reset the watchdog
                lock (_watchdog.SyncRoot)
                {
                    if (_watchdog.Expired)
                    {
                        // Discards the stalled partial message so that the next bytes received
                        // start a new message.
                        parser.Reset();
                        // TimeoutReported is set by the writer thread after it sends its own timeout
                        // reply, so this check keeps a single stall from producing two timeout replies.
                        if (!_watchdog.TimeoutReported)
                        {
                            var cmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.INVALID_XML_ERROR, "Timeout");
                            Send(cmd);
                        }
                        // Stops the timer so the same expiry does not fire again on the next pass.
                        // Port_ReceivedData restarts it only when bytes are left in the parser.
                        _watchdog.Reset();
                    }
                }

                // Read from socket
                try
                {
                    bytesRead = m_socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                }
                catch (Exception)
                {
                    // An exception is treated like a zero-byte read: both end the loop and report
                    // the disconnect.
                    bytesRead = 0;
                }

                if (bytesRead > 0)
                {
                    // Copies exactly bytesRead bytes, so the parser never sees leftover data from
                    // earlier reads. For example, a 100-byte read yields a 100-byte array.
                    byte[] data = new byte[bytesRead];
                    Array.Copy(buffer, 0, data, 0, bytesRead);
                    Port_ReceivedData(parser, data);
                }
                else
                {
                    // Client Disconnected!
                    Logger.AddLog(LogType.DEBUG, "SimpleIpsSocketClient", "Lost socket connection because we read 0 bytes");
                    // The reader only exits and publishes the event here; tearing down the socket
                    // and the writer is left to Disconnect.
                    killThread = true;
                    OnDisconnected();
                }
            }
        }

        /// <summary>
        /// Waits for either the kill event (index 0) or a queued message (index 1), up to the
        /// keep-alive timeout, and checks the watchdog before every wait. Messages go out strictly
        /// one at a time, because the thread blocks for each Ack before taking the next.
        /// </summary>
        private void WriterThread()
        {
            WaitHandle[] waitHandles = new WaitHandle[2];
            Boolean killThread = false;

            waitHandles[0] = m_killThreadEvent;
            waitHandles[1] = m_messageSemaphore;


            while (!killThread)
            {
                // Check the watchdog
                lock (_watchdog.SyncRoot)
                {
                    // The writer wakes at least once per keep-alive timeout, so it can report a
                    // stalled partial message even while the reader is blocked in Receive;
                    // TimeoutReported keeps that to one reply per stall.
                    if (_watchdog.Expired && !_watchdog.TimeoutReported)
                    {
                        var cmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.INVALID_XML_ERROR, "Timeout");
                        Send(cmd);
                        _watchdog.TimeoutReported = true;
                    }
                }


                // A result of -1 means neither handle was signalled in time. The KeepAlive is
                // queued through SendMessage rather than written directly, so it is sent on the
                // next pass and waits for an Ack like any other message.
                int waitIndex = ThreadUtil.WaitAny(waitHandles, _config.KeepAliveTimeout, false);
                if (waitIndex == -1)
                {
                    if (m_connected && m_keepAlivesEnabled)
                    {
                        ISimpleIpsCommand command = new KeepAliveCmd(Guid.NewGuid());
                        SendMessage(command);
                    }
                }
                else if (waitIndex == 0)
                {
                    killThread = true;
                }
                else if (waitIndex == 1)
                {
                    if (m_connected)
                    {
                        ISimpleIpsCommand command = null;

                        // The queue is locked because SendMessage enqueues from other threads at
                        // the same moment.
                        lock (m_messageQueue)
                        {
                            if (m_messageQueue.Count > 0)
                            {
                                command = m_messageQueue.Dequeue();
                            }
                        }

                        if (command != null)
                        {
                            try
                            {
                                // An Ack is never acknowledged back, so waiting for an ack only
                                // happens for other messages.
                                if (Send(command) && (command.MessageID != (byte)SimpleIpsCommand.Ack))
                                {
                                    // An Ack timeout reports a disconnect but does not end this
                                    // loop. The thread only stops when the kill event is
                                    // signalled.
                                    if (!m_receivedAckEvent.WaitOne(m_ackTimeout, false))
                                    {
                                        Logger.AddLog(LogType.DEBUG, "TcpSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", command.MessageID);
                                        OnDisconnected();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Logger.AddLog(LogType.DEBUG, "SimpleIpsSocketClient", "Lost socket connection due to exception");
                                OnDisconnected();
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Performs a full teardown from outside both worker threads, since a null calling thread
        /// aborts both of them.
        /// </summary>
        public void Dispose()
        {
            Disconnect(null);
        }
        public bool IsConnected()
        {
            return m_connected;
        }
        /// <summary>
        /// callingThread stops a worker from aborting itself: the reader aborts only the writer,
        /// the writer aborts only the reader, and null aborts both. Any other thread aborts
        /// neither. The lock serialises overlapping calls, and all exceptions are swallowed.
        /// </summary>
        public void Disconnect(Thread callingThread)
        {
            try
            {
                lock (this)
                {
                    m_connected = false;

                    // Signal the threads to exit
                    if (m_killThreadEvent != null)
                    {
                        m_killThreadEvent.Set();
                    }

                    // Pause to allow the threads to exit
                    Thread.Sleep(m_ackTimeout);

                    // If the current thread is not this thread then abort it
                    if (ReferenceEquals(callingThread, m_readerThread) || (callingThread == null))
                    {
                        if (m_writerThread != null)
                        {
                            try
                            {
                                m_writerThread.Abort();
                            }
                            catch (ThreadAbortException)
                            {
                                // Do nothing
                            }

                            m_writerThread = null;
                        }
                    }

                    if (ReferenceEquals(callingThread, m_writerThread) || (callingThread == null))
                    {
                        if (m_readerThread != null)
                        {
                            try
                            {
                                m_readerThread.Abort();
                            }
                            catch (ThreadAbortException)
                            {
                                // Do nothing
                            }

                            m_readerThread = null;
                        }
                    }

                    if (m_killThreadEvent != null)
                    {
                        m_killThreadEvent.Close();
                        m_killThreadEvent = null;
                    }
                    if (m_receivedResponseEvent != null)
                    {
                        m_receivedResponseEvent.Close();
                        m_receivedResponseEvent = null;
                    }
                    if (m_messageQueue != null)
                    {
                        lock (m_messageQueue)
                        {
                            m_messageQueue.Clear();
                        }
                    }
                    if (m_messageSemaphore != null)
                    {
                        m_messageSemaphore.Close();
                    }

                    // Close existing connection
                    if (m_socket != null)
                    {
                        m_socket.Close();
                        m_socket = null;
                    }

                    // Clears all partial-message state so that nothing from the closed connection
                    // remains.
                    _largeCommand.Clear();
                    _watchdog.Reset();
                }
            }
            catch (Exception)
            {

            }
        }

        //======================================================================
        // Events
        //======================================================================
        private void Port_ReceivedData(MessageParser parser, byte[] data)
        {
            // When AddBytes returns true, each complete message it put in the list is handled in
            // order. Incomplete data stays in the parser for the next call, which the IsEmpty
            // check in the finally block reflects.
            try
            {
                var messages = new List<Message>();
                if (parser.AddBytes(data, messages))
                {
                    foreach (var msg in messages)
                    {
                        ISimpleIpsCommand command = null;
                        try
                        {
                            // A message over 2 MB (2 * 1024 * 1024 = 2097152 bytes) is not parsed.
                            // For example, a 3000000-byte message is acknowledged and then
                            // answered with an XML_JOB_EXCEEDS_2MB result.
                            if (msg.Buffer.Length > 2 * 1024 * 1024)
                            {
                                var ack = new AckCmd(Guid.Empty, Guid.Empty, msg.GetAckName());
                                Send(ack);
                                var cmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.XML_JOB_EXCEEDS_2MB, "Job cannot be larger than 2 MB");
                                Send(cmd);
                            }
                            else
                            {
                                // On success, OnReceivedMessage sends the Ack for the command, so
                                // each path through this loop acknowledges the message exactly
                                // once.
                                SimpleIpsCommandFactory.ReadXmlBytes(msg.Buffer, 0, out command);
                                command.Source = m_socket.RemoteEndPoint as IPEndPoint;
                                OnReceivedMessage(command);
                            }
                        }
                        catch (XmlException xml)
                        {
                            // The Ack goes out before the failure result, so the sender still gets
                            // its message acknowledged even though it could not be parsed.
                            var ack = new AckCmd(Guid.Empty, Guid.Empty, msg.GetAckName());
                            Send(ack);
                            var desc = String.Format(" LineNumber: {0}, LinePosition: {1}", xml.LineNumber, xml.LinePosition);
                            var cmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.INVALID_XML_ERROR, desc);
                            Send(cmd);
                            // This drops bytes buffered after the bad message, while messages
                            // already placed in the list are still processed.
                            parser.Reset();
                        }
                        catch (ArgumentException ex)
                        {
                            var ack = new AckCmd(Guid.Empty, Guid.Empty, msg.GetAckName());
                            Send(ack);
                            var cmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.UNKNOWN_COMMAND, ex.Message);
                            Send(cmd);
                            parser.Reset();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This covers failures in AddBytes and in the sends above. Only a result is sent
                // here, with no Ack.
                var cmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.UNEXPECTED_ERROR, ex.Message);
                Send(cmd);
                parser.Reset();
            }
            finally
            {
                // The watchdog runs only while partial bytes are buffered. It starts when
                // leftovers first appear and is not restarted by further partial data. For
                // example, with a 30 s limit, a message begun at t=0 that is still incomplete
                // after more bytes at t=20 expires at t=30.
                if (!parser.IsEmpty())
                {
                    lock (_watchdog.SyncRoot)
                    {
                        if (!_watchdog.Started)
                            _watchdog.Start();
                    }
                }
                else
                {
                    lock (_watchdog.SyncRoot)
                    {
                        _watchdog.Reset();
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the reader thread. An Ack releases the writer's wait, and any other command is
        /// acknowledged by name before subscribers see it. Acks are also passed to subscribers
        /// before any pending response is matched.
        /// </summary>
        internal void OnReceivedMessage(ISimpleIpsCommand command)
        {
            // An Ack only wakes the writer thread and gets no ack of its own.
            if (command.MessageID == (byte)SimpleIpsCommand.Ack)
            {
                // Signal the ack event
                m_receivedAckEvent.Set();
            }
            else
            {
                //Send ack
                ISimpleIpsCommand msg = new AckCmd(Guid.Empty, Guid.Empty, command.Name);
                Send(msg);
            }

            if (ReceivedMessage != null)
            {
                ReceivedMessage(this, new AsciiMessageEventArgs()
                {
                    Client = this,
                    Command = command
                });
            }


            // A KeepAlive is never passed to a waiting SendMessageAndGetResponse caller, even if
            // its ID was requested.
            if (command.MessageID != (byte)SimpleIpsCommand.KeepAlive)
            {
                if (m_messageResponse.Waiting)
                {
                    // The reply is matched by message ID alone, so the first command with that ID
                    // completes the waiting request.
                    if (command.MessageID == m_messageResponse.ResponseMessageID)
                    {
                        m_messageResponse.ResponseData = command;
                        m_receivedResponseEvent.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Enqueues the message before releasing the semaphore, so the writer finds it when it
        /// wakes. The call returns at once; the actual write and the Ack wait happen on the writer
        /// thread.
        /// </summary>
        public void SendMessage(ISimpleIpsCommand msg)
        {
            lock (m_messageQueue)
            {
                m_messageQueue.Enqueue(msg);
            }
            m_messageSemaphore.Release(1);
        }
        /// <summary>
        /// Returns false without sending when not connected, or when no command with
        /// responseMessageId arrives within timeout milliseconds. On success it returns true and
        /// fills responseMsg. Afterwards the response slot is replaced, so later commands with the
        /// same ID are not captured.
        /// </summary>
        public Boolean SendMessageAndGetResponse(ISimpleIpsCommand message, uint responseMessageId, int timeout, ref ISimpleIpsCommand responseMsg)
        {
            if (!m_connected)
                return false; // nothing to do here...too bad

            bool returnValue = false;
            responseMsg = null;

            //Set response
            lock (m_messageResponse)
            {
                m_messageResponse.SentMessage = message;
                m_messageResponse.ResponseMessageID = responseMessageId;
                m_messageResponse.Waiting = true;
                // The expectation is registered, and any stale signal from an earlier request is
                // cleared, before the message is queued. This means a fast reply cannot arrive
                // unnoticed.
                m_receivedResponseEvent.Reset();
            }

            //Send message
            SendMessage(message);

            //Wait for response 
            if (m_receivedResponseEvent.WaitOne(timeout, false))
            {
                lock (m_messageResponse)
                {
                    responseMsg = m_messageResponse.ResponseData;
                }
                m_messageResponse = new SimpleIpsMessageResponse();
                returnValue = true;
            }
            else
            {
                lock (m_messageResponse)
                {
                    m_messageResponse = new SimpleIpsMessageResponse();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes on the calling thread, bypassing the queue and the Ack wait; acks, results and
        /// timeout replies use this path. On failure it logs, publishes the disconnect and returns
        /// false. SentMessage is raised only after a successful write.
        /// </summary>
        private bool Send(ISimpleIpsCommand msg)
        {
            // Send can be called from the reader, writer and caller threads at once, so their
            // writes to the socket are serialised.
            byte[] bytes = BaseCmd.SerializeToBytes(msg);

            bool returnValue = true;
            try
            {
                lock (m_socket)
                {
                    m_socket.Send(bytes, SocketFlags.None);
                }

                if (SentMessage != null)
                {
                    SentMessage(this, new AsciiMessageEventArgs()
                    {
                        Client = this,
                        Command = msg
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.DEBUG, "SimpleIpsSocketClient", "Socket Send Exception ({0})!", ex.Message);
                returnValue = false;
            }


            // Lost connection
            if (returnValue == false)
            {
                Logger.AddLog(LogType.DEBUG, "SimpleIpsSocketClient (Send)", "Lost socket connection!");
                OnDisconnected();
            }

            return returnValue;
        }

        /// <summary>
        /// Makes a single attempt that waits up to 2 s and creates a fresh connect event each time.
        /// On failure the socket is closed and the client stays unconnected, with no exception
        /// raised.
        /// </summary>
        public void Connect()
        {
            m_connectEvent = new AutoResetEvent(false);

            IPEndPoint remoteIpEndpoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

            // Create TCP/IP socket
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            LingerOption lingerOption = new LingerOption(false, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            socket.BeginConnect(remoteIpEndpoint, new AsyncCallback(ConnectCallback), socket);


            // Wait for connect event to be signalled; a late signal of an earlier attempt leaves
            // this socket unconnected
            if (m_connectEvent.WaitOne(2000, false) && socket.Connected)
            {
                SetSocket(socket);
            }
            else
            {
                // Close socket
                socket.Close();
            }
        }

        /// <summary>
        /// Publishes ClientDisconnectedEvent to the event bus. One lost connection can publish it
        /// more than once, because the reader, the writer and Send each call this method.
        /// </summary>
        internal void OnDisconnected()
        {
            Logger.AddLog(LogType.EVENT, "SimpleIpsSocketClient (OnDisconnected)", "Lost socket connection!");
            EventManager.FireEvent(Guid.Empty, new ClientDisconnectedEvent(this));
        }

        /// <summary>
        /// Returns a copy of the bytes with every 0x0d and 0x0a removed and the remaining order
        /// kept. For example, {0x41, 0x0d, 0x0a, 0x42} becomes {0x41, 0x42}.
        /// </summary>
        List<byte> Flatten(byte[] data)
        {
            List<byte> flattened = new List<byte>(data.Length);
            foreach (Byte b in data)
            {
                if (b == 0x0d || b == 0x0a)
                    continue;
                flattened.Add(b);
            }
            return flattened;
        }
    }
}
