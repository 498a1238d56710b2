/*
 * Defines the exception types of the SimpleIps layer: a common base, one for a malformed job that
 * carries a numeric code from ErrorAndWarningCodes, and one for a bad acknowledgement.
 */
using System;
using TIPSSystem.Utilities;

namespace TIPSSystem.SimpleIps
{
    public class SimpleIpsException : Exception
    {
        public SimpleIpsException() { }
        public SimpleIpsException(string message, Exception innerException) : base(message, innerException) { }
        public SimpleIpsException(string message) : base(message) { }
    }

    public class CorrupedJobException : SimpleIpsException
    {
        public int ErrorCode { get; private set; }

        public CorrupedJobException() { ErrorCode = ErrorAndWarningCodes.UNEXPECTED_ERROR; }
        public CorrupedJobException(string message, Exception innerException) : base(message, innerException) { ErrorCode = ErrorAndWarningCodes.UNEXPECTED_ERROR; }
        /// <summary>
        /// The message is the code's warning text followed by the extra text, so errorCode must be
        /// a valid entry of WARNING_MESSAGES or the lookup throws before the exception exists.
        /// </summary>
        public CorrupedJobException(int errorCode, string text) : base(ErrorAndWarningCodes.WARNING_MESSAGES[errorCode] + " " + text) { ErrorCode = errorCode; }
    }

    public class InvalidAckException : SimpleIpsException
    {
        public InvalidAckException() { }
        public InvalidAckException(string message, Exception innerException) : base(message, innerException) { }
        public InvalidAckException(string message) : base(message) { }
    }
}
