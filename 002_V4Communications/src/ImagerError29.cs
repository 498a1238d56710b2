/*
 * Pen error report decoded from a received message: five 32-bit values (a pen ID, a status
 * register and three further fields), then any remaining bytes as an ASCII description. Reports
 * compare equal on pen ID and status register alone, and both text forms show the pen as a letter.
 */
using System;
using Tsg.IO;

namespace V4Communications
{
  /// <summary>
  /// Summary description for ImagerError29.
  /// </summary>
  public class ImagerError29 : IBinaryReadWrite, IErrorReport, System.IEquatable<ImagerError29>
  {
    public uint PenID
    {
      get;
      private set;
    }
    public uint PenStatusReg
    {
      get;
      private set;
    }
    public uint Field2
    {
      get;
      private set;
    }
    public uint Field3
    {
      get;
      private set;
    }
    public uint Field4
    {
      get;
      private set;
    }
    public string Description
    {
      get;
      private set;
    }

    #region IBinaryReadWrite Members
    public void Read(TsgBinaryReader reader)
    {
      this.PenID = reader.ReadUInt32();
      this.PenStatusReg = reader.ReadUInt32();
      this.Field2 = reader.ReadUInt32();
      this.Field3 = reader.ReadUInt32();
      this.Field4 = reader.ReadUInt32();
      this.Description = string.Empty;
      // Description stays empty when nothing follows the five values.
      if (reader.BytesRemaining > 0)
      {
        this.Description = reader.ReadAscii((int)reader.BytesRemaining, true);
      }

    }

    public void Write(TsgBinaryWriter writer)
    {
    }
    #endregion

    public override string ToString()
    {
        // PenID indexes the letter table directly, so 0 to 3 show as A to D and any other value
        // throws IndexOutOfRangeException.
        string[] penMappings = { "A", "B", "C", "D" };

        return string.Format("PenID:{0}, PenStatusReg:{1}, Field2:{2}, Field3:{3}, Field4:{4}, {5}",
          penMappings[this.PenID], this.PenStatusReg, this.Field2, this.Field3, this.Field4, this.Description);
    }

    #region IErrorReport Members
    public string ToShortString()
    {
        // Uses the same 0-to-3 letter mapping as ToString, with the same limit on PenID.
        string[] penMappings = { "A", "B", "C", "D" };

        return string.Format("Pen {0} ERROR: {1}",
          penMappings[this.PenID], this.Description);
    }
    #endregion

    #region IEquatable<ImagerError29> Members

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

      ImagerError29 ri = right as ImagerError29;
      if (ri == null)
      {
        return false;
      }
      return Equals(ri);
    }

    public bool Equals(ImagerError29 right)
    {
      // Field2, Field3, Field4 and Description are ignored, so two reports with the same pen and
      // status match even when their text differs.
      if ((this.PenID != right.PenID) ||
              (this.PenStatusReg != right.PenStatusReg))
      {
        return false;
      }

      return true;
    }
    #endregion

  }
}
