/*
 * Reads and writes input and output states as a count byte followed by that many state bytes,
 * inputs before outputs.
 */
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// IO_STATES_EVENT body: the input count and states, then the output count and states
    /// (0 = off).
    /// </summary>
    public class IoStates : IBinaryReadWrite
    {
        public byte numInputsReported;
        public byte numOutputsReported;
        public byte[] inputs;
        public byte[] outputs;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            numInputsReported = reader.ReadByte();
            // The count byte alone sets how many bytes are read, so each side holds at most 255
            // states.
            inputs = reader.ReadBytes(numInputsReported);
            numOutputsReported = reader.ReadByte();
            outputs = reader.ReadBytes(numOutputsReported);
        }

        public void Write(TsgBinaryWriter writer)
        {
            // Keep each count equal to its array's length; the reader relies on the count to find
            // where the outputs begin.
            writer.Write(numInputsReported);
            writer.Write(inputs);
            writer.Write(numOutputsReported);
            writer.Write(outputs);
        }
        #endregion
    }
}
