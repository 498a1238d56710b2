using Tsg.IO;

namespace V4Communications
{
    /// <summary>
    /// One queued imager command: its id, an optional serialized body and an optional raw buffer
    /// sent after the body. ResponseCommandId is 0 unless SetResponseInfo asks the queue thread
    /// to wait for a reply after the ACK.
    /// </summary>
    internal class Message
    {
        private int m_commandId;
        private IBinaryReadWrite m_data;
        private byte[] m_dataBuffer;
        private int m_responseCommandId;
        private int m_responseTimeout;

        public int CommandId
        {
            get { return m_commandId; }
        }

        public IBinaryReadWrite Data
        {
            get { return m_data; }
        }

        public byte[] DataBuffer
        {
            get { return m_dataBuffer; }
        }

        public int ResponseCommandId
        {
            get { return m_responseCommandId; }
        }

        public int ResponseTimeout
        {
            get { return m_responseTimeout; }
        }

        public Message(byte commandId)
            : this(commandId, null, null)
        {
        }

        public Message(byte commandId, IBinaryReadWrite data)
            : this(commandId, data, null)
        {
        }

        public Message(byte commandId, IBinaryReadWrite data, byte[] dataBuffer)
        {
            m_commandId = commandId;
            m_data = data;
            m_dataBuffer = dataBuffer;
            m_responseCommandId = 0;
            m_responseTimeout = 0;
        }

        /// <summary>
        /// timeout is in milliseconds.
        /// </summary>
        public void SetResponseInfo(byte responseCommandId, int timeout)
        {
            m_responseCommandId = responseCommandId;
            m_responseTimeout = timeout;
        }
    }
}
