/*
 * Converts between editor text and message bytes using code page 1252, with byte 12 as a
 * terminator. TextToBytes appends one 12 unless the text is empty or already ends with it, so "AB"
 * gives 65, 66, 12. BytesToString drops a single trailing 12 and turns an empty array into an
 * empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using TIPSSystem.SimpleIps;
using TIPSSystem.SimpleIps.MessageClasses;

namespace SimpleIPS
{
    public class Utils
    {
        public static byte[] TextToBytes(string text)
        {
            byte[] windowsText = Encoding.GetEncoding(1252).GetBytes(text);
            List<byte> bytes = new List<byte>(windowsText);
            if (bytes.Count > 0 && bytes[bytes.Count - 1] != 12)
            {
                bytes.Add(12);
            }
            return bytes.ToArray();
        }

        public static string BytesToString(byte[] bytes)
        {
            if (bytes.Length == 0)
                return string.Empty;
            return bytes[bytes.Length - 1] == 12
                ? Encoding.GetEncoding(1252).GetString(bytes, 0, bytes.Length - 1)
                : Encoding.GetEncoding(1252).GetString(bytes);
        }
    }
}
