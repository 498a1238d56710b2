using System;
using System.Collections.Generic;
using System.Text;
using Tsg.IO;
using V4Communications.Properties;

namespace V4Communications.V4Messages
{
    /// <summary>
    /// Message names and the engine's error and warning texts. Also holds the two wire encodings
    /// the message classes share: a string is its ASCII bytes and a list is its items, each
    /// preceded by an Int32 count.
    /// </summary>
    public static class V4Messages
    {
        /// <summary>
        /// Indexed by the engine's error code (ImagerErrors), so ERROR_MESSAGES[2] is error 2.
        /// </summary>
        public static readonly string[] ERROR_MESSAGES =
        {
            Resources.Error00, Resources.Error01, Resources.Error02, Resources.Error03,
            Resources.Error04, Resources.Error05, Resources.Error06, Resources.Error07,
            Resources.Error08, Resources.Error09, Resources.Error10, Resources.Error11,
            Resources.Error12, Resources.Error13, Resources.Error14, Resources.Error15,
            Resources.Error16, Resources.Error17, Resources.Error18, Resources.Error19,
            Resources.Error20, Resources.Error21, Resources.Error22, Resources.Error23,
            Resources.Error24, Resources.Error25
        };

        /// <summary>
        /// Indexed by the engine's warning code (ImagerWarnings). Codes 8 to 14 are not used and
        /// have empty texts.
        /// </summary>
        public static readonly string[] WARNING_MESSAGES =
        {
            Resources.Warning00, Resources.Warning01, Resources.Warning02, Resources.Warning03,
            Resources.Warning04, Resources.Warning05, Resources.Warning06, Resources.Warning07,
            "", "", "", "", "", "", "",
            Resources.Warning15, Resources.Warning16, Resources.Warning17, Resources.Warning18,
            Resources.Warning19, Resources.Warning20
        };

        /// <summary>
        /// The MessageID name, or UNKNOWN_0xNN for a byte that names no message.
        /// </summary>
        public static string GetMessageName(byte messageId)
        {
            if (Enum.IsDefined(typeof(MessageID), messageId))
            {
                return ((MessageID)messageId).ToString();
            }
            return string.Format("UNKNOWN_0x{0:X2}", messageId);
        }

        /// <summary>
        /// Long replies are handed on in chunks as they arrive; only the embedded database file is
        /// one.
        /// </summary>
        public static bool IsLongMessage(byte messageId)
        {
            return messageId == (byte)MessageID.EMBEDDED_DATABASE_FILE;
        }

        internal static void WriteString(TsgBinaryWriter writer, string text)
        {
            writer.Write(Encoding.ASCII.GetBytes(text ?? ""), true);
        }

        internal static string ReadString(TsgBinaryReader reader)
        {
            return reader.ReadAscii(reader.ReadInt32(), false);
        }

        internal static void WriteList<T>(TsgBinaryWriter writer, List<T> list) where T : IBinaryReadWrite
        {
            writer.Write(list.Count);
            foreach (T item in list)
            {
                item.Write(writer);
            }
        }

        internal static List<T> ReadList<T>(TsgBinaryReader reader) where T : IBinaryReadWrite, new()
        {
            int count = reader.ReadInt32();
            List<T> list = new List<T>();
            for (int i = 0; i < count; i++)
            {
                T item = new T();
                item.Read(reader);
                list.Add(item);
            }
            return list;
        }
    }
}
