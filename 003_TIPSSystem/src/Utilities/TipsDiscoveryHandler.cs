using System;
using System.Net.Sockets;
using System.IO;
using System.Net;
using Tsg.IO;
using Tsg.Ports;
using Tsg.Discovery;
using Tsg.Messaging;
using TIPSSystem.Hardware;
using TSGCompact.UI.CE;

namespace TIPSSystem.Utilities
{
    /// <summary>
    /// Every message is TIPS_MESSAGE_HEADER, then an Int32 message id, then an optional payload
    /// that depends on the id.
    /// </summary>
    public class TipsDiscoveryHandler : IDiscoveryHandler
    {
        /// <summary>
        /// A received packet whose first UInt32 differs from this value is ignored.
        /// </summary>
        const uint TIPS_MESSAGE_HEADER = 0xABCDDCBA;
        const Int32 TSG_BROADCAST_PORT = 4608;

        /// <summary>
        /// Only these five ids are handled on receipt; any other id is dropped without notice.
        /// </summary>
        const Int32 GET_DEVICE_INFO = 1001;
        const Int32 SEND_DEVICE_INFO = 1002;
        const Int32 FLASH_DEVICE = 1003;
        const Int32 GET_LOADED_JOBS = 1005;
        const Int32 SEND_LOADED_JOBS = 1006;

        /// <summary>
        /// Startup must run before Discover or SendMessage, which use m_udpPort without a null
        /// check.
        /// </summary>
        public TipsDiscoveryHandler()
        {
            m_udpPort = null;
            m_endPoint = null;
        }

        /// <summary>
        /// Handle broadcasts from other clients.
        /// </summary>
        private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
        {
            MemoryStream ms = new MemoryStream(data);
            TsgBinaryReader tbr = new TsgBinaryReader(ms, false);

            // A short or malformed packet throws inside the reads; the catch shows it in a message
            // box, so it never leaves the handler.
            try
            {
                uint messageHeader = tbr.ReadUInt32();

                if (messageHeader == TIPS_MESSAGE_HEADER)
                {
                    // read message id
                    Int32 messageId = tbr.ReadInt32();

                    switch (messageId)
                    {
                        case GET_DEVICE_INFO:
                            {
                                // respond back with device's key information
                                EthernetDevice device = BuildLocalDevice();
                                byte[] msg = BuildMessage(SEND_DEVICE_INFO, device);
                                // The reply goes to the broadcast endpoint set in Startup, not to
                                // remoteEndPoint, so every listener on the port receives it.
                                m_udpPort.Send(msg, m_endPoint);
                            }
                            break;

                        case SEND_DEVICE_INFO:
                            {
                                EthernetDevice device = new EthernetDevice();
                                device.Read(tbr);

                                // The event is null when nobody has subscribed.
                                if (DiscoveredNewDevice != null)
                                    DiscoveredNewDevice(device);
                            }
                            break;

                        case FLASH_DEVICE:
                            {
                                Tsg.Discovery.DiscoveryMessages.FlashDevice fd = new Tsg.Discovery.DiscoveryMessages.FlashDevice();
                                fd.Read(tbr);

                                // Send an event with this information assuming the remote endpoint
                                // is derived from the MessageEvent, this allows the system to send back
                                // the response if they choose to
                                EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(FLASH_DEVICE, fd, remoteEndPoint));
                            }
                            break;

                        case GET_LOADED_JOBS :
                            {
                                Tsg.Discovery.DiscoveryMessages.GetLoadedJobsList gl = new Tsg.Discovery.DiscoveryMessages.GetLoadedJobsList();
                                gl.Read(tbr);

                                // Send an event with this information assuming the remote endpoint
                                // is derived from the MessageEvent, this allows the system to send back
                                // the response if they choose to
                                EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(GET_LOADED_JOBS, gl, remoteEndPoint));
                            }
                            break;

                        case SEND_LOADED_JOBS:
                            {
                                Tsg.Discovery.DiscoveryMessages.GetLoadedJobsListResponse jl = new Tsg.Discovery.DiscoveryMessages.GetLoadedJobsListResponse();
                                jl.Read(tbr);
                                
                                // Send an event with this information assuming the remote endpoint
                                // is derived from the MessageEvent, this allows the system to send back
                                // the response if they choose to
                                EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(SEND_LOADED_JOBS, jl, remoteEndPoint));
                            }
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                CustomMessageBox.Show(exception.Message);
            }
            finally
            {
                // Both streams are closed in the finally block, whether the switch completed or
                // threw.
                ms.Close();
                tbr.Close();
            }
        }

