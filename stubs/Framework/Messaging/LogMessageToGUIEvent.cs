// Stand-in for the maker's framework (Tsg.Messaging), which cannot be had: written from its callers.
namespace Tsg.Messaging
{
    /// <summary>
    /// Asks a screen to list a log message.
    /// </summary>
    public class LogMessageToGUIEvent
    {
        private Enums.GUILogType m_logType;
        private string m_source;
        private string m_message;

        public LogMessageToGUIEvent(Enums.GUILogType logType, string source, string message)
        {
            m_logType = logType;
            m_source = source;
            m_message = message;
        }

        public Enums.GUILogType LogType
        {
            get { return m_logType; }
        }

        public string Source
        {
            get { return m_source; }
        }

        public string Message
        {
            get { return m_message; }
        }
    }
}
