/*
 * Wraps one dynamic-data socket client for a single line and republishes its traffic through
 * EventManager. Each message the client receives or sends is fired as a ddEvent with Guid.Empty
 * and this object as the source, and a ClientDisconnectedEvent for its own client makes it
 * disconnect that client. The send, connect, query and disconnect calls pass through to the
 * client. After Dispose, every one of these members and both message handlers throw
 * ObjectDisposedException.
 */
using System;
using System.Net;
using Tsg.IO;
using Tsg.Utilities;
using Tsg.Messaging;
using System.Threading;
using Tsg.Communications;

namespace TIPSSystem.DynamicData
{
    public class ddSocket : IDisposable, IDDProxy
    {
        // The TCP socket bound to the SimpleIps client port.
        ddSocketClient _client;
        IddConfig _config;
        bool _disposed;
        public int LineIndex { get; private set; }
        public ddSocket(string serverIpAddress, int lineIndex, IddConfig config)
        {
            _config = config;
            _client = new ddSocketClient(_config.PortAscii + lineIndex, serverIpAddress, _config);
            _client.ReceivedMessage += OnReceivedMessage;
            _client.SentMessage += OnSentMessage;
            _client.ReaderThreadPriority = ThreadPriority.AboveNormal;
            _client.WriterThreadPriority = ThreadPriority.AboveNormal;
            EventManager.Register(this);
            // The subscription covers every client, so OnClientDiconnected has to filter by
            // reference.
            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
            LineIndex = lineIndex;
        }

        public ddSocket(ddSocketClient client, IddConfig config)
        {
            _config = config;
            _client = client;
            _client.ReceivedMessage += OnReceivedMessage;
            _client.SentMessage += OnSentMessage;
            _client.ReaderThreadPriority = ThreadPriority.AboveNormal;
            _client.WriterThreadPriority = ThreadPriority.AboveNormal;
            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
            LineIndex = Port - _config.PortAscii;
        }

        ~ddSocket() { Dispose(false); }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Can run more than once; only the first run does anything. Called from the finalizer with
        /// disposing false, it just sets the flag and leaves the client alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                _client.ReceivedMessage -= OnReceivedMessage;
                _client.Dispose();
                EventManager.Unregister(this);
            }
            _disposed = true;
        }

        public bool Connect()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            
            // A client that is already connected is left as it is; the return value reports the
            // state after any attempt.
            if (!_client.IsConnected())
            {
                _client.Connect();
            }

            return _client.IsConnected();
        }


        public bool IsConnected()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            return _client.IsConnected();
        }
        public void OnReceivedMessage(object sender, EventArgs e)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            ddMessageEventArgs mea = e as ddMessageEventArgs;
            // Received and sent messages fire the same event type, so listeners cannot tell
            // direction from the event alone.
            EventManager.FireEvent(Guid.Empty, new ddEvent(mea.Command, this));
        }
        public void OnSentMessage(object sender, EventArgs e)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            ddMessageEventArgs mea = e as ddMessageEventArgs;
            EventManager.FireEvent(Guid.Empty, new ddEvent(mea.Command, this));
        }
        private void OnClientDiconnected(object eventData)
        {
            ClientDisconnectedEvent cde = (ClientDisconnectedEvent)eventData;
            // Reacts only when the disconnected client is this wrapper's own instance.
            if (cde.Client == _client)
            {
                _client.Disconnect(null);
            }
        }
        #region Information
        public IPEndPoint IPEndPoint
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }
                else
                {
                    return _client.RemoteEndPoint;
                }
            }
        }
        public Int32 Port
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }
                else
                {
                    return _client.ServerPortNumber;
                }
            }
        }
        public SimpleIps.ProtocolFormat Format
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }
                else
                {
                    // Always Xml; the value is fixed and does not depend on the client.
                    return SimpleIps.ProtocolFormat.Xml;
                }
            }
        }
        /// <summary>
        /// One MiB, 1,048,576 bytes.
        /// </summary>
        public int BufferSize { get { return 1024 * 1024; } }
        #endregion
        #region Transmit and receive

        /// <summary>
        /// Send a message.
        /// </summary>
        /// <param name="msg">
        /// The message to be sent.
        /// </param>
        public void SendMessage(IddCommand msg)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            _client.SendMessage(msg);
        }

        public bool SendMessageAndGetResponse(IddCommand msg, Int32 timeout, ddCommand responseId, out IddCommand responseMsg)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            // Stays null unless the client stores a reply through the ref argument; the return
            // value only says whether the client reported a matching reply.
            responseMsg = null;
            bool result = false;
            // The enum is cast to a byte, because the client matches replies by their one-byte id.
            if (_client.SendMessageAndGetResponse(msg, (byte)responseId, timeout, ref responseMsg))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Any reply with the Command_Acknowledge id counts as the acknowledgement; the reply
        /// itself is discarded.
        /// </summary>
        public bool SendMessageAndGetAck(IddCommand msg, Int32 timeout)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            bool result = false;
            IddCommand resp = null;
            if (_client.SendMessageAndGetResponse(msg, (byte)ddCommand.Command_Acknowledge, timeout, ref resp))
            {
                result = true;
            }
            return result;
        }
        #endregion
        public void Disconnect()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            // Passes null as the argument, as the disconnect handler does.
            _client.Disconnect(null);
        }
    }
}
