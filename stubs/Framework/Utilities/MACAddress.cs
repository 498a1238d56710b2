// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
using System;
using System.Globalization;

namespace Tsg.Utilities
{
    /// <summary>
    /// A 6-byte hardware address, written as 00-11-22-33-44-55.
    /// </summary>
    public class MACAddress
    {
        public static readonly MACAddress Empty = new MACAddress(new byte[6]);

        private byte[] m_address;

        public MACAddress(byte[] address)
        {
            m_address = (byte[])address.Clone();
        }

        /// <summary>
        /// Parses 12 hex digits, with or without '-', ':' or '.' between them.
        /// </summary>
        public MACAddress(string address)
        {
            string hex = address.Replace("-", "").Replace(":", "").Replace(".", "").Trim();
            if (hex.Length != 12)
            {
                throw new FormatException("Invalid MAC address: " + address);
            }
            m_address = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                m_address[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
        }

        public byte[] AddressBytes
        {
            get { return (byte[])m_address.Clone(); }
        }

        public override string ToString()
        {
            return BitConverter.ToString(m_address);
        }
    }
}
