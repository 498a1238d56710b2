using System;
using System.Text.RegularExpressions;

namespace TIPSSystem.DynamicData
{
    public static class StringExtension
    {
        /// <summary>
        /// Remove all non-hex chars aka anything but [0-9A-F]
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Filter(this string str)
        {
            // For example "0x1F-a" becomes "01Fa"; the x is removed but the leading zero stays.
            return System.Text.RegularExpressions.Regex.Replace(str, "[^a-fA-F0-9]", "");
        }

        public static bool OnlyHex(this string test)
        {
            // True only when the whole string is one or more hex digits with no spaces; an empty
            // string fails.
            return Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
        } 
    }
}
