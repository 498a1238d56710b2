// Stand-in for the maker's framework (Tsg.IO), which cannot be had: written from its callers.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tsg.IO
{
    /// <summary>
    /// BinaryWriter that writes numbers big-endian (network order) when networkByteOrder is true.
    /// </summary>
    public class TsgBinaryWriter : BinaryWriter
    {
        private bool m_networkByteOrder;

        public TsgBinaryWriter(Stream stream, bool networkByteOrder)
            : base(stream)
        {
            m_networkByteOrder = networkByteOrder;
        }

        /// <summary>
        /// Writes the bytes, preceded by their count as an Int32 when writeLength is true.
        /// </summary>
        public void Write(byte[] buffer, bool writeLength)
        {
            if (writeLength)
            {
                Write(buffer.Length);
            }
            base.Write(buffer);
        }

        /// <summary>
        /// Writes text as ASCII in exactly length bytes, padded with padChar. Longer text is cut
        /// when truncate is true.
        /// </summary>
        public void WriteAsciiFixedLength(string text, int length, char padChar, bool truncate)
        {
            if (text == null)
            {
                text = string.Empty;
            }
            if (truncate && text.Length > length)
            {
                text = text.Substring(0, length);
            }
            base.Write(Encoding.ASCII.GetBytes(text.PadRight(length, padChar)));
        }

        /// <summary>
        /// Writes the address bytes (4 for IPv4).
        /// </summary>
        public void Write(IPAddress address)
        {
            base.Write(address.GetAddressBytes());
        }

        private void WriteOrdered(byte[] bytes)
        {
            if (m_networkByteOrder == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            base.Write(bytes);
        }

        public override void Write(short value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(ushort value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(int value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(uint value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(long value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(ulong value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(float value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public override void Write(double value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }
    }
}
