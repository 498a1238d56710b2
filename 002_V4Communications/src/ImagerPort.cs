/*
 * Frames messages for an imager over a Port and rebuilds incoming frames from the raw byte stream.
 * Outgoing messages are built whole (header, serialized Data, raw DataBuffer, ETX footer). When
 * Data implements ILongMessageBuilder, they are instead streamed as a header, chunks of at most
 * 4096 bytes and a footer. Incoming bytes drive a state machine in Port_ReceivedData: it fills a
 * reused header buffer and parses it, then collects the body either whole or, for IDs V4Messages
 * reports as long, in chunks that are each raised through ReceivedMessage. Both send paths share
 * one sequence counter, and a failed send or a port-level loss raises LostConnection.
 */
using System;
using System.Linq;
using Tsg.Ports;
using System.Net.Sockets;
using System.IO;
using Tsg.Utilities;
using Tsg.IO;

namespace V4Communications
{
    internal class ImagerPort
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        /// <summary>
        /// Ordinary (non-long) payloads larger than this (1 MiB) are not stored; their bytes are
        /// counted and dropped.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 1048576;
        /// <summary>
        /// Chunk size used both for receive buffers of long messages and for the scratch buffer
        /// filled when sending them.
        /// </summary>
        private const int LONG_MESSAGE_BUFFER_SIZE = 4096;

        internal delegate void LostConnectionHandler();
        internal delegate void ReceivedMessageHandler(int commandId, byte[] data, int partialMessageSequenceNumber, bool endPartialMessage);

        internal event LostConnectionHandler LostConnection;
        internal event ReceivedMessageHandler ReceivedMessage;

        private Port m_port;

        /// <summary>
        /// Header of the frame whose body is being received; its messageID is used for every
        /// notification of that frame.
        /// </summary>
        private V4Messages.Header m_currentHeader;

        /// <summary>
        /// Shared by both send paths; a byte, so in the default unchecked context it wraps from 255
        /// to 0.
        /// </summary>
        private byte m_sequenceNumber;

        private bool m_readingHeader;

        /// <summary>
        /// Number of bytes expected after the header, including the trailing ETX, so the payload is
        /// one byte shorter.
        /// </summary>
        private int m_dataSize;

        private byte[] m_headerBuffer;
        private int m_headerBufferPos;

        private byte[] m_dataBuffer;
        /// <summary>
        /// Counts every body byte received, including bytes not stored because the buffer is null
        /// or too small; frame completion is judged by this count.
        /// </summary>
        private int m_dataBufferPos;

        private bool m_readingPartialMessage;
        /// <summary>
        /// One-based chunk number reported with each long-message notification.
        /// </summary>
        private int m_partialMessageSequenceNumber;
        /// <summary>
        /// Write position within the current chunk buffer, reset to 0 each time a chunk is raised.
        /// </summary>
        private int m_partialMessageDataBufferPos;
        
        public ImagerPort(Port port)
        {
            m_port = port;
            m_port.ReceivedData += new Port.ReceivedDataHandler(Port_ReceivedData);
            m_port.LostConnection += new Port.LostConnectionHandler(Port_LostConnection);

            // Allocated once and reused for every frame; only its fill position is reset between
            // frames.
            m_headerBuffer = new byte[V4Messages.Header.Size];
            m_headerBufferPos = 0;

            m_dataBuffer = null;
            m_dataBufferPos = 0;

            m_sequenceNumber = 0;

            // The constructor starts in the waiting-for-header state, the same state restored
            // after each frame ends.
            ResetState();
        }

        /// <summary>
        /// Called after each frame is delivered or rejected, so the next byte is treated as the
        /// first byte of a new header.
        /// </summary>
        private void ResetState()
        {
            m_readingHeader = true;
            m_headerBufferPos = 0;
            m_dataBuffer = null;
            m_dataBufferPos = 0;
            m_dataSize = 0;
            
            m_readingPartialMessage = false;
            m_partialMessageSequenceNumber = 0;
            m_partialMessageDataBufferPos = 0;
        }

        /// <summary>
        /// Serializes a message part through TsgBinaryWriter into memory and returns the bytes.
        /// </summary>
        private byte[] CreateArray(IBinaryReadWrite msg)
        {
            MemoryStream ms = new MemoryStream();
            TsgBinaryWriter writer = new TsgBinaryWriter(ms, true);
            msg.Write(writer);
            ms.Close();
            writer.Close();

            // MemoryStream.ToArray still returns the contents after the stream is closed.
            return ms.ToArray();
        }

