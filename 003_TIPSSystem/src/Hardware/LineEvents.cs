using System;
using TIPSSystem.Jobs;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Tells that the status of a print controller or line changed; fired with its Guid as
    /// source.
    /// </summary>
    public class UpdateStatusEvent
    {
        public Guid Guid { get; private set; }

        public UpdateStatusEvent()
        {
        }

        public UpdateStatusEvent(Guid guid)
        {
            Guid = guid;
        }
    }

    /// <summary>
    /// Asks the controller to start: fired once the singletons are created.
    /// </summary>
    public class StartControllerEvent
    {
    }

    /// <summary>
    /// Tells that a line was restarted after its configuration changed.
    /// </summary>
    public class LineRestartedEvent
    {
        public Guid LineId { get; private set; }

        public LineRestartedEvent(Guid lineId)
        {
            LineId = lineId;
        }
    }

    /// <summary>
    /// Asks the line to purge the pens of all its print controllers.
    /// </summary>
    public class PurgePensEvent
    {
        public Guid LineId { get; private set; }

        public PurgePensEvent(Guid lineId)
        {
            LineId = lineId;
        }
    }

    /// <summary>
    /// A Simple IPS DirConfig changed the vertical resolution of the lines.
    /// </summary>
    public class DirConfigChangedEvent
    {
        public VerticalResolution VericalResolution { get; set; }
    }

    /// <summary>
    /// Tells that a line loaded a job.
    /// </summary>
    public class JobLoadedEvent
    {
        public Guid LineId { get; private set; }
        public JobFileInfo Job { get; private set; }

        public JobLoadedEvent(Guid lineId, JobFileInfo jobFileInfo)
        {
            LineId = lineId;
            Job = jobFileInfo;
        }
    }

    /// <summary>
    /// Tells that a line unloaded its job.
    /// </summary>
    public class JobUnloadedEvent
    {
        public Guid LineId { get; private set; }
        public JobFileInfo Job { get; private set; }

        public JobUnloadedEvent(Guid lineId, JobFileInfo jobFileInfo)
        {
            LineId = lineId;
            Job = jobFileInfo;
        }
    }
}
