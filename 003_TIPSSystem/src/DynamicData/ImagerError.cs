using System;
using System.Globalization;
using System.Text;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Reports an error to the host: 02 21, the code in ASCII decimal, 03 (e.g. 1019 gives
    /// 02 21 31 30 31 39 03). Exception stays local; it is not sent.
    /// </summary>
    public class ImagerError : ddBaseCmd
    {
        public uint ErrorCode { get; private set; }

        public Exception Exception { get; private set; }

        public ImagerError()
            : base(ddCommand.Imager_Error)
        {
        }

        public ImagerError(uint errorCode)
            : this()
        {
            ErrorCode = errorCode;
        }

        public ImagerError(uint errorCode, Exception exception)
            : this(errorCode)
        {
            Exception = exception;
        }

        protected override byte[] Payload
        {
            get { return Encoding.ASCII.GetBytes(ErrorCode.ToString(CultureInfo.InvariantCulture)); }
            set { ErrorCode = uint.Parse(Encoding.ASCII.GetString(value), CultureInfo.InvariantCulture); }
        }
    }
}
