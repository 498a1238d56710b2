using System;
using System.IO;
using System.Net;
using System.Threading;
using Tsg.Ports;
using Tsg.IO;
using Tsg.Utilities;
using Tsg.Messaging;



namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Implements Simple IPS over a UDP Port
    /// </summary>
    public class IpsProxy : IIpsProxy
    {
        #region Variables
        // the singleton instance of the IpsProxy (since clients share resources)
        private static IpsProxy _instance;

        // the IPS configuration (we don't want to be dependent on a global variable)
        private ISimpleIpsConfig  _config;

        // the UDP port used to send Simple IPS messages
        private UdpPort _udpPort;

        // Special event to handle listening for a specific response to a message
        private AutoResetEvent _receivedResponseEvent;

        // Signal raised when an ACK message is received
        private AutoResetEvent _receivedAckEvent;

        // Whether or not we are actively waiting for a particular response ID
        private bool m_waitingForResponse;

        // ID number used to determine when a response is coming back that we are actively waiting for
        private int m_responseMessageId;

        // Address and Port of response message's source
        private IPEndPoint m_responseEndPoint;

        // Response message, if present
        private ISimpleIpsCommand m_responseMsg;
        
        // Guid in the ack message received
        private Guid _ackGuid;
        #endregion

        /// <summary>
        /// Creates the singleton instance of the IpsProxy
        /// </summary>
        /// <param name="config">Interface config</param>
        public static void CreateInstance(ISimpleIpsConfig config)
        {
            // Each call replaces the shared instance. Current returns null until this has run at
            // least once.
            _instance = new IpsProxy(config);
        }

        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        public static IpsProxy Current { get { return _instance; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config">Interface config</param>
        private IpsProxy(ISimpleIpsConfig config)
        {
            // Only the configuration is stored here. The UDP port and both wait events are created
            // in Startup, so every send method needs Startup to have run first.
            _config = config;
        }
        
        /// <summary>
        /// Event handler that gets called anytime the UDP port receives data
        /// </summary>
        /// <param name="data">Data sent across UDP port. Passed by value to ensure data integrity</param>
        /// <param name="remoteEndPoint">The IP Address and Port information of the device that sent the data</param>
        private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
        {
            // Packet layout read below: one protocol byte, one command byte, the message GUID,
            // then the command-specific body that msg.Read consumes.
            MemoryStream memStream = new MemoryStream(data);
            TsgBinaryReader reader = new TsgBinaryReader(memStream, false);
            try
            {
                // read the protocol header, if not valid then throw exception
                uint msgProtocolId = reader.ReadByte();
                // A packet whose first byte is not 2 is dropped without an event or an ACK.
                if (msgProtocolId == 2)
                {
                    // read the messageID
                    SimpleIpsCommand cmdType = (SimpleIpsCommand)reader.ReadByte();
                    Guid guid = reader.ReadGuid();
                    
                    // instantiate a new instance of a SIMPLE IPS message of the specified type
                    ISimpleIpsCommand msg = SimpleIpsCommandFactory.Create(cmdType, guid);

                    // read the protocol message into the new message instance
                    msg.Read(reader);

                    // capture the sender information
                    msg.Source = remoteEndPoint;

                    // fire a "received packet" event for all event subscribers
                    EventManager.FireEvent(Guid.Empty, new SimpleIpsEvent(msg, this));

                    // directors will automatically send an ACK for each command received
                    if(msg.MessageID == (byte)SimpleIpsCommand.Ack)
                    {
                        // The acknowledged GUID is stored before the signal so that
                        // SendMessageAndGetAck, once woken, compares against this packet's value.
                        // The cast relies on the factory returning an AckCmd for the Ack ID.
                        _ackGuid = (msg as AckCmd).AcknowledgedGuid;
                        _receivedAckEvent.Set();
                    }
                    else
                    {
                        // Send ACK back if the message is not ACK message
                        this.SendAchnowledge(msg);
                    }

                    // Check for special response which will cause an immediate signal to SendMessageAndGetResponse
                    if ((m_waitingForResponse) && (msg is IFromDirector) && (msg.MessageID == m_responseMessageId) && (msg.Source.Address.ToString() == m_responseEndPoint.Address.ToString()))
                    {
                        // The reply is stored before Set so the waiting caller finds it on waking.
                        // Only IFromDirector messages qualify. Addresses are compared as strings
                        // and the port is ignored, so a reply from any port on that host matches.
                        m_responseMsg = msg;
                        _receivedResponseEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from parsing, the event fire or the ACK send is shown to the user
                // and not rethrown, and the packet is dropped.
                TSGCompact.UI.CE.CustomMessageBox.Show(e.Message);
            }
            finally
            {
                // Both are closed whether or not parsing succeeded.
                memStream.Close();
                reader.Close();
            }
        }

        /// <summary>
        /// Each received non-ACK message is answered with an ACK that has a fresh GUID of its own
        /// and carries the incoming GUID and name. It is sent to the sender's endpoint. ACKs are
        /// never acknowledged, so two peers do not trade ACKs endlessly.
        /// </summary>
        private void SendAchnowledge(ISimpleIpsCommand msg)
        {
            AckCmd ack = new AckCmd(System.Guid.NewGuid(), msg.Guid, msg.Name);
            SendMessage(msg.Source, ack);
        }

        /// <summary>
        /// Called to startup tasks required for this adapter. This is called before
        /// any other methods are called in this interface. Failure to initialize correctly
        /// will result in a termination of this interface
        /// </summary>
        public void Startup()
        {
            // Clears any response wait left from an earlier run so stale criteria cannot match new
            // traffic.
            m_waitingForResponse = false;
            m_responseMessageId = 0;
            m_responseEndPoint = null;
            m_responseMsg = null;

            // start listening for packets coming in
            _udpPort = new UdpPort(_config.PortBinary);
            _udpPort.ReceivedData += OnUdpPortReceivedData;
            _receivedResponseEvent = new AutoResetEvent(false);
            _receivedAckEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Called to shutdown this instance. After this is called this, instance
        /// will not be called again. It is then up to the implementor to clean
        /// up resources to ensure graceful process termination.
        /// </summary>
        public void Shutdown()
        {
            Logger.AddLog(LogType.Verbose, "IpsProxy", "Shutdown started.");

            // Each resource is null-checked, so this can be called even if Startup never ran.
            if (_udpPort != null)
            {
                _udpPort.Dispose();
            }

            if (_receivedResponseEvent != null)
            {
                // The send-and-wait methods need these events, so they cannot be used after
                // Shutdown without another Startup.
                _receivedResponseEvent.Close();
                _receivedResponseEvent = null;
            }

            if (_receivedAckEvent != null)
            {
                _receivedAckEvent.Close();
                _receivedAckEvent = null;
            }

            Logger.AddLog(LogType.Verbose, "IpsProxy", "Shutdown done.");
        }

        /// <summary>
        /// Retruns the System.Type of the SIMPLE IPS Adapter
        /// </summary>
        public Type HandlerType { get { return GetType(); } }

        /// <summary>
        /// Returns the port number for UDP port 4864 for SIMPLE IPS binary messages
        /// </summary>
        public int Port { get { return _config.PortBinary; } }

        /// <summary>
        /// Returns the format that this message uses (i.e. Binary)
        /// </summary>
        public ProtocolFormat Format { get { return ProtocolFormat.Binary; } }

        /// <summary>
        /// Returns the size of the receive buffer on the UDP port 4864 to 8192 bytes -
        /// this is a little larger than what you'd typically expect and was a necessary size
        /// to communicate the Tag List Frame/Plate Reports
        /// </summary>
        public int BufferSize { get { return 8192; } }

        /// <summary>
        /// Sends a fully populated SIMPLE IPS command object to the specified endpoint
        /// </summary>
        /// <param name="ep">The destination port/IP Address</param>
        /// <param name="msg">The SIMPLE IPS message to send</param>
        public void SendMessage(IPEndPoint ep, ISimpleIpsCommand msg)
        {
            // build the bytes for the message
            byte[] buf = msg.BuildMessage();

            // ensure that the UDP port is running before appending data to it's send queue
            if (!_udpPort.Running)
            {
                // A stopped port is replaced by a new one on the same configured port, and the
                // handler is re-attached. A send after a port failure therefore also restarts
                // listening.
                _udpPort.Dispose();

                _udpPort = new UdpPort(_config.PortBinary);
                _udpPort.ReceivedData += OnUdpPortReceivedData;

                // Clears any signal left by the old port so a waiter does not take it as a reply
                // to this message.
                _receivedResponseEvent.Reset();
                _receivedAckEvent.Reset();
            }

            // send the message on the UDP port
            _udpPort.Send(buf, ep);

            // fire an event indicating that we've sent a packet
            EventManager.FireEvent(Guid.Empty, new SimpleIpsEvent(msg, this));
        }

        /// <summary>
        /// Sends a fully populated SIMPLE IPS command object to the specified endpoint
        /// and waits for an ACK message to be received in the specific timeout amount
        /// of time. If no matching ACK is received before timeout, false is returned.
        /// </summary>
        /// <param name="endPoint">The destination port/IP Address</param>
        /// <param name="msg">The SIMPLE IPS message to send</param>
        /// <param name="timeout">The number of milliseconds to wait for an ACK message to be received</param>
        public bool SendMessageAndGetAck(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout)
        {
            // True only when an ACK arrives within the timeout and acknowledges this message's
            // GUID. An ACK for another message also ends the wait and yields false, with no retry.
            bool ret = false;

            // The lock covers the reset, the send, the wait and the check, because all callers
            // share one _ackGuid and one event.
            lock (this)
            {
                // Cleared and reset before sending, so an ACK for an earlier message that arrived
                // before this call does not count.
                _ackGuid = System.Guid.Empty;
                _receivedAckEvent.Reset();
                this.SendMessage(endPoint, msg);

                // The timeout is in milliseconds. Timeout.Infinite (-1) waits without limit.
                if(_receivedAckEvent.WaitOne(timeout, false))
                {
                    if (_ackGuid == msg.Guid)
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Sends a fully populated SIMPLE IPS command object to the specified endpoint
        /// and waits for the response message specified in the responseId parameter to
        /// be received in the specific timeout amount of time. If no response is received
        /// before timeout a null will be returned in the responseMsg parameter. Note that
        /// there can only be one "special" response occurring at any given time for a
        /// a specific endpoint/IP Address pair.
        /// </summary>
        /// <param name="endPoint">The destination port/IP Address</param>
        /// <param name="msg">The SIMPLE IPS message to send</param>
        /// <param name="timeout">The number of milliseconds to wait for an ACK message to be received</param>
        /// <param name="responseId">The message ID of the response the caller is waiting for</param>
        /// <param name="responseMsg">This will hold the response for the caller after the method returns</param>
        public bool SendMessageAndGetResponse(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout, SimpleIpsCommand responseId, out ISimpleIpsCommand responseMsg)
        {
            // Only one response wait is tracked at a time, so a second call waits for the first
            // to end before it sets the expected ID and endpoint.
            bool ret = false;

            lock (this)
            {
                // required since SimpleIpsCommand cannot be casted to int when used for the template argument
                m_responseMessageId = (byte)responseId;
                m_responseEndPoint = endPoint;
                m_responseMsg = null;
                // The flag is set before sending so a reply that arrives immediately is not
                // missed.
                m_waitingForResponse = true;
                _receivedResponseEvent.Reset();

                // send the message and wait until the AutoResetEvent fires when the actual response is received
                this.SendMessage(endPoint, msg);

                if (_receivedResponseEvent.WaitOne(timeout, false))
                {
                    responseMsg = m_responseMsg;
                    ret = true;
                }
                else
                {
                    responseMsg = null;
                }

                // Cleared after the wait in both outcomes, so later packets stop matching until the
                // next call.
                m_responseMsg = null;
                m_waitingForResponse = false;
            }

            return ret;
        }
        #region IIpsProxy Members

        /// <summary>
        /// UDP has no connection, so there is nothing to close, and IsConnected always reports
        /// true.
        /// </summary>
        public void Disconnect()
        {
            // Do nothing
        }

        public bool IsConnected()
        {
            // Do nothing
            return true;
        }

        #endregion
    }
}