        /// <summary>
        /// Layout is header | serialized Data | raw DataBuffer | footer; either body part may be
        /// absent, giving a header-and-footer-only frame.
        /// </summary>
        private byte[] BuildMessageBuffer(Message msg)
        {
            int totalLength;

            int dataLength = 0;
            int bufferLength = 0;
            byte[] headerArray = null;
            byte[] dataArray = null;
            byte[] footerArray = null;

            if(msg.Data != null)
            {
                dataArray = CreateArray(msg.Data);
                dataLength = dataArray.Length;
            }

            if(msg.DataBuffer != null)
            {
                bufferLength = msg.DataBuffer.Length;
            }
            
            totalLength = V4Messages.Header.Size + dataLength + bufferLength + V4Messages.Footer.Size;

            V4Messages.Header header = new V4Messages.Header();
            header.stx = STX;
            // The length field counts everything except the first 5 bytes of the frame.
            header.numBytesToFollow = (uint)(totalLength - 5);
            header.checksum = 0;
            // Left 0 here; Send patches the sequence byte into the finished buffer.
            header.receiveSequenceNum = 0;
            header.messageID = (byte)msg.CommandId;
            headerArray = CreateArray(header);

            V4Messages.Footer footer = new V4Messages.Footer();
            footer.etx = ETX;
            footerArray = CreateArray(footer);

            byte[] buffer = new byte[totalLength];

            Array.Copy(headerArray, 0, buffer, 0, headerArray.Length);
            if(dataLength > 0)
            {
                Array.Copy(dataArray, 0, buffer, headerArray.Length, dataLength);
            }

            if(bufferLength > 0)
            {
                Array.Copy(msg.DataBuffer, 0, buffer, headerArray.Length + dataLength, bufferLength);
            }

            Array.Copy(footerArray, 0, buffer, headerArray.Length + dataLength + bufferLength, footerArray.Length);

            return buffer;
        }

        /// <summary>
        /// Builds only the header; its length field covers dataLength bytes that the builder has
        /// not yet produced, so the chunks sent afterwards must total exactly dataLength.
        /// </summary>
        private byte[] BuildHeaderForLongMessage(Message msg, int dataLength)
        {
            int totalLength = V4Messages.Header.Size + dataLength + V4Messages.Footer.Size;

            V4Messages.Header header = new V4Messages.Header();
            header.stx = STX;
            header.numBytesToFollow = (uint)totalLength - 5;
            header.checksum = 0;
            // Unlike the short path, the sequence number goes straight into the header field.
            header.receiveSequenceNum = ++m_sequenceNumber;
            header.messageID = (byte)msg.CommandId;
            Logger.AddLog(LogType.Debug, "ImagerPort", "Building long message header. MessageId=0x{0:x}, numBytesToFollow={1}, dataLength={2}", header.messageID, header.numBytesToFollow, dataLength);
            return CreateArray(header);
        }

