/*
 * Carries the bi-directional settings to and from the binary wire form, with Read and Write taking
 * the fields in the same order: the two flags, the 16-bit input, then the four 32-bit pen delays.
 * A field added must go at the same place in both methods, or every field after it is misread.
 */
using Tsg.IO;

namespace V4Communications.ImagerMessages
{
    /// <summary>
    /// Bi-directional printing set-up: the input that selects the reverse direction, its active
    /// level, and each pen's sensor delay in pixels for the reverse direction.
    /// </summary>
    public class BiDirectionalConfiguration : IBinaryReadWrite
    {
        public bool modeEnable;
        public bool reverseStateSelect;
        public ushort inputSelect;
        /// <summary>
        /// The wire has no pen count, so Read and Write always handle exactly these four, A to D.
        /// </summary>
        public uint Pen_A_SensorDelay;
        public uint Pen_B_SensorDelay;
        public uint Pen_C_SensorDelay;
        public uint Pen_D_SensorDelay;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            modeEnable = reader.ReadBoolean();
            reverseStateSelect = reader.ReadBoolean();
            inputSelect = reader.ReadUInt16();
            Pen_A_SensorDelay = reader.ReadUInt32();
            Pen_B_SensorDelay = reader.ReadUInt32();
            Pen_C_SensorDelay = reader.ReadUInt32();
            Pen_D_SensorDelay = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(modeEnable);
            writer.Write(reverseStateSelect);
            writer.Write(inputSelect);
            writer.Write(Pen_A_SensorDelay);
            writer.Write(Pen_B_SensorDelay);
            writer.Write(Pen_C_SensorDelay);
            writer.Write(Pen_D_SensorDelay);
        }
        #endregion
    }
}
