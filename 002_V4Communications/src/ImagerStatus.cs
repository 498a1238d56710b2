using System;
using System.Collections.Generic;
using System.Xml;
using Tsg.IO;

namespace V4Communications
{
    /// <summary>
    /// Body of QUERY_STATUS_RESPONSE: engine state, error and warning codes, encoder rate, pages
    /// printed, bulk ink flag, the running job's name and start time, then four pen statuses
    /// (A to D). The binary form is also re-sent to Simple IPS clients.
    /// </summary>
    public class ImagerStatus : IBinaryReadWrite, IXmlReadWrite
    {
        private const int PEN_COUNT = 4;

        private bool m_bulkInkEmpty;

        public ImagerState State { get; set; }
        public uint ErrorCode { get; set; }
        public uint WarningCode { get; set; }
        public uint EncoderRate { get; set; }
        public uint PagesPrinted { get; set; }
        public string JobName { get; set; }
        public DateTime JobStartTime { get; set; }
        public List<PenStatus> PenStatusList { get; private set; }

        public ImagerStatus()
        {
            State = ImagerState.Unknown;
            JobName = "";
            JobStartTime = DateTime.MinValue;
            PenStatusList = new List<PenStatus>();
            for (int i = 0; i < PEN_COUNT; i++)
            {
                PenStatusList.Add(new PenStatus());
            }
        }

        public bool IsBulkInkEmpty()
        {
            return m_bulkInkEmpty;
        }

        /// <summary>
        /// The job name without the extension and without the "_n" that each controller's job
        /// file carries (name_n.ijs for controller n).
        /// </summary>
        public string GetRawJobName(int printControllerNumber)
        {
            string name = JobName;
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                name = name.Substring(0, dot);
            }
            string suffix = "_" + printControllerNumber;
            if (name.EndsWith(suffix))
            {
                name = name.Substring(0, name.Length - suffix.Length);
            }
            return name;
        }

        /// <summary>
        /// Copies every field. The pen statuses are copied too, so the two objects share none.
        /// </summary>
        public void CopyStatus(ImagerStatus status)
        {
            State = status.State;
            ErrorCode = status.ErrorCode;
            WarningCode = status.WarningCode;
            EncoderRate = status.EncoderRate;
            PagesPrinted = status.PagesPrinted;
            m_bulkInkEmpty = status.m_bulkInkEmpty;
            JobName = status.JobName;
            JobStartTime = status.JobStartTime;
            for (int i = 0; i < PEN_COUNT; i++)
            {
                PenStatusList[i] = status.PenStatusList[i].Clone();
            }
        }

        /// <summary>
        /// Takes a new reading from the engine. The engine does not work out ink levels, so the
        /// low and empty flags the host set stay set while the pen's pixel count does not fall
        /// (a lower count means a new cartridge).
        /// </summary>
        public void UpdateStatus(ImagerStatus status)
        {
            for (int i = 0; i < PEN_COUNT; i++)
            {
                PenStatus pen = status.PenStatusList[i];
                if (pen.PixelsPrinted >= PenStatusList[i].PixelsPrinted)
                {
                    pen.InkLevelLow |= PenStatusList[i].InkLevelLow;
                    pen.InkLevelEmpty |= PenStatusList[i].InkLevelEmpty;
                }
            }
            CopyStatus(status);
        }

        #region IBinaryReadWrite Members
        public void Read(TsgBinaryReader reader)
        {
            State = (ImagerState)reader.ReadInt32();
            ErrorCode = reader.ReadUInt32();
            WarningCode = reader.ReadUInt32();
            EncoderRate = reader.ReadUInt32();
            PagesPrinted = reader.ReadUInt32();
            m_bulkInkEmpty = reader.ReadBoolean();
            JobName = reader.ReadAscii(Defines.NameLen, true);
            JobStartTime = DateTimeHelper.ToDateTime(reader.ReadAscii(Defines.DateTimeLength, true));
            for (int i = 0; i < PEN_COUNT; i++)
            {
                PenStatus pen = new PenStatus();
                pen.Read(reader);
                PenStatusList[i] = pen;
            }
        }

        public void Write(TsgBinaryWriter writer)
        {
            writer.Write((int)State);
            writer.Write(ErrorCode);
            writer.Write(WarningCode);
            writer.Write(EncoderRate);
            writer.Write(PagesPrinted);
            writer.Write(m_bulkInkEmpty);
            writer.WriteAsciiFixedLength(JobName, Defines.NameLen, '\0', true);
            writer.WriteAsciiFixedLength(DateTimeHelper.ToString(JobStartTime), Defines.DateTimeLength, '\0', true);
            for (int i = 0; i < PEN_COUNT; i++)
            {
                PenStatusList[i].Write(writer);
            }
        }
        #endregion

        #region IXmlReadWrite Members
        public void ReadXml(XmlElement element)
        {
            State = (ImagerState)Enum.Parse(typeof(ImagerState), element["State"].InnerText);
            ErrorCode = Convert.ToUInt32(element["ErrorCode"].InnerText);
            WarningCode = Convert.ToUInt32(element["WarningCode"].InnerText);
            EncoderRate = Convert.ToUInt32(element["EncoderRate"].InnerText);
            PagesPrinted = Convert.ToUInt32(element["PagesPrinted"].InnerText);
            m_bulkInkEmpty = Convert.ToBoolean(element["BulkInkEmpty"].InnerText);
            JobName = element["JobName"].InnerText;
            JobStartTime = DateTimeHelper.ToDateTime(element["JobStartTime"].InnerText);
            XmlNodeList pens = element.SelectNodes("PenStatus");
            for (int i = 0; i < PEN_COUNT && i < pens.Count; i++)
            {
                PenStatusList[i].ReadXml((XmlElement)pens[i]);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ImagerStatus");
            writer.WriteElementString("State", State.ToString());
            writer.WriteElementString("ErrorCode", ErrorCode.ToString());
            writer.WriteElementString("WarningCode", WarningCode.ToString());
            writer.WriteElementString("EncoderRate", EncoderRate.ToString());
            writer.WriteElementString("PagesPrinted", PagesPrinted.ToString());
            writer.WriteElementString("BulkInkEmpty", m_bulkInkEmpty.ToString());
            writer.WriteElementString("JobName", JobName);
            writer.WriteElementString("JobStartTime", DateTimeHelper.ToString(JobStartTime));
            foreach (PenStatus pen in PenStatusList)
            {
                pen.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
