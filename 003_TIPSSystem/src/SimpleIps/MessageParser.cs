/*
 * Splits a byte stream into tag-delimited messages as chunks arrive. AddBytes buffers bytes until
 * a start tag appears, then keeps buffering until the matching end tag, or stops at once for a
 * self-closing tag. Each finished Message is added to the caller's list. The partial message and
 * the expected end tag persist between calls, so a message may span any number of chunks, and
 * Reset discards them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TIPSSystem.SimpleIps
{
    class MessageParser
    {
        /// <summary>
        /// ASCII values of '&lt;' and '&gt;'.
        /// </summary>
        const byte LBracket = 0x3C;
        const byte RBracket = 0x3E;

        /// <summary>
        /// Null while searching for a start tag; otherwise the start tag reduced to its element
        /// name, such as &lt;job&gt;.
        /// </summary>
        private string m_startTag;
        /// <summary>
        /// Byte form of the closing tag awaited for m_startTag.
        /// </summary>
        private byte[] m_endTag;
        /// <summary>
        /// Bytes of the message being built, including any bytes received before its start tag.
        /// </summary>
        private List<byte> m_currentCommand = null;

        public MessageParser()
        {
            Reset();
        }

        public void Reset()
        {
            m_startTag = null;
            m_currentCommand = new List<byte>();
        }

        public bool IsEmpty()
        {
            bool empty = true;

            if (m_currentCommand != null && m_currentCommand.Count > 0)
            {
                empty = false;
            }

            return empty;
        }

        /// <summary>
        /// Every byte is appended to the current message, so bytes before a start tag become part
        /// of that message's buffer. The first end tag matching the element name completes the
        /// message, even if the same element is nested inside it.
        /// </summary>
        public bool AddBytes(byte[] buffer, List<Message> completeMessages)
        {
            bool success = true;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (m_startTag == null) // Finding a tag
                {
                    m_currentCommand.Add(buffer[i]);
                    // Rescans the whole buffer after each byte, so a tag is found as soon as its
                    // closing '>' arrives.
                    m_startTag = FindTagForward(0, m_currentCommand);
                    if (m_startTag != null)
                    {
                        // A self-closing tag is a whole message and is stored with its full tag
                        // text, attributes included.
                        if (m_startTag.EndsWith("/>"))
                        {
                            Message msg = new Message(m_startTag, m_currentCommand.ToArray());
                            completeMessages.Add(msg);
                            m_currentCommand.Clear();
                            m_startTag = null;
                            m_endTag = null;
                        }
                        else
                        {
                            // The end tag names the element alone, without the start tag's attributes
                            m_startTag = m_startTag.Substring(0, m_startTag.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '>' })) + ">";
                            // Example: <job id="1"> is cut to <job>, and the end tag bytes become
                            // </job>: first '<', then '/', then the remaining four characters
                            // shifted one place.
                            m_endTag = new byte[m_startTag.Length + 1];
                            m_endTag[0] = (byte)m_startTag[0];
                            m_endTag[1] = 0x2F;

                            for (int j = 1; j < m_startTag.Length; j++)
                            {
                                m_endTag[1 + j] = (byte)m_startTag[j];
                            }
                        }
                    }
                }
                else // Find end of tag
                {
                    m_currentCommand.Add(buffer[i]);
                    // Once enough bytes are held, the last m_endTag.Length bytes are compared with
                    // the end tag after every new byte.
                    if (m_currentCommand.Count >= m_endTag.Length)
                    {
                        int equalCount = 0;
                        for (int j = 0; j < m_endTag.Length; j++)
                        {
                            if (m_currentCommand[m_currentCommand.Count - m_endTag.Length + j] != m_endTag[j])
                            {
                                break;
                            }
                            ++equalCount;
                        }

                        if (equalCount == m_endTag.Length) // Complete message.
                        {
                            Message msg = new Message(m_startTag, m_currentCommand.ToArray());
                            completeMessages.Add(msg);
                            m_currentCommand.Clear();
                            m_startTag = null;
                            m_endTag = null;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the text from the last '&lt;' before the first following '&gt;' through that
        /// '&gt;', so "a&lt;b&lt;c&gt;" gives "&lt;c&gt;". Returns null when no '&gt;' follows a
        /// '&lt;'. Bytes are decoded as ASCII.
        /// </summary>
        private string FindTagForward(int startIndex, List<byte> buffer)
        {
            string tag = null;
            bool tagPos = false;   // Mark the postion of tag, buffer[pos] = '<'
            int startPos = -1;

            for (int i = startIndex; i < buffer.Count; ++i)
            {
                if (buffer[i] == LBracket)
                {
                    tagPos = true;
                    startPos = i;
                }
                else if (tagPos == true && buffer[i] == RBracket) // Found a tag.
                {
                    tagPos = false;

                    tag = System.Text.Encoding.ASCII.GetString(buffer.ToArray(), startPos, i - startPos + 1);
                    break;
                }
            }

            return tag;
        }

        private static byte[] Flatten(byte[] data)
        {
            List<byte> buffer = new List<byte>(data.Length);

            foreach (byte b in data)
            {
                if (b != 0x0D && b != 0x0A)
                {
                    buffer.Add(b);
                }
            }

            return buffer.ToArray();
        }
    }
}
