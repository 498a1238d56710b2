using Tsg.IO;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// Body of the commands that name a stored file (115, 118, 122, 126).
    /// </summary>
    public class Filename : IBinaryReadWrite
    {
        public string fileName;

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            fileName = V4Messages.ReadString(reader);
        }

        public void Write(TsgBinaryWriter writer)
        {
            V4Messages.WriteString(writer, fileName);
        }
        #endregion
    }
}