        /// <summary>
        /// Processes bytes one at a time, so a header or body may be split across any number of
        /// ReceivedData calls, and one call may finish one frame and start the next.
        /// </summary>
        private void Port_ReceivedData(byte[] data)
        {
            for(int i = 0; i < data.Length; ++i)
            {
                if(m_readingHeader)
                {
                    // Header bytes accumulate until the buffer holds Header.Size bytes; only then
                    // is the header parsed.
                    m_headerBuffer[m_headerBufferPos++] = data[i];

                    if(m_headerBufferPos == V4Messages.Header.Size)
                    {
                        MemoryStream ms = new MemoryStream(m_headerBuffer);
                        TsgBinaryReader reader = new TsgBinaryReader(ms, true);
                        m_currentHeader = new V4Messages.Header();
                        m_currentHeader.Read(reader);
                        reader.Close();
                        ms.Close();

                        // Example: numBytesToFollow = 13 gives m_dataSize = 10, which is a 9-byte
                        // payload followed by one byte that must be ETX.
                        m_dataSize = (int)m_currentHeader.numBytesToFollow - 3;
                        if(m_dataSize > 0)
                        {
                            m_readingHeader = false;
                            // Excludes the trailing ETX, which is checked but never stored.
                            int sizeToAllocate = m_dataSize - 1;
                            try
                            {
                                // Allocate the buffer for the long messages
                                if (V4Messages.V4Messages.IsLongMessage(m_currentHeader.messageID))
                                {
                                    // A long frame is received in chunks of at most 4096 bytes, so
                                    // the whole body never has to be held at once.
                                    m_readingPartialMessage = true;
                                    m_partialMessageSequenceNumber = 0;
                                    m_partialMessageDataBufferPos = 0;
                                    if (sizeToAllocate > LONG_MESSAGE_BUFFER_SIZE)
                                    {
                                        m_dataBuffer = new byte[LONG_MESSAGE_BUFFER_SIZE];
                                    }
                                    else
                                    {
                                        m_dataBuffer = new byte[sizeToAllocate];
                                    }
                                }
                                else if (sizeToAllocate > MAX_BUFFER_SIZE)
                                {
                                    // With a null buffer, the body bytes are still counted; if the
                                    // frame ends in ETX, the message is raised with null data.
                                    Logger.AddLog(LogType.Error, "ImagerPort", "Message 0x{0:x} exceeds the maximum buffer size ({1} bytes)", m_currentHeader.messageID, sizeToAllocate);
                                    m_dataBuffer = null;
                                }
                                else
                                {
                                    m_dataBuffer = new byte[sizeToAllocate];
                                }
                            }
                            catch (OutOfMemoryException)
                            {
                                // Treated like an oversized payload: bytes are skipped and the
                                // message, if well terminated, is delivered with null data.
                                Logger.AddLog(LogType.Error, "ImagerPort", "Out of memory exception while receiving message 0x{0:x}", m_currentHeader.messageID);
                                m_dataBuffer = null;
                            }
                            m_dataBufferPos = 0;
                        }
                        else
                        {
                            // No variable length data with this message
                            OnReceivedMessage(m_currentHeader.messageID, null, 0, false);
                            // A frame whose length field leaves no body (m_dataSize of 0 or less)
                            // is raised immediately with null data, and the state resets for the
                            // next header.
                            ResetState();
                        }
                    }
                }
                else if (m_readingPartialMessage)
                {
                    // The ETX byte always lands past the end of the current chunk, so this guard
                    // keeps it out of the buffer.
                    if (m_dataBuffer != null && m_partialMessageDataBufferPos < m_dataBuffer.Length)
                    {
                        m_dataBuffer[m_partialMessageDataBufferPos] = data[i];
                    }

                    ++m_dataBufferPos;
                    ++m_partialMessageDataBufferPos;
                    // The end-of-frame check comes before the chunk-full check, so the ETX byte is
                    // never mistaken for chunk data.
                    if (m_dataBufferPos == m_dataSize)
                    {
                        if (data[i] == ETX)
                        {
                            // Chunk sizes sum exactly to the payload, so by the time ETX arrives
                            // the last chunk was already raised and a zero-length buffer was
                            // allocated. Example: payload 5000 raises chunk 1 (4096, false), chunk
                            // 2 (904, false), then chunk 3 (empty array, true).
                            OnReceivedMessage(m_currentHeader.messageID, m_dataBuffer, ++m_partialMessageSequenceNumber, true);
                        }
                        else
                        {
                            // Invalid ETX
                            Logger.AddLog(LogType.Error, "ImagerPort", "Invalid message data for message 0x{0:x}", m_currentHeader.messageID);
                        }

                        // On a bad ETX, earlier chunks have already been delivered; only the final
                        // notification is withheld.
                        ResetState();
                    }
                    else if (m_partialMessageDataBufferPos == m_dataBuffer.Length)
                    {
                        OnReceivedMessage(m_currentHeader.messageID, m_dataBuffer, ++m_partialMessageSequenceNumber, false);
                        m_partialMessageDataBufferPos = 0;
                        // Remaining payload after this chunk. Example: m_dataSize 5001 with 4096
                        // bytes counted gives 904; after those bytes it gives 0, so the next
                        // buffer is empty.
                        int sizeToAllocate = m_dataSize - 1 - m_dataBufferPos;

                        if (sizeToAllocate > LONG_MESSAGE_BUFFER_SIZE)
                        {
                            m_dataBuffer = new byte[LONG_MESSAGE_BUFFER_SIZE];
                        }
                        else
                        {
                            m_dataBuffer = new byte[sizeToAllocate];
                        }
                    }
                }
                else
                {
                    // Writes stop at the buffer end, so the ETX byte and any bytes of a null
                    // (dropped) buffer are only counted.
                    if (m_dataBuffer != null && m_dataBufferPos < m_dataBuffer.Length)
                    {
                        m_dataBuffer[m_dataBufferPos] = data[i];
                    }

                    ++m_dataBufferPos;

                    // The frame ends only when the byte count reaches m_dataSize; the last byte
                    // must then be ETX or the message is discarded.
                    if (m_dataBufferPos == m_dataSize)
                    {
                        if (data[i] == ETX)
                        {
                            // Non-long messages always report sequence 0 and no end flag.
                            OnReceivedMessage(m_currentHeader.messageID, m_dataBuffer, 0, false);
                        }
                        else
                        {
                            // Invalid ETX
                            Logger.AddLog(LogType.Error, "ImagerPort", "Invalid message data for message 0x{0:x}", m_currentHeader.messageID);
                        }

                        ResetState();
                    }
                }
            }
        }

