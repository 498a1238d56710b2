/*
 * Decodes and encodes a report of input changes: a list of change flag and level pairs, one per
 * input, through the shared list helpers, then the encoder tick count at the moment of the change.
 */
using System.Collections.Generic;
using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// INPUT_LEVEL_CHANGED_EVENT body: the count and states of the inputs, indexed from 0, then
    /// the encoder ticks at the change.
    /// </summary>
    public class InputLevelChanged : IBinaryReadWrite
    {
        public class InputState : IBinaryReadWrite
        {
            public bool inputChanged;
            public byte inputstate;

            public void Read(TsgBinaryReader reader)
            {
                inputChanged = reader.ReadBoolean();
                inputstate = reader.ReadByte();
            }

            public void Write(TsgBinaryWriter writer)
            {
                writer.Write(inputChanged);
                writer.Write(inputstate);
            }
        }

        /// <summary>
        /// Starts as an empty array rather than null so Write works on an object that was never
        /// read.
        /// </summary>
        public InputState[] inputStates = new InputState[0];
        public uint encoderTicks;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            inputStates = V4Messages.ReadList<InputState>(reader).ToArray();
            encoderTicks = reader.ReadUInt32();
        }

        public void Write(TsgBinaryWriter writer)
        {
            // The array is wrapped in a new List because the shared writer takes a list; Read
            // turns the result back into an array with ToArray.
            V4Messages.WriteList(writer, new List<InputState>(inputStates));
            writer.Write(encoderTicks);
        }
        #endregion
    }
}
