/*
 * Builds a snapshot of each line's configuration, print controllers and current job into a
 * TipsStatusStructured, then leaves the binary and XML reading and writing of the body entirely to
 * that object. The controller constructor chains to the guid constructor first, so TipsStatus
 * exists before lines are added to it. The read methods fill the existing TipsStatus rather than
 * replacing it.
 */
using System;
using System.Xml;
using Tsg.IO;
using TIPSSystem.Hardware;
using TIPSSystem.Jobs;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// LineStatusResponse command (SIMPLE IPS command 17): the status of every line, its print
    /// controllers and its job.
    /// </summary>
    [Serializable]
    public class LineStatusResponseCmd : BaseCmd, IFromDirector
    {
        public TipsStatusStructured TipsStatus { get; set; }

        public LineStatusResponseCmd()
            : this(Guid.NewGuid())
        {
        }

        public LineStatusResponseCmd(Guid guid)
            : base(SimpleIpsCommand.LineStatusResponse, guid)
        {
            // The empty status is what OnRead fills, so a command made for reading must be created
            // through this constructor or the default one.
            this.TipsStatus = new TipsStatusStructured();
        }

        /// <summary>
        /// Takes the current status of the controller's lines.
        /// </summary>
        public LineStatusResponseCmd(TipsController controller)
            : this(Guid.NewGuid())
        {
            // Lines are added in the order LineControllers gives them, and none is skipped or
            // filtered.
            foreach (LineController lineCtrl in controller.LineControllers)
            {
                LineStatusStructured line = new LineStatusStructured();
                line.LineNumber = lineCtrl.Configuration.LineNumber;
                line.ShortName = lineCtrl.Configuration.ShortName;

                foreach (PrintController pc in lineCtrl.PrintControllers)
                {
                    PrintControllerStatusStructured pcs = new PrintControllerStatusStructured();
                    pcs.ShortName = pc.Configuration.ShortName;
                    pcs.IP = pc.Configuration.IPAddress;
                    pcs.ImagerStatus = pc.ImagerStatus;
                    pcs.Status = pc.CurrentStatus;
                    line.PrintControllers.Add(pcs);
                }

                // CurrentJob is used without a null check, so each line needs a job object even
                // when nothing is loaded.
                LineJob job = lineCtrl.CurrentJob;
                line.JobStatus.jobName = job.JobName;
                // No JobFileInfo until a job is loaded.
                line.JobStatus.jobFileInfo = job.JobFileInfo ?? new JobFileInfo();
                line.JobStatus.jobLoaded = job.JobLoaded;
                line.JobStatus.startTime = job.StartTime;
                line.JobStatus.stopTime = job.StopTime;
                line.JobStatus.stopReason = job.StopReason;
                line.JobStatus.jobCompileTime = job.JobCompileTime;

                this.TipsStatus.Lines.Add(line);
            }
        }

        /// <summary>
        /// The body layout, binary or XML, is whatever TipsStatusStructured writes, and its reads
        /// must stay matched to its writes.
        /// </summary>
        public override void OnWrite(TsgBinaryWriter writer)
        {
            this.TipsStatus.Write(writer);
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.TipsStatus.Read(reader);
        }

        public override void OnWrite(XmlWriter writer)
        {
            this.TipsStatus.WriteXml(writer);
        }

        public override void OnRead(XmlElement cmdElement)
        {
            this.TipsStatus.ReadXml(cmdElement);
        }
    }
}
