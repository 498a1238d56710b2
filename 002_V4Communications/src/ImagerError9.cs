/*
 * Error report decoded from a received message that carries only a command ID. ToString pairs
 * error message entry 9 with the command's name, and reports compare equal by command ID.
 */
using System;
using Tsg.IO;

namespace V4Communications
{
  /// <summary>
  /// Summary description for ImagerError9.
  /// </summary>
  public class ImagerError9 : IBinaryReadWrite, IErrorReport, System.IEquatable<ImagerError9>
  {
    public uint CommandID //4
    {
      get;
      private set;
    }
    #region IBinaryReadWrite Members
    public void Read(TsgBinaryReader reader)
    {
      this.CommandID = reader.ReadUInt32();
    }

    public void Write(TsgBinaryWriter writer)
    {
    }
    #endregion

    #region IErrorReport Members
    public override string ToString()
    {
        // The name is looked up from the low byte of CommandID only, while the hex shows its full
        // value.
        return string.Format("{0}. {1}(0x{2:X})",
          V4Messages.V4Messages.ERROR_MESSAGES[9], V4Messages.V4Messages.GetMessageName((byte)this.CommandID), this.CommandID);
    }


    public string ToShortString()
    {
      return string.Format("CommandID: 0x{0:X}", CommandID);
    }
    #endregion

    #region IEquatable<ImagerError9> Members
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

      ImagerError9 ri = right as ImagerError9;
      if (ri == null)
      {
        return false;
      }
      return Equals(ri);
    }
    public bool Equals(ImagerError9 right)
    {
      // Two reports with the same command ID are equal.
      if (this.CommandID != right.CommandID)
      {
        return false;
      }

      return true;
    }
    #endregion
  }
}
