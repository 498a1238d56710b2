/*
 * Error report decoded from a received message: a command ID, followed by descriptive text when
 * enough bytes remain. Reports compare equal by command ID alone, and ToString pairs error message
 * entry 2 with the command's name.
 */
using System;
using Tsg.IO;

namespace V4Communications
{
    public class ImagerError2 : IBinaryReadWrite, IErrorReport, System.IEquatable<ImagerError2>
    {
        public uint CommandID //4
        {
            get;
            private set;
        }
        public string Text
        {
            get;
            private set;
        }
        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            this.CommandID = reader.ReadUInt32();
            this.Text = string.Empty;

            // Text is present only when more than 12 bytes follow the ID. The three 32-bit values
            // before it are read and dropped, and everything left is read as ASCII.
            if (reader.BytesRemaining > 12)
            {
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                this.Text = reader.ReadAscii((int)reader.BytesRemaining, true);
            }
        }

        public void Write(TsgBinaryWriter writer)
        {
        }
        #endregion

        #region IErrorReport Members
        public override string ToString()
        {
            // The name lookup uses only the low byte of CommandID while the hex shows all of it,
            // so 0x1234 is named as 0x34.
            return string.Format("{0}. {1}(0x{2:X}). {3}", 
                V4Messages.V4Messages.ERROR_MESSAGES[2], V4Messages.V4Messages.GetMessageName((byte)this.CommandID), this.CommandID, this.Text);
        }

        public string ToShortString()
        {
          return string.Format("CommandID: 0x{0:X}", CommandID);
        }
        #endregion

        #region IEquatable<ImagerError2> Members
        /// <summary>
        /// Override of the Equals method in Object
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public override bool Equals(System.Object right)
        {
          if (object.ReferenceEquals(right, null))
          {
            return false;
          }

          if (object.ReferenceEquals(this, right))
          {
            return true;
          }

          ImagerError2 ri = right as ImagerError2;
          if (ri == null)
          {
            return false;
          }
          return Equals(ri);
        }
        public bool Equals(ImagerError2 right)
        {
          // Text is not compared, so reports with the same ID but different text are equal.
          if (this.CommandID != right.CommandID)
          {
            return false;
          }
          
          return true;
        }
        #endregion
    }
}
