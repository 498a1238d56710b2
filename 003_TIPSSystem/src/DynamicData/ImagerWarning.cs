/*
 * Sends a warning code to the host as ASCII decimal digits, so the payload never contains the 03
 * that ends the frame; ddBaseCmd frames it and parses received payloads back through the setter.
 */
using System.Globalization;
using System.Text;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Reports a warning to the host: 02 22, the code in ASCII decimal, 03.
    /// </summary>
    public class ImagerWarning : ddBaseCmd
    {
        public uint WarningCode { get; private set; }

        public ImagerWarning()
            : base(ddCommand.Imager_Warning)
        {
        }

        public ImagerWarning(uint warningCode)
            : this()
        {
            WarningCode = warningCode;
        }

        protected override byte[] Payload
        {
            // For example, code 42 gives the bytes 34 32, so the frame is 02 22 34 32 03.
            get { return Encoding.ASCII.GetBytes(WarningCode.ToString(CultureInfo.InvariantCulture)); }
            // An empty or non-digit payload throws FormatException.
            set { WarningCode = uint.Parse(Encoding.ASCII.GetString(value), CultureInfo.InvariantCulture); }
        }
    }
}
