// Stand-in for the maker's framework (Tsg.Ports), which cannot be had: written from its callers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tsg.Utilities;

namespace Tsg.Ports
{
    /// <summary>
    /// TCP client port. After Connect a background thread reads the socket and raises
    /// ReceivedData with each chunk; a link closed or broken by the far end raises LostConnection,
    /// a local Close does not.
    /// </summary>
    public class TcpPort : Port
    {
        private IPAddress m_address;
        private int m_port;
        private Socket m_socket;
        private Thread m_receiveThread;
        private bool m_closing;

        public TcpPort(IPAddress address, int port)
        {
            m_address = address;
            m_port = port;
        }

        public override bool Connect(int timeout)
        {
            Close();
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult result = socket.BeginConnect(m_address, m_port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(timeout))
                {
                    socket.Close();
                    return false;
                }
                socket.EndConnect(result);
                socket.NoDelay = true;
            }
            catch (Exception e)
            {
                Logger.AddLog(LogType.Debug, "TcpPort", "Connect to {0}:{1} failed: {2}", m_address, m_port, e.Message);
                socket.Close();
                return false;
            }

            lock (this)
            {
                m_closing = false;
                m_socket = socket;
                m_receiveThread = new Thread(ReceiveThread);
                m_receiveThread.IsBackground = true;
                m_receiveThread.Name = "TcpPort_" + m_port;
                m_receiveThread.Start(socket);
            }
            return true;
        }

        public override bool Send(byte[] data, int length)
        {
            Socket socket = m_socket;
            if (socket == null)
            {
                return false;
            }
            try
            {
                int sent = 0;
                while (sent < length)
                {
                    sent += socket.Send(data, sent, length - sent, SocketFlags.None);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.AddLog(LogType.Debug, "TcpPort", "Send to {0}:{1} failed: {2}", m_address, m_port, e.Message);
                return false;
            }
        }

        public override void Close()
        {
            Socket socket;
            lock (this)
            {
                m_closing = true;
                socket = m_socket;
                m_socket = null;
            }
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // The link may already be down.
                }
                socket.Close();
            }
        }

        private void ReceiveThread(object state)
        {
            Socket socket = (Socket)state;
            byte[] buffer = new byte[65536];
            while (true)
            {
                int count;
                try
                {
                    count = socket.Receive(buffer);
                }
                catch (Exception)
                {
                    count = 0;
                }
                if (count <= 0)
                {
                    break;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                try
                {
                    OnReceivedData(data);
                }
                catch (Exception e)
                {
                    Logger.AddLog(e, "TcpPort", "ReceivedData handler failed");
                }
            }

            bool lost;
            lock (this)
            {
                lost = !m_closing && m_socket == socket;
                if (lost)
                {
                    m_socket = null;
                }
            }
            if (lost)
            {
                socket.Close();
                OnLostConnection();
            }
        }
    }
}