        /// <summary>
        /// Raises ReceivedMessage only when a handler is attached; otherwise the frame is silently
        /// consumed.
        /// </summary>
        internal void OnReceivedMessage(int commandId, byte[] data, int partialMessageSequenceNumber, bool endPartialMessage)
        {
            if(ReceivedMessage != null)
            {
                ReceivedMessage(commandId, data, partialMessageSequenceNumber, endPartialMessage);
            }
        }

        /// <summary>
        /// Returns false and raises LostConnection if any part fails to send; for long messages,
        /// earlier parts may already be on the wire.
        /// </summary>
        internal bool Send(Message msg)
        {
            bool result = false;

            // check if long message
            if ((msg.Data as ILongMessageBuilder) != null)
            {
                // The header goes out first, declaring the builder's full length before any data
                // is produced.
                Logger.AddLog(LogType.Debug, "ImagerPort", "Sending long message to imager");
                int totalBytesSent = 0;


                ILongMessageBuilder longMessageBuilder = msg.Data as ILongMessageBuilder;
                int dataLength = longMessageBuilder.GetDataLength();
                byte[] headerArray = BuildHeaderForLongMessage(msg, dataLength);
                totalBytesSent += headerArray.Length;
                Logger.AddLog(LogType.Debug, "ImagerPort", "Sending long message header to imager. Length = {0}", headerArray.Length);
                result = m_port.Send(headerArray);

                byte[] dataArray = new byte[LONG_MESSAGE_BUFFER_SIZE];
                // Stops early at the first failed send; fillStartPos advances only by what
                // FillBuffer reports.
                for (int fillStartPos = 0; fillStartPos < dataLength && result != false; )
                {
                    // The builder must return a positive count, no more than the 4096-byte array
                    // holds, until dataLength is reached; only the first fillAmount bytes are
                    // sent.
                    int fillAmount = longMessageBuilder.FillBuffer(dataArray, fillStartPos);

                    if (fillAmount > 0)
                    {
                        totalBytesSent += fillAmount;
                        Logger.AddLog(LogType.Debug, "ImagerPort", "Sending long message data to imager. Length = {0}, Total bytes sent = {1}", fillAmount, totalBytesSent);
                        result = m_port.Send(dataArray, fillAmount);
                    }

                    fillStartPos += fillAmount;

                }

                // The footer is sent only if the header and every chunk succeeded.
                if (result)
                {
                    V4Messages.Footer footer = new V4Messages.Footer();
                    footer.etx = ETX;
                    byte[] footerArray = CreateArray(footer);
                    totalBytesSent += footerArray.Length;
                    Logger.AddLog(LogType.Debug, "ImagerPort", "Sending long message footer to imager. Length = {0}, Total bytes sent = {1}", footerArray.Length, totalBytesSent);
                    result = m_port.Send(footerArray);
                }
            }
            else
            {
                byte[] messageBuffer = BuildMessageBuffer(msg);
                // Offset 6 of the framed buffer receives the next sequence number, so this offset
                // must match where receiveSequenceNum is serialized in the header.
                messageBuffer[6] = ++m_sequenceNumber;
                result = m_port.Send(messageBuffer);
            }

            // Either path's failure is reported as a lost connection.
            if (!result)
            {
                Logger.AddLog(LogType.Debug, "ImagerPort", "Socket Exception: Send failed!");
                OnLostConnection();
            }

            return result;
        }

        /// <summary>
        /// Logs only when a handler is attached.
        /// </summary>
        internal void OnLostConnection()
        {
            if (LostConnection != null)
            {
                Logger.AddLog(LogType.Debug, "ImagerPort", "OnLostConnection() (ImagerPort)");
                LostConnection();
            }
        }

        /// <summary>
        /// Closes the Port only; event subscriptions and the receive state are left unchanged.
        /// </summary>
        public void Disconnect()
        {
            m_port.Close();
        }

        /// <summary>
        /// Port-level loss is forwarded through the same event raised on send failure.
        /// </summary>
        private void Port_LostConnection()
        {
            OnLostConnection();
        }

    }
}
