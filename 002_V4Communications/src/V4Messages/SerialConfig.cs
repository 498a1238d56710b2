/*
 * Describes one serial port's line settings: port number, baud rate, stop bits, data bits and
 * parity. A new instance starts at 9600 baud, 8 data bits, 1 stop bit and no parity, and Read
 * overwrites every one of these defaults.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// Settings of one of the engine's serial ports.
    /// </summary>
    public class SerialConfig : IBinaryReadWrite
    {
        public enum ParityMode
        {
            None,
            Odd,
            Even
        }

        public byte port;
        public uint baud = 9600;
        public byte stopBits = 1;
        public byte bits = 8;
        public ParityMode parity = ParityMode.None;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            port = reader.ReadByte();
            baud = reader.ReadUInt32();
            stopBits = reader.ReadByte();
            bits = reader.ReadByte();
            // Parity travels as its enum value in one byte: None is 0, Odd 1, Even 2; any other
            // byte casts to an unnamed value without error.
            parity = (ParityMode)reader.ReadByte();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(port);
            writer.Write(baud);
            writer.Write(stopBits);
            writer.Write(bits);
            writer.Write((byte)parity);
        }
        #endregion
    }
}
