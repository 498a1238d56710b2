/*
 * A dynamic data command whose payload the user enters as space-separated hex text in BinData.
 * OnWrite, BuildMessage, ToByteString and ToString all start from TryConvert's parse of that text.
 * Null or unparseable text therefore yields no bytes and an empty result from each of them.
 * Reading is not supported, and Read and OnRead throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tsg.IO;
using TIPSSystem.SimpleIps;

namespace TIPSSystem.DynamicData
{
    [Serializable]
    public class ManualCommand : IddCommand, IBinaryReadWrite, IToDirector
    {
        public string BinData { get; set; }
        public object Source { get; set; } 

        public byte MessageID
        {
            // Reports the None command value, and Name gives that enum member's name.
            get { return (byte)ddCommand.None; }
        }

        public string Name
        {
            get { return ((ddCommand)MessageID).ToString(); }
        }

        public ManualCommand()
        {
            this.BinData = null;
        }

        // IBinaryReadWrite
        public void Write(Tsg.IO.TsgBinaryWriter writer)
        {
            OnWrite(writer);
        }

        // IBinaryReadWrite
        public void Read(Tsg.IO.TsgBinaryReader reader)
        {
            OnRead(reader);
        }

        public byte[] BuildMessage()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            TsgBinaryWriter writer = new TsgBinaryWriter(ms, false);
            OnWrite(writer);
            // The stream is closed before ToArray, which still returns the written bytes from a
            // closed MemoryStream.
            ms.Close();
            writer.Close();
            return ms.ToArray();
        }

        public string ToByteString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in BuildMessage())
            {
                // Each byte gets a leading space, so bytes 10 and 255 give " 0a ff".
                sb.AppendFormat(null, " {0:x2}", b);
            }

            return sb.ToString();
        }

        public void OnWrite(Tsg.IO.TsgBinaryWriter writer)
        {
            byte[] buf;
            if (TryConvert(BinData, out buf))
            {
                writer.Write(buf, false);
            }
        }

        public void OnRead(TsgBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            byte[] buf;
            if(TryConvert(BinData, out buf))
                return System.Text.Encoding.Default.GetString(buf, 0, buf.Length);
            return string.Empty;
        }

        /// <summary>
        /// Returns false for null and for a token that is not hex. Values above 0xFF are truncated
        /// to their low byte, so "1FF" becomes 0xFF.
        /// </summary>
        public static bool TryConvert(string str, out byte[] bytes)
        {
            bytes = null;
            if (str == null)
                return false;
            List<byte> binData = new List<byte>();
            // The text is trimmed and split on spaces only, so an empty or blank string gives true
            // with an empty array. Convert.ToInt32 with base 16 accepts an optional 0x prefix, so
            // "0x0A 1b" gives 10 and 27.
            str = str.Trim();
            string[] tokens = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int value;
            foreach (string s in tokens)
            {
                try
                {
                    value = System.Convert.ToInt32(s, 16);
                }
                catch (FormatException)
                {
                    return false;
                }
                binData.Add((byte)value);
            }
            bytes = binData.ToArray();

            return true;
        }
    }
}
