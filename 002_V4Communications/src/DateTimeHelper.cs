using System;
using System.Globalization;

namespace V4Communications
{
    /// <summary>
    /// Turns times into the fixed-width text of Defines.DateTimeFormat (DateTimeLength
    /// characters) and back. The text is in UTC, as its "Z" says; it is read back as local time.
    /// </summary>
    public static class DateTimeHelper
    {
        public static string ToString(DateTime value)
        {
            return value.ToUniversalTime().ToString(Defines.DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that does not match the format, such as an empty field, gives DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTime(string value)
        {
            DateTime result;
            if (!DateTime.TryParseExact(value, Defines.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                result = DateTime.MinValue;
            }
            return result;
        }
    }
}
