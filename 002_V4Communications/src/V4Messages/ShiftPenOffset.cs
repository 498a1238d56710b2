/*
 * Shifts one pen stall's sensor offset by a signed amount.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// SHIFT_PEN_OFFSET (146) body.
    /// </summary>
    public class ShiftPenOffset : IBinaryReadWrite
    {
        public byte penStallId;
        /// <summary>
        /// Signed, so a negative value shifts the offset the other way; it travels as an Int32.
        /// </summary>
        public int penSensorOffsetShift;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            penStallId = reader.ReadByte();
            penSensorOffsetShift = reader.ReadInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(penStallId);
            writer.Write(penSensorOffsetShift);
        }
        #endregion
    }
}
