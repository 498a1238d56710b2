/*
 * Holds one reported error or warning: the code pair, its type, source and line, a description
 * looked up once when built, and a timestamp that is reset whenever Action is set. Two records are
 * equal when Code, Source and LineId match; firmware code, type, time and action are not compared.
 */
using System;

namespace TIPSSystem.Utilities
{
    public class ErrorRecord : IEquatable<ErrorRecord>
    {
        private int m_code;
        private uint m_firmwareErrorCode;
        private ErrorType m_type;
        private string m_source;
        private Guid m_lineId;
        private string m_description;
        private DateTime m_time;
        private ErrorAction m_action;

        public int Code
        {
            get { return m_code; }
        }

        public uint FirmwareErrorCode
        {
            get { return m_firmwareErrorCode; }
            // Code is fixed after construction but the firmware code can change; Description is
            // not looked up again when it does.
            set { m_firmwareErrorCode = value; }
        }

        public ErrorType ErrorType
        {
            get { return m_type; }
        }

        public string Source
        {
            get { return m_source; }
        }

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public DateTime Time
        {
            get { return m_time; }
        }

        public ErrorAction Action
        {
            get { return m_action; }
            // Every assignment, even of the same value, moves Time to the current local time, so
            // Time reflects the latest action rather than when the record was made.
            set
            {
                m_action = value;
                m_time = DateTime.Now;
            }
        }

        public ErrorRecord(int code, uint firmwareCode, ErrorType type, string source, Guid lineId)
        {
            m_code = code;
            m_firmwareErrorCode = firmwareCode;
            m_type = type;
            m_source = source;
            m_lineId = lineId;
            // Both codes are passed, so the description depends on the firmware code given at
            // construction.
            m_description = ErrorAndWarningCodes.GetDescription(code, firmwareCode);
            m_time = DateTime.Now;
            m_action = ErrorAction.New;
        }

        public override bool Equals(object right)
        {
            if (object.ReferenceEquals(right, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, right))
            {
                return true;
            }

            ErrorRecord other = right as ErrorRecord;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Returns false for null; otherwise equal exactly when Code, Source and LineId all match.
        /// </summary>
        public bool Equals(ErrorRecord right)
        {
            if (object.ReferenceEquals(right, null))
            {
                return false;
            }

            if (Code != right.Code || Source != right.Source || LineId != right.LineId)
            {
                return false;
            }

            return true;
        }
    }
}
