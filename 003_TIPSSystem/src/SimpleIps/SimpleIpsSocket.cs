using System;
using System.Net;
using Tsg.Communications;
using Tsg.Messaging;
using System.Threading;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Implements Simple IPS over TCP/IP Sockets
    /// </summary>
    public class SimpleIpsSocket : IIpsProxy, IDisposable
    {
        #region Variables

        // The socket client that communicates with the server
        private SimpleIpsSocketClient _client;

        // the IPS configuration (we don't want to be dependent on a global variable)
        private ISimpleIpsConfig _config;

        // to prevent duplicate calls to Dispose
        private bool _disposed;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serverIpAddress">The server IP address</param>
        /// <param name="config">The configuration of this component</param>
        public SimpleIpsSocket(string serverIpAddress, ISimpleIpsConfig config)
        {
            this._config = config;

            // create the synchronous TCP/IP client
            this._client = new SimpleIpsSocketClient(serverIpAddress, this._config);
            this._client.ReceivedMessage += this.OnReceivedMessage;
            this._client.SentMessage += this.OnSentMessage;
            this._client.ReaderThreadPriority = ThreadPriority.Normal;
            this._client.WriterThreadPriority = ThreadPriority.Normal;

            // register events this object is interested in
            EventManager.Register(this);
            // A disconnect event is broadcast for every client. OnClientDiconnected acts only when
            // it names this instance's client.
            EventManager.Subscribe(Guid.Empty, typeof(Tsg.Communications.ClientDisconnectedEvent), this, this.OnClientDiconnected);
        }


        /// <summary>
        /// This constructor neither registers with EventManager nor subscribes to
        /// ClientDisconnectedEvent, so a client passed in here is not disconnected by that event.
        /// </summary>
        public SimpleIpsSocket(SimpleIpsSocketClient client, ISimpleIpsConfig config)
        {
            this._config = config;

            // use the given TCP/IP client
            this._client = client;
            this._client.ReceivedMessage += this.OnReceivedMessage;
            this._client.SentMessage += this.OnSentMessage;
            this._client.ReaderThreadPriority = ThreadPriority.Normal;
            this._client.WriterThreadPriority = ThreadPriority.Normal;
        }


        /// <summary>
        /// Destructor
        /// </summary>
        ~SimpleIpsSocket()
        {
            // Passes false so the client, which may already have been finalized, is not touched
            // from the finalizer.
            this.Dispose(false);
        }

        #region IDispose Members

        /// <summary>
        /// Disposed when the garbage collector is ready to clean up.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup is already done, so the finalizer is not needed for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by this object.
        /// </summary>
        /// <param name="disposing">True if calling directly from a Dispose method</param>
        protected virtual void Dispose(bool disposing)
        {
            // protect against multiple calls to Dispose
            if (this._disposed)
                return;

            // Other managed objects are released only on an explicit Dispose. During finalization
            // they may already be gone.
            if (disposing)
            {
                // release managed resources
                this._client.ReceivedMessage -= this.OnReceivedMessage;
                this._client.Dispose();

                EventManager.Unregister(this);
            }

            // Set on both paths, so later Dispose calls return at once and the public members
            // throw ObjectDisposedException.
            this._disposed = true;
        }

        #endregion

        /// <summary>
        /// Connects to the SIMPLE IPS System.
        /// </summary>
        public bool Connect()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            // Connects only when not already connected, so repeated calls do not reconnect. The
            // return value reports whether the client is connected afterwards.
            if (!this._client.IsConnected())
            {
                this._client.Connect();
            }

            return this._client.IsConnected();
        }

        /// <summary>
        /// Returns a flag determining if this client is connected to the service
        /// that is handling SIMPLE IPS events.
        /// </summary>
        /// <returns>True if connected</returns>
        public bool IsConnected()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            return this._client.IsConnected();
        }

        /// <summary>
        /// Handles the event raised when a message is received from the SIMPLE IPS
        /// service.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event parameters</param>
        public void OnReceivedMessage(object sender, EventArgs e)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            // The client must raise this with AsciiMessageEventArgs. Any other argument type
            // leaves ev null and ev.Command throws.
            AsciiMessageEventArgs ev = e as AsciiMessageEventArgs;

            // inform all other interested parties of the event
            EventManager.FireEvent(Guid.Empty, new SimpleIpsEvent(ev.Command, this));
        }

        /// <summary>
        /// Handles the event raised when a message is sent to the SIMPLE IPS
        /// service.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event parameters</param>
        public void OnSentMessage(object sender, EventArgs e)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            // Sent messages are published as the same SimpleIpsEvent type as received ones, so
            // subscribers cannot tell direction from the type alone.
            AsciiMessageEventArgs ev = e as AsciiMessageEventArgs;

            // inform all other interested parties of the event
            EventManager.FireEvent(Guid.Empty, new SimpleIpsEvent(ev.Command, this));
        }

        /// <summary>
        /// Handles the event raised when another client disconnects
        /// </summary>
        /// <param name="eventData">Event parameters</param>
        private void OnClientDiconnected(object eventData)
        {
            // only handle the disconnect of our own client
            ClientDisconnectedEvent ev = (ClientDisconnectedEvent)eventData;
            // Compared by reference, so only this instance's own client is acted on.
            if (ev.Client == this._client)
            {
                // disconnect our client and wait for another connection
                this._client.Disconnect(null);
            }
        }

        /// <summary>
        /// Returns the port number that is being used for SIMPLE IPS ASCII messaging.
        /// </summary>
        public int Port
        {
            get
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                // The port comes from the client, not from the configuration.
                return this._client.ServerPortNumber;
            }
        }

        /// <summary>
        /// Returns the format that this message uses (i.e. Xml)
        /// </summary>
        public ProtocolFormat Format
        {
            get
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return ProtocolFormat.Xml;
            }
        }

        /// <summary>
        /// Returns the size of the receive buffer on the TCP/IP socket that handles
        /// Simple IPS Ascci messages.
        /// </summary>
        public int BufferSize { get { return (1024 * 1024); } }

        #region SendMessageMethods
        /// <summary>
        /// Sends a fully populated SIMPLE IPS command object to the server
        /// </summary>
        /// <param name="endPoint">Not used. Present for compatibility with TIPSSystem IPS interface.</param>
        /// <param name="msg">The SIMPLE IPS message to send</param>
        public void SendMessage(IPEndPoint endPoint, ISimpleIpsCommand msg)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            _client.SendMessage(msg);
        }

        /// <summary>
        /// Sends a fully populated SIMPLE IPS command object to the server
        /// and waits for the response message specified in the responseId parameter to
        /// be received within the timeout. If no response is received
        /// before timeout a null will be returned in the responseMsg parameter. Note that
        /// there can only be one "special" response occurring at any given time for a
        /// a specific endpoint/IP Address pair.
        /// </summary>
        /// <param name="endPoint">Not used. Present for compatibility with TIPSSystem IPS interface.</param>
        /// <param name="msg">The SIMPLE IPS message to send</param>
        /// <param name="timeout">How long to wait for the response, in milliseconds</param>
        /// <param name="responseId">The message ID of the response the caller is waiting for</param>
        /// <param name="responseMsg">This will hold the response for the caller after the method returns</param>
        public bool SendMessageAndGetResponse(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout, SimpleIpsCommand responseId, out ISimpleIpsCommand responseMsg)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            responseMsg = null;
            bool bResult = false;
            // responseMsg starts as null, so false normally comes with a null response.
            if (_client.SendMessageAndGetResponse(msg, (byte)responseId, timeout, ref responseMsg))
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Sends a fully populated SIMPLE IPS command object to the server
        /// and waits for an ACK message to be received in the specific timeout amount
        /// of time. If no ACK is received before timeout, false is returned.
        /// </summary>
        /// <param name="endPoint">Not used. Present for compatibility with TIPSSystem IPS interface.</param>
        /// <param name="msg">The SIMPLE IPS message to send</param>
        /// <param name="timeout">The number of milliseconds to wait for an ACK message to be received</param>
        public bool SendMessageAndGetAck(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }

            bool bResult = false; ISimpleIpsCommand responseMsg = null;
            // The ACK is awaited as an ordinary response with the Ack ID. This method does no GUID
            // check of its own.
            if (_client.SendMessageAndGetResponse(msg, (byte)SimpleIpsCommand.Ack, timeout, ref responseMsg))
            {
                bResult = true;
            }
            return bResult;
        }
        #endregion
        public void Disconnect()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }
            this._client.Disconnect(null);
        }
    }
}
