using System;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Class for computing crc32 values.
    /// </summary>
    public class Crc32
    {
        private uint[] table;

        /// <summary>
        /// Given an array of bytes, this method will return a crc32 value
        /// </summary>
        /// <param name="bytes">Bytes to extract checksum from</param>
        /// <returns>crc32 value (as uint)</returns>
        public uint ComputeChecksum(byte[] bytes)
        {
            // Starts from all ones and inverts at the end, as CRC-32 requires; an empty array
            // gives 0.
            uint crc = 0xffffffff; //initialize iterative crc value
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte index = (byte)((crc & 0xff) ^ bytes[i]);
                crc = (crc >> 8) ^ table[index];
            }
            return ~crc; // invert bit values
        }

        /// <summary>
        /// Given an array of bytes, this method will return a crc32 value
        /// </summary>
        /// <param name="bytes">Bytes to extract checksum from</param>
        /// <returns>crc32 value (as array of bytes)</returns>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // Byte order follows the machine, so on a little-endian host the low byte comes first.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        /// <summary>
        /// Builds lookup table (this should speed up things quite a bit)
        /// </summary>
        public Crc32()
        {
            // Reversed CRC-32 polynomial for the reflected, low-bit-first table built below.
            uint poly = 0xedb88320;
            table = new uint[256];
            uint temp = 0;
            for (uint i = 0; i < table.Length; ++i)
            {
                temp = i;
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (temp >> 1) ^ poly;
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                table[i] = temp;
            }
        }
    }
}
