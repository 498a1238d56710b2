/*
 * Carries a request to load XML job records onto one or more lines, with an optional auto-start
 * and its timeout. Validate checks the line numbers against the running TipsController's line
 * count and checks the jobs before anything is acted on. The binary and XML forms write and read
 * the same fields in the same order. Reading clears both lists first, so a command object can be
 * refilled from a new message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Tsg.IO;
using TIPSSystem.Hardware;
using TIPSSystem.Utilities;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// LoadRunXMLJob command (SIMPLE IPS command 32): XML jobs for the print heads of the given
    /// lines, loaded and optionally started.
    /// </summary>
    [Serializable]
    public class LoadRunXMLJobCmd : BaseCmd, IToDirector
    {
        public List<int> LineNumbers { get; set; }
        public bool AutoStartPrint { get; set; }
        public int AutoStartTimeoutInSeconds { get; set; }
        public List<XMLJobRecord> JetEngineJobs { get; set; }

        public LoadRunXMLJobCmd()
            : this(Guid.NewGuid())
        {
        }

        public LoadRunXMLJobCmd(Guid guid)
            : base(SimpleIpsCommand.LoadRunXMLJob, guid)
        {
            // Both lists start empty so Validate and OnWrite can count them on a new command
            // without null checks.
            this.LineNumbers = new List<int>();
            this.JetEngineJobs = new List<XMLJobRecord>();
        }

        /// <summary>
        /// Checks the request before any job file is written: every line must exist, there must
        /// be jobs, each with text, and an auto-start needs a timeout.
        /// </summary>
        public bool Validate(out ErrorType errorType, out int code, out string text)
        {
            // These are the values a caller sees when true is returned: Unknown, 0 and an empty
            // text.
            errorType = ErrorType.Unknown;
            code = 0;
            text = "";

            // Checks run in a fixed order and the first failure returns at once, so one problem is
            // reported per call. Line and missing-job problems are warnings, while a missing job
            // text or timeout is an error.
            if (this.LineNumbers.Count == 0)
            {
                errorType = ErrorType.Warning;
                code = ErrorAndWarningCodes.INVALID_LINE_WARNING;
                text = "LineNumbers";
                return false;
            }

            foreach (int lineNumber in this.LineNumbers)
            {
                // Line numbers are 1-based: with 4 line controllers, 1 to 4 pass, and 0 or 5 fail
                // with that number as the text.
                if (lineNumber < 1 || lineNumber > TipsController.Current.LineControllers.Count)
                {
                    errorType = ErrorType.Warning;
                    code = ErrorAndWarningCodes.INVALID_LINE_WARNING;
                    text = lineNumber.ToString();
                    return false;
                }
            }

            if (this.JetEngineJobs.Count == 0)
            {
                errorType = ErrorType.Warning;
                code = ErrorAndWarningCodes.MISSING_JOBS_WARNING;
                text = "JetEngineJobs";
                return false;
            }

            foreach (XMLJobRecord record in this.JetEngineJobs)
            {
                if (String.IsNullOrEmpty(record.JobRecordText))
                {
                    errorType = ErrorType.Error;
                    code = ErrorAndWarningCodes.INVALID_PARAMETER_ERROR;
                    text = "JobRecordText";
                    return false;
                }
            }

            // The timeout is checked only when auto-start is requested; without it, 0 or a
            // negative timeout passes.
            if (this.AutoStartPrint && this.AutoStartTimeoutInSeconds <= 0)
            {
                errorType = ErrorType.Error;
                code = ErrorAndWarningCodes.INVALID_PARAMETER_ERROR;
                text = "AutoStartTimeoutInSeconds";
                return false;
            }

            return true;
        }

        public override void OnWrite(TsgBinaryWriter writer)
        {
            // Each list goes out as an Int32 count followed by its items, which OnRead reads back
            // to size its loops.
            writer.Write(this.LineNumbers.Count);
            foreach (int lineNumber in this.LineNumbers)
            {
                writer.Write(lineNumber);
            }
            writer.Write(this.AutoStartPrint);
            writer.Write(this.AutoStartTimeoutInSeconds);
            writer.Write(this.JetEngineJobs.Count);
            foreach (XMLJobRecord record in this.JetEngineJobs)
            {
                // The job name takes a fixed 64-byte ASCII field padded with '\0', matched by
                // ReadAscii(64, true) in OnRead, so the field order here and there must stay the
                // same.
                writer.WriteAsciiFixedLength(record.JobName, 64, '\0', true);
                writer.Write(record.JetEngineNumber);
                writer.Write(record.VericalDPI);
                writer.Write(record.HorizontalDPI);
                writer.Write(record.JobRecordText);
            }
        }

        public override void OnRead(TsgBinaryReader reader)
        {
            this.LineNumbers.Clear();
            // The count comes straight from the stream, so a negative count runs the loop zero
            // times and adds nothing.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                this.LineNumbers.Add(reader.ReadInt32());
            }
            this.AutoStartPrint = reader.ReadBoolean();
            this.AutoStartTimeoutInSeconds = reader.ReadInt32();
            this.JetEngineJobs.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                XMLJobRecord record = new XMLJobRecord();
                record.JobName = reader.ReadAscii(64, true);
                record.JetEngineNumber = reader.ReadInt32();
                record.VericalDPI = reader.ReadInt32();
                record.HorizontalDPI = reader.ReadInt32();
                record.JobRecordText = reader.ReadString();
                this.JetEngineJobs.Add(record);
            }
        }

        // The job text is written escaped (a job file may start with its own XML declaration),
        // so a sender may also put it in a CDATA section.
        public override void OnWrite(XmlWriter writer)
        {
            // WriteFullEndElement writes an explicit closing tag even when a list is empty, so an
            // empty list appears as an open and close tag pair rather than a self-closing element.
            writer.WriteStartElement("LineNumbers");
            foreach (int lineNumber in this.LineNumbers)
            {
                writer.WriteElementString("LineNumber", lineNumber.ToString());
            }
            writer.WriteFullEndElement();
            writer.WriteElementString("AutoStartPrint", this.AutoStartPrint.ToString());
            writer.WriteElementString("AutoStartTimeoutInSeconds", this.AutoStartTimeoutInSeconds.ToString());
            writer.WriteStartElement("JetEngineJobs");
            foreach (XMLJobRecord record in this.JetEngineJobs)
            {
                writer.WriteStartElement("JetEngineJob");
                writer.WriteElementString("JobName", record.JobName);
                writer.WriteElementString("JetEngineNumber", record.JetEngineNumber.ToString());
                writer.WriteElementString("VericalDPI", record.VericalDPI.ToString());
                writer.WriteElementString("HorizontalDPI", record.HorizontalDPI.ToString());
                writer.WriteElementString("JobRecordText", record.JobRecordText);
                writer.WriteFullEndElement();
            }
            writer.WriteFullEndElement();
        }

        public override void OnRead(XmlElement cmdElement)
        {
            this.LineNumbers.Clear();
            // Each top-level element is found by name, and an absent one makes the indexer return
            // null, so the read throws. GetElementsByTagName also matches descendants at any
            // depth, not just direct children.
            foreach (XmlNode node in cmdElement["LineNumbers"].GetElementsByTagName("LineNumber"))
            {
                this.LineNumbers.Add(Convert.ToInt32(node.InnerText));
            }
            this.AutoStartPrint = Convert.ToBoolean(cmdElement["AutoStartPrint"].InnerText);
            // Convert.ToInt32 throws FormatException on non-numeric text, so a malformed element
            // stops the read partway, after earlier fields were already set.
            this.AutoStartTimeoutInSeconds = Convert.ToInt32(cmdElement["AutoStartTimeoutInSeconds"].InnerText);
            this.JetEngineJobs.Clear();
            foreach (XmlNode node in cmdElement["JetEngineJobs"].GetElementsByTagName("JetEngineJob"))
            {
                XMLJobRecord record = new XMLJobRecord();
                record.JobName = node["JobName"].InnerText;
                record.JetEngineNumber = Convert.ToInt32(node["JetEngineNumber"].InnerText);
                record.VericalDPI = Convert.ToInt32(node["VericalDPI"].InnerText);
                record.HorizontalDPI = Convert.ToInt32(node["HorizontalDPI"].InnerText);
                // InnerText returns unescaped text, so job text sent escaped or inside CDATA comes
                // back as the same string.
                record.JobRecordText = node["JobRecordText"].InnerText;
                this.JetEngineJobs.Add(record);
            }
        }
    }
}
