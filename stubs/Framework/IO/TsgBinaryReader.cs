// Stand-in for the maker's framework (Tsg.IO), which cannot be had: written from its callers.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tsg.IO
{
    /// <summary>
    /// BinaryReader that reads numbers big-endian (network order) when networkByteOrder is true.
    /// </summary>
    public class TsgBinaryReader : BinaryReader
    {
        private bool m_networkByteOrder;

        public TsgBinaryReader(Stream stream, bool networkByteOrder)
            : base(stream)
        {
            m_networkByteOrder = networkByteOrder;
        }

        /// <summary>
        /// Bytes left between the stream position and its end.
        /// </summary>
        public long BytesRemaining
        {
            get { return BaseStream.Length - BaseStream.Position; }
        }

        /// <summary>
        /// Reads length bytes as ASCII; with trimNulls the text ends at the first NUL.
        /// </summary>
        public string ReadAscii(int length, bool trimNulls)
        {
            string text = Encoding.ASCII.GetString(ReadBytes(length));
            if (trimNulls)
            {
                int end = text.IndexOf('\0');
                if (end >= 0)
                {
                    text = text.Substring(0, end);
                }
            }
            return text;
        }

        /// <summary>
        /// Reads a 4-byte IPv4 address.
        /// </summary>
        public IPAddress ReadIPAddress()
        {
            return new IPAddress(ReadBytes(4));
        }

        public Guid ReadGuid()
        {
            return new Guid(ReadBytes(16));
        }

        private byte[] ReadOrdered(int size)
        {
            byte[] bytes = ReadBytes(size);
            if (bytes.Length < size)
            {
                throw new EndOfStreamException();
            }
            if (m_networkByteOrder == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public override short ReadInt16()
        {
            return BitConverter.ToInt16(ReadOrdered(2), 0);
        }

        public override ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadOrdered(2), 0);
        }

        public override int ReadInt32()
        {
            return BitConverter.ToInt32(ReadOrdered(4), 0);
        }

        public override uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadOrdered(4), 0);
        }

        public override long ReadInt64()
        {
            return BitConverter.ToInt64(ReadOrdered(8), 0);
        }

        public override ulong ReadUInt64()
        {
            return BitConverter.ToUInt64(ReadOrdered(8), 0);
        }

        public override float ReadSingle()
        {
            return BitConverter.ToSingle(ReadOrdered(4), 0);
        }

        public override double ReadDouble()
        {
            return BitConverter.ToDouble(ReadOrdered(8), 0);
        }
    }
}