        private byte[] BuildMessage(int messageId, object data)
        {
            MemoryStream ms = new MemoryStream();
            TsgBinaryWriter writer = new TsgBinaryWriter(ms, false);

            // write the common part for all messages
            writer.Write(TIPS_MESSAGE_HEADER);
            writer.Write(messageId);

            // write the extra information if necessary based on the message id
            if (data != null && data is IBinaryReadWrite)
                ((IBinaryReadWrite)data).Write(writer);

            ms.Close();
            writer.Close();

            // MemoryStream.ToArray still returns the written bytes after the stream is closed.
            return ms.ToArray();
        }

        /// <summary>
        /// Without a current controller and configuration, only the information from
        /// SetLocalDeviceInfo is returned.
        /// </summary>
        private EthernetDevice BuildLocalDevice()
        {
            EthernetDevice ed = new EthernetDevice();
            ed.SetLocalDeviceInfo();

            // Build a system from the TIPS controller
            if ((TipsController.Current != null) && (TipsController.Current.Configuration != null))
            {
                ed.Name = TipsController.Current.Configuration.Name;
                ed.HandlerType = HandlerType.ToString();

                // Use the configuration guid
                ed.DeviceId = TipsController.Current.Configuration.Guid;

                // Every print controller of every line becomes a child device, built from its
                // configured addresses.
                foreach (TIPSSystem.Configuration.LineConfig lc in TipsController.Current.Configuration.LineConfigs)
                {
                    foreach (TIPSSystem.Configuration.PrintControllerConfig pcc in lc.PrintControllerConfigs)
                    {
                        EthernetDevice pcdevinfo = new EthernetDevice(pcc.Guid, pcc.MACAddress, pcc.IPAddress, pcc.IPMask, pcc.IPGateway);
                        pcdevinfo.Name = pcc.Name;
                        pcdevinfo.HandlerType = HandlerType.ToString();

                        // Copy OS level platform information
                        pcdevinfo.Platform = ed.Platform;

                        ed.ChildDevices.Add(pcdevinfo);
                    }
                }
            }

            return ed;
        }

        public void Startup()
        {
            // create a udp port
            m_udpPort = new UdpPort(TSG_BROADCAST_PORT);
            // The handler is attached here; packets arriving after this point are parsed.
            m_udpPort.ReceivedData += new UdpPort.ReceivedDataHandler(OnUdpPortReceivedData);

            // setup the endpoint for the broadcast port and port
            // and broadcast the packet
            m_endPoint = new IPEndPoint(IPAddress.Broadcast, TSG_BROADCAST_PORT);
        }

        public void Discover()
        {
            // broadcast a message asking for all available devices
            byte[] msg = BuildMessage(GET_DEVICE_INFO, null);
            m_udpPort.Send(msg, m_endPoint);
        }

        public void Shutdown()
        {
            // Does nothing if Startup was never called.
            if (m_udpPort != null)
                m_udpPort.Dispose();
        }

        #region Members
        UdpPort m_udpPort;
        IPEndPoint m_endPoint;
        #endregion
        #region Properties
        /// <summary>
        /// Handle derived from this class type.
        /// </summary>
        public Type HandlerType
        {
            get
            {
                // Returns the runtime type, so a derived handler reports its own type in
                // HandlerType strings.
                return GetType();
            }
        }
        #endregion
        #region Events
        public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;
        #endregion

        /// <summary>
        /// Send a message directly to the provided endpoint.  This is a helper 
        /// method for the tester so it can send destination based information.
        /// </summary>
        public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
        {
            byte[] msg = BuildMessage(messageId, message);
            // Same port as the broadcasts, but sent only to the given address.
            IPEndPoint endPoint = new IPEndPoint(ipAddress, TSG_BROADCAST_PORT);
            m_udpPort.Send(msg, endPoint);
        }
    }
}
