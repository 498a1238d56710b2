/*
 * An immutable notice that a line's configuration changed. It carries the line Guid, whether the
 * line must restart, and whether hardware configuration must be sent, all fixed at construction.
 */
using System;

namespace TIPSSystem.Configuration
{
	public class LineConfigChangedEvent
	{
        private Guid m_lineId;
        private bool m_restartLine;
        private bool m_sendHWConfiguration;

        public Guid LineId
        {
            get
            {
                return m_lineId;
            }
        }

        public bool RestartLine
        {
            get
            {
                return m_restartLine;
            }
        }

        public bool SendHWConfiguration
        {
            get
            {
                return m_sendHWConfiguration;
            }
        }

        public LineConfigChangedEvent(Guid lineId, bool restartLine)
        {
            m_lineId = lineId;
            m_restartLine = restartLine;
            // This two-argument form never requests sending the hardware configuration.
            m_sendHWConfiguration = false;
        }

        public LineConfigChangedEvent(Guid lineId, bool restartLine, bool sendConfig)
        {
            m_lineId = lineId;
            m_restartLine = restartLine;
            m_sendHWConfiguration = sendConfig;
        }
	}
}
