/*
 * Serializes a tree of line status data both as binary and as XML. TipsStatusStructured holds
 * lines, and each LineStatusStructured holds its print controllers and one
 * LineJobStatusStructured. Every level writes its own fields and then delegates to its children,
 * so Read must consume fields in exactly the order Write produced them. Lists are written as an
 * Int32 count followed by the items, and text fields as fixed-width ASCII padded with NUL
 * characters. Both Read and ReadXml replace existing content, so an instance can be reused for
 * each incoming message.
 */
using System;
using System.Collections.Generic;
using Tsg.IO;
using System.Xml;
using System.ComponentModel;

namespace TIPSSystem.SimpleIps
{
    [TypeConverter(typeof(TipsStatusConverter))]
    [Description("Expand to see something")]
    public class TipsStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        [TypeConverter(typeof(LineStatusCollectionConverter))]
        [Description("Expand to see something")]
        public List<LineStatusStructured> Lines { get; set; }

        public TipsStatusStructured()
        {
            Lines = new List<LineStatusStructured>();
        }

        /// <summary>
        /// With two lines, this writes the Int32 2 followed by each line's full record; Read takes
        /// the count back and reads exactly that many records.
        /// </summary>
        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(this.Lines.Count);
            foreach (LineStatusStructured line in Lines)
            {
                line.Write(writer);
            }
        }

        public void Read(TsgBinaryReader reader)
        {
            Lines.Clear();
            int cnt = reader.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                LineStatusStructured line = new LineStatusStructured();
                line.Read(reader);
                Lines.Add(line);
            }
        }

        /// <summary>
        /// Expects the element that holds the Lines child, because WriteXml writes Lines inside
        /// whatever element the caller opened and adds no wrapper of its own. If Lines is missing,
        /// cmdElement becomes null and the next call throws NullReferenceException.
        /// </summary>
        public void ReadXml(XmlElement cmdElement)
        {
            Lines.Clear();
            cmdElement = cmdElement["Lines"];
            // GetElementsByTagName matches LineStatus elements at any depth below Lines, not only
            // direct children.
            XmlNodeList lst = cmdElement.GetElementsByTagName("LineStatus");
            LineStatusStructured line;
            foreach (XmlNode node in lst)
            {
                line = new LineStatusStructured();
                line.ReadXml(node as XmlElement);
                Lines.Add(line);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Lines");
            foreach (LineStatusStructured line in Lines)
            {
                line.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One production line: its number, short name, print controllers and current job. The
    /// constructor creates the list and the job status, so Write never meets a null list or job
    /// status.
    /// </summary>
    public class LineStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        public int LineNumber { get; set; }
        public string ShortName { get; set; }

        [TypeConverter(typeof(PrintControllerCollectionConverter))]
        [Description("Expand to see something")]
        public List<PrintControllerStatusStructured> PrintControllers { get; set; }
        public LineJobStatusStructured JobStatus { get; set; }

        public LineStatusStructured()
        {
            PrintControllers = new List<PrintControllerStatusStructured>();
            JobStatus = new LineJobStatusStructured();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write(LineNumber);
            // ShortName takes a fixed 64-character NUL-padded field, so every line record has the
            // same size up to the controller list; Read takes back the same 64 characters.
            writer.WriteAsciiFixedLength(ShortName, 64, '\0', true);
            writer.Write(PrintControllers.Count);
            foreach (PrintControllerStatusStructured pc in PrintControllers)
            {
                pc.Write(writer);
            }
            JobStatus.Write(writer);
        }

        public void Read(TsgBinaryReader reader)
        {
            LineNumber = reader.ReadInt32();
            ShortName = reader.ReadAscii(64, true);
            PrintControllers.Clear();
            int cnt = reader.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                PrintControllerStatusStructured pcs = new PrintControllerStatusStructured();
                pcs.Read(reader);
                PrintControllers.Add(pcs);
            }
            // A new job status object is made before reading, so an object handed out earlier is
            // not changed in place.
            JobStatus = new LineJobStatusStructured();
            JobStatus.Read(reader);
        }

        public void ReadXml(XmlElement cmdElement)
        {
            // Each named child must be present, because a missing element makes the indexer return
            // null and the access throw. LineNumber must parse as an Int32.
            this.LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerText);
            this.ShortName = cmdElement["ShortName"].InnerText;

            PrintControllers.Clear();
            XmlNodeList lst = cmdElement["PrintControllers"].GetElementsByTagName("PrintController");
            PrintControllerStatusStructured pcs;
            foreach (XmlNode node in lst)
            {
                pcs = new PrintControllerStatusStructured();
                pcs.ReadXml(node as XmlElement);
                PrintControllers.Add(pcs);
            }

            JobStatus = new LineJobStatusStructured();
            JobStatus.ReadXml(cmdElement["LineJobStatus"]);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes LineNumber, ShortName, PrintControllers and LineJobStatus inside one
            // LineStatus element, the same names ReadXml looks up.
            writer.WriteStartElement("LineStatus");
            writer.WriteElementString("LineNumber", this.LineNumber.ToString());
            writer.WriteElementString("ShortName", this.ShortName);
            writer.WriteStartElement("PrintControllers");
            foreach (PrintControllerStatusStructured pc in PrintControllers)
            {
                pc.WriteXml(writer);
            }
            writer.WriteEndElement();
            JobStatus.WriteXml(writer);
            writer.WriteEndElement();

        }
    }

    /// <summary>
    /// Status of one print controller: its short name, IP address, imager status and hardware
    /// status, serialized in that order in both formats.
    /// </summary>
    [TypeConverter(typeof(PrintControllerConverter))]
    [Description("Expand to see something")]
    public class PrintControllerStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        public string ShortName { get; set; }
        public System.Net.IPAddress IP { get; set; }
        [TypeConverter(typeof(ImagerStatusConverter))]
        [Description("Expand to see something")]
        public V4Communications.ImagerStatus ImagerStatus { get; set; }
        [TypeConverter(typeof(StatusConverter))]
        [Description("Expand to see something")]
        public Hardware.Status Status { get; set; }

        public PrintControllerStatusStructured()
        {
            ImagerStatus = new V4Communications.ImagerStatus();
            Status = new Hardware.Status();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.WriteAsciiFixedLength(ShortName, 64, '\0', true);
            // The address goes through the writer's own IPAddress overload and comes back through
            // ReadIPAddress, so the two must stay paired.
            writer.Write(IP);
            ImagerStatus.Write(writer);
            Status.Write(writer);
        }

        public void Read(TsgBinaryReader reader)
        {
            ShortName = reader.ReadAscii(64, true);
            IP = reader.ReadIPAddress();
            ImagerStatus = new V4Communications.ImagerStatus();
            ImagerStatus.Read(reader);
            Status = new Hardware.Status();
            Status.Read(reader);
        }

        public void ReadXml(XmlElement cmdElement)
        {
            ShortName = cmdElement["ShortName"].InnerText;
            // IPAddress.Parse throws FormatException when the IP text is not a valid address.
            IP = System.Net.IPAddress.Parse(cmdElement["IP"].InnerText);

            ImagerStatus = new V4Communications.ImagerStatus();
            ImagerStatus.ReadXml(cmdElement["ImagerStatus"]);

            Status = new Hardware.Status();
            Status.ReadXml(cmdElement["Status"]);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PrintController");
            writer.WriteElementString("ShortName", ShortName);
            // IP must be set before writing; a null address throws here.
            writer.WriteElementString("IP", IP.ToString());
            this.ImagerStatus.WriteXml(writer);
            this.Status.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Job state of a line. The binary form carries the job name, file name, location, type, loaded
    /// flag, three times and the stop reason; the XML form also carries the job file's
    /// RemoteVariables.
    /// </summary>
    [TypeConverter(typeof(JobStatusConverter))]
    [Description("Expand to see something")]
    public class LineJobStatusStructured : IBinaryReadWrite, IXmlReadWrite
    {
        public string jobName { get; set; }
        public Jobs.JobFileInfo jobFileInfo { get; set; }
        public bool jobLoaded { get; set; }
        public DateTime startTime { get; set; }
        public DateTime stopTime { get; set; }
        public string stopReason { get; set; }
        public DateTime jobCompileTime { get; set; }

        public LineJobStatusStructured()
        {
            jobFileInfo = new Jobs.JobFileInfo();
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.WriteAsciiFixedLength(jobName, 64, '\0', true);
            writer.WriteAsciiFixedLength(jobFileInfo.JobName, 64, '\0', true);
            // Location and Type are stored as their enum names in 64-character fields. Read turns
            // them back with a case-sensitive Enum.Parse, so renaming an enum member breaks
            // reading data written earlier.
            writer.WriteAsciiFixedLength(jobFileInfo.Location.ToString(), 64, '\0', true);
            writer.WriteAsciiFixedLength(jobFileInfo.Type.ToString(), 64, '\0', true);
            writer.Write(this.jobLoaded);
            // Times are formatted by DateTimeHelper into fields of Defines.DateTimeLength
            // characters and parsed back with the matching ToDateTime.
            writer.WriteAsciiFixedLength(V4Communications.DateTimeHelper.ToString(startTime), V4Communications.Defines.DateTimeLength, '\0', true);
            writer.WriteAsciiFixedLength(V4Communications.DateTimeHelper.ToString(stopTime), V4Communications.Defines.DateTimeLength, '\0', true);
            writer.WriteAsciiFixedLength(stopReason, 64, '\0', true);
            writer.WriteAsciiFixedLength(V4Communications.DateTimeHelper.ToString(jobCompileTime), V4Communications.Defines.DateTimeLength, '\0', true);
        }

        public void Read(TsgBinaryReader reader)
        {
            jobName = reader.ReadAscii(64, true);
            // jobFileInfo is filled in place, not replaced, so anything the binary form does not
            // carry, such as RemoteVariables, keeps its earlier value.
            jobFileInfo.JobName = reader.ReadAscii(64, true);
            jobFileInfo.Location = (Jobs.JobFileInfo.JobLocation)Enum.Parse(typeof(Jobs.JobFileInfo.JobLocation), reader.ReadAscii(64, true), false);
            jobFileInfo.Type = (Jobs.JobFileInfo.JobType)Enum.Parse(typeof(Jobs.JobFileInfo.JobType), reader.ReadAscii(64, true), false);
            jobLoaded = reader.ReadBoolean();
            startTime = V4Communications.DateTimeHelper.ToDateTime(reader.ReadAscii(V4Communications.Defines.DateTimeLength, true));
            stopTime = V4Communications.DateTimeHelper.ToDateTime(reader.ReadAscii(V4Communications.Defines.DateTimeLength, true));
            stopReason = reader.ReadAscii(64, true);
            jobCompileTime = V4Communications.DateTimeHelper.ToDateTime(reader.ReadAscii(V4Communications.Defines.DateTimeLength, true));
        }
        public void ReadXml(XmlElement cmdElement)
        {
            // Element names contain dots, such as JobFileInfo.Location. They are valid XML names
            // and must match WriteXml exactly, and any missing element throws.
            this.jobName = cmdElement["JobName"].InnerText;
            this.jobFileInfo.JobName = cmdElement["JobFileInfo.JobName"].InnerText;
            this.jobFileInfo.Location = (Jobs.JobFileInfo.JobLocation)Enum.Parse(typeof(Jobs.JobFileInfo.JobLocation), cmdElement["JobFileInfo.Location"].InnerText, false);
            this.jobFileInfo.Type = (Jobs.JobFileInfo.JobType)Enum.Parse(typeof(Jobs.JobFileInfo.JobType), cmdElement["JobFileInfo.Type"].InnerText, false);
            // RemoteVariables is cleared and handed the whole element's XML through
            // SetRemoteVariablesXML; it then receives each child element as a name and text pair.
            jobFileInfo.RemoteVariables.Clear();
            jobFileInfo.SetRemoteVariablesXML(cmdElement["JobFileInfo.RemoteVariables"].OuterXml);
            XmlNodeList nodeList = cmdElement["JobFileInfo.RemoteVariables"].ChildNodes;
            foreach (XmlNode node in nodeList)
            {
                jobFileInfo.RemoteVariables.Add(node.Name, node.InnerText);
            }
            // Convert.ToBoolean accepts the True or False text that bool.ToString writes, in any
            // letter case.
            this.jobLoaded = Convert.ToBoolean(cmdElement["JobLoaded"].InnerText);
            this.startTime = V4Communications.DateTimeHelper.ToDateTime(cmdElement["StartTime"].InnerText);
            this.stopTime = V4Communications.DateTimeHelper.ToDateTime(cmdElement["StopTime"].InnerText);
            this.stopReason = cmdElement["StopReason"].InnerText;
            this.jobCompileTime = V4Communications.DateTimeHelper.ToDateTime(cmdElement["JobCompileTime"].InnerText);
        }
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("LineJobStatus");
            writer.WriteElementString("JobName", jobName);
            writer.WriteElementString("JobFileInfo.JobName", jobFileInfo.JobName);
            writer.WriteElementString("JobFileInfo.Location", jobFileInfo.Location.ToString());
            writer.WriteElementString("JobFileInfo.Type", jobFileInfo.Type.ToString());
            writer.WriteStartElement("JobFileInfo.RemoteVariables");
            // Each remote variable key becomes an element name, so a key that is not a valid XML
            // name makes the writer throw.
            foreach (string key in jobFileInfo.RemoteVariables.Keys)
            {
                writer.WriteElementString(key, jobFileInfo.RemoteVariables[key]);
            }
            writer.WriteEndElement();
            writer.WriteElementString("JobLoaded", jobLoaded.ToString());
            writer.WriteElementString("StartTime", V4Communications.DateTimeHelper.ToString(startTime));
            writer.WriteElementString("StopTime", V4Communications.DateTimeHelper.ToString(stopTime));
            writer.WriteElementString("StopReason", stopReason);
            writer.WriteElementString("JobCompileTime", V4Communications.DateTimeHelper.ToString(jobCompileTime));

            writer.WriteEndElement();
        }
    }
}
