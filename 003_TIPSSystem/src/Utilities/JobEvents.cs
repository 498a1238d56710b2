using System;
using TIPSSystem.Jobs;

namespace TIPSSystem.Utilities
{
    /// <summary>
    /// A line stopped printing.
    /// </summary>
    public class PrintingStoppedEvent
    {
        public Guid LineId { get; private set; }

        public PrintingStoppedEvent(Guid lineId)
        {
            LineId = lineId;
        }
    }

    /// <summary>
    /// A line reached ReadyToPrint or Printing after a job start.
    /// </summary>
    public class StartJobCompletedEvent
    {
        public int LineNumber { get; set; }
    }

    /// <summary>
    /// Asks a line to load its last job at start-up, and to start printing it when AutoStartPrint
    /// is set.
    /// </summary>
    public class AutoLoadJobEvent
    {
        public bool AutoStartPrint { get; set; }
        public JobFileInfo JobFileInfo { get; set; }
        public Guid LineGuid { get; set; }
    }

    /// <summary>
    /// Asks a line to stop the job it was printing at start-up, before its last job is loaded.
    /// </summary>
    public class AutoLoad_StopJobEvent
    {
    }
}
