// Stand-in for the maker's framework (Tsg.Ports), which cannot be had: written from its callers.
namespace Tsg.Ports
{
    /// <summary>
    /// A connected byte stream. Received bytes and a lost link are reported by events, raised on
    /// the port's own receive thread.
    /// </summary>
    public abstract class Port
    {
        public delegate void ReceivedDataHandler(byte[] data);
        public delegate void LostConnectionHandler();

        public event ReceivedDataHandler ReceivedData;
        public event LostConnectionHandler LostConnection;

        /// <summary>
        /// Returns false when no link is made within timeout milliseconds.
        /// </summary>
        public abstract bool Connect(int timeout);

        /// <summary>
        /// Sends the first length bytes; false when the link fails or is not open.
        /// </summary>
        public abstract bool Send(byte[] data, int length);

        public abstract void Close();

        public bool Send(byte[] data)
        {
            return Send(data, data.Length);
        }

        protected void OnReceivedData(byte[] data)
        {
            ReceivedDataHandler handler = ReceivedData;
            if (handler != null)
            {
                handler(data);
            }
        }

        protected void OnLostConnection()
        {
            LostConnectionHandler handler = LostConnection;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
