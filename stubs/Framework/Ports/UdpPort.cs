// Stand-in for the maker's framework (Tsg.Ports), which cannot be had: written from its callers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tsg.Utilities;

namespace Tsg.Ports
{
    /// <summary>
    /// UDP port bound on all interfaces (address reuse and broadcast allowed). A background thread
    /// raises ReceivedData for each datagram until Close or Dispose.
    /// </summary>
    public class UdpPort : IDisposable
    {
        public delegate void ReceivedDataHandler(byte[] data, IPEndPoint remoteEndPoint);

        public event ReceivedDataHandler ReceivedData;

        private Socket m_socket;
        private int m_port;
        private volatile bool m_running;

        public UdpPort(int port)
        {
            m_port = port;
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_socket.EnableBroadcast = true;
            m_socket.Bind(new IPEndPoint(IPAddress.Any, port));
            m_running = true;

            Thread thread = new Thread(ReceiveThread);
            thread.IsBackground = true;
            thread.Name = "UdpPort_" + port;
            thread.Start();
        }

        /// <summary>
        /// True until the port is closed or its socket fails.
        /// </summary>
        public bool Running
        {
            get { return m_running; }
        }

        /// <summary>
        /// Sends one datagram. A failure is logged, not thrown.
        /// </summary>
        public void Send(byte[] data, IPEndPoint endPoint)
        {
            try
            {
                m_socket.SendTo(data, endPoint);
            }
            catch (Exception e)
            {
                Logger.AddLog(LogType.Error, "UdpPort", "Send to {0} failed: {1}", endPoint, e.Message);
            }
        }

        public void Close()
        {
            m_running = false;
            m_socket.Close();
        }

        public void Dispose()
        {
            Close();
        }

        private void ReceiveThread()
        {
            byte[] buffer = new byte[65536];
            while (m_running)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = m_socket.ReceiveFrom(buffer, ref remote);
                }
                catch (Exception e)
                {
                    if (m_running)
                    {
                        Logger.AddLog(LogType.Error, "UdpPort", "Port {0} stopped: {1}", m_port, e.Message);
                    }
                    break;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                ReceivedDataHandler handler = ReceivedData;
                if (handler != null)
                {
                    try
                    {
                        handler(data, (IPEndPoint)remote);
                    }
                    catch (Exception e)
                    {
                        Logger.AddLog(e, "UdpPort", "ReceivedData handler failed");
                    }
                }
            }
            m_running = false;
        }
    }
}
