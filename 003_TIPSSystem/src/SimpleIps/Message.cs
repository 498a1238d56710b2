/*
 * One complete message from the parser: its start tag and all the raw bytes received for it.
 */
using System;

namespace TIPSSystem.SimpleIps
{
    class Message
    {
        public string StartTag { get; private set; }
        public byte[] Buffer { get; private set; }

        public Message(string startTag, byte[] buffer)
        {
            StartTag = startTag;
            Buffer = buffer;
        }

        /// <summary>
        /// Strips the angle brackets, so "&lt;status&gt;" gives "status".
        /// </summary>
        public string GetAckName()
        {
            string ackName = StartTag.Replace("<", "");
            ackName = ackName.Replace(">", "");
            return ackName;
        }
    }
}
