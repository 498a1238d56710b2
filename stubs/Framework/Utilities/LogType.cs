// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
namespace Tsg.Utilities
{
    /// <summary>
    /// Kind of a log line; also the Logger's level. The tens digit is the verbosity: errors 0,
    /// warnings 1, information 2, debugging 3, verbose 4.
    /// </summary>
    public enum LogType
    {
        FATAL_ERROR = 0,
        ERROR = 1,
        Error = 2,
        SystemAlarm = 3,

        WARNING = 10,
        Warning = 11,
        Warn = 12,

        INFO = 20,
        Info = 21,
        Informational = 22,
        Log = 23,
        EVENT = 24,
        CONFIG = 25,
        TestTrack = 26,

        DEBUG = 30,
        Debug = 31,
        DEBUG_INFO = 32,
        DebugLog = 33,
        Trace = 34,
        PerJob = 35,

        VERBOSE_LOG_MESSAGE = 40,
        Verbose = 41,
        Traffic = 42
    }
}
