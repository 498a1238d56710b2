// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tsg.Utilities
{
    /// <summary>
    /// Appends log lines to &lt;temp folder&gt;/&lt;program name&gt;.log and keeps the last
    /// lines in memory for WriteLastNLogs. A line is kept only when its type is no more verbose
    /// than LogLevel (see LogType).
    /// </summary>
    public class Logger
    {
        private const int LAST_N = 5000;

        private static readonly Logger s_current = new Logger();

        private LogType m_logLevel;
        private string m_filePathLastNLogs;
        private string m_filePath;
        private StreamWriter m_writer;
        private Queue<string> m_lastLines;

        private Logger()
        {
            m_logLevel = LogType.PerJob;
            m_filePath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
            m_filePathLastNLogs = Path.GetTempPath();
            m_lastLines = new Queue<string>();
        }

        public static Logger Current
        {
            get { return s_current; }
        }

        public LogType LogLevel
        {
            get { return m_logLevel; }
            set { m_logLevel = value; }
        }

        /// <summary>
        /// Folder that WriteLastNLogs writes into.
        /// </summary>
        public string FilePathLastNLogs
        {
            get { return m_filePathLastNLogs; }
            set { m_filePathLastNLogs = value; }
        }

        public static void AddLog(LogType type, string source, string format, params object[] args)
        {
            s_current.Add(type, source, (args == null || args.Length == 0) ? format : string.Format(format, args));
        }

        public static void AddLog(Exception exception, string source, string format, params object[] args)
        {
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            s_current.Add(LogType.Error, source, text + ": " + exception);
        }

        /// <summary>
        /// Logs the bytes as hex.
        /// </summary>
        public static void AddLogBytes(LogType type, string source, byte[] bytes)
        {
            s_current.Add(type, source, BitConverter.ToString(bytes).Replace('-', ' '));
        }

        /// <summary>
        /// Writes the kept lines to LastNLogs_&lt;time&gt;.log in FilePathLastNLogs.
        /// </summary>
        public static void WriteLastNLogs()
        {
            string[] lines;
            lock (s_current)
            {
                lines = s_current.m_lastLines.ToArray();
            }
            string name = string.Format("LastNLogs_{0:yyyyMMdd_HHmmss}.log", DateTime.Now);
            File.WriteAllLines(Path.Combine(s_current.m_filePathLastNLogs, name), lines);
        }

        private void Add(LogType type, string source, string text)
        {
            if ((int)type / 10 > (int)m_logLevel / 10)
            {
                return;
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, type, source, text);
            lock (this)
            {
                m_lastLines.Enqueue(line);
                if (m_lastLines.Count > LAST_N)
                {
                    m_lastLines.Dequeue();
                }
                try
                {
                    if (m_writer == null)
                    {
                        FileStream stream = new FileStream(m_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        m_writer = new StreamWriter(stream, Encoding.UTF8);
                        m_writer.AutoFlush = true;
                    }
                    m_writer.WriteLine(line);
                }
                catch (IOException)
                {
                    // The in-memory lines are still kept when the file cannot be written.
                }
            }
        }
    }
}
