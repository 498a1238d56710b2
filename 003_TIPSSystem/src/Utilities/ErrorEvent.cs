using System;

namespace TIPSSystem.Utilities
{
    /// <summary>
    /// Reports an error or warning of a line to the error manager, or clears it when Clear is
    /// set. Code 1000 and 2000 carry the firmware's own code.
    /// </summary>
    public class ErrorEvent
    {
        public int ErrorCode { get; private set; }
        public uint FirmwareErrorCode { get; private set; }
        public ErrorType ErrorType { get; private set; }
        public string Source { get; private set; }
        public Guid LineId { get; private set; }
        public bool Clear { get; private set; }

        public ErrorEvent(int errorCode, ErrorType errorType, string source, Guid lineId, bool clear)
            : this(errorCode, 0, errorType, source, lineId, clear)
        {
        }

        public ErrorEvent(int errorCode, uint firmwareErrorCode, ErrorType errorType, string source, Guid lineId, bool clear)
        {
            ErrorCode = errorCode;
            FirmwareErrorCode = firmwareErrorCode;
            ErrorType = errorType;
            Source = source;
            LineId = lineId;
            Clear = clear;
        }
    }
}
