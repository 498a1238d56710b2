/*
 * Holds mutable error and warning counts, both zero at construction, with the line Guid passed to
 * the constructor.
 */
using System;

namespace TIPSSystem.Utilities
{
    public class ErrorCounts
    {
        Guid m_lineId;
        int m_errors;
        int m_warnings;
        public int Errors
        {
            get { return m_errors; }
            set { m_errors = value; }
        }
        public int Warnings
        {
            get { return m_warnings; }
            set { m_warnings = value; }
        }
        public ErrorCounts(Guid lineId)
        {
            m_lineId = lineId;
            m_errors = 0;
            m_warnings = 0;
        }
    }
}
