/*
 * Keeps the production log: one ProductionRecord per job run with page count, start and stop
 * times, stop reason and user, plus a running TotalPages. Records are written as productionRecord
 * sections inside productionRecords in a tips.ui.productionLog file through the Tsg Serializer.
 * AddRecord, Clear and Load change the list and the total together under the list lock, so through
 * these methods TotalPages stays equal to the sum of PagesPrinted over the held records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Xml;
using Tsg.Utilities;
using TIPSSystem.Properties;
using TSGCompact.UI.CE;

namespace TIPSSystem.Utilities
{
    public class ProductionRecord : ISerializer
    {
        private string m_jobName;
        private uint m_pagesPrinted;
        private DateTime m_startTime;
        private DateTime m_stopTime;
        private string m_stopReason;
        private string m_userID;

        public string JobName { get { return m_jobName; } }
        public uint PagesPrinted { get { return m_pagesPrinted; } }
        public DateTime StartTime { get { return m_startTime; } }
        public DateTime StopTime { get { return m_stopTime; } }
        public string StopReason { get { return m_stopReason; } }
        public string UserID { get { return m_userID; } }

        public ProductionRecord()
        {
            // These defaults match the fallbacks Load uses when a value is missing from the file.
            m_jobName = "";
            m_pagesPrinted = 0;
            m_startTime =  DateTime.MinValue;
            m_stopTime = DateTime.MinValue;
            m_stopReason = "";
            m_userID = "";
        }

        public ProductionRecord(string jobname,uint pagesPrinted, DateTime startTime, DateTime stopTime, string stopReason, string userID)
        {
            m_jobName = jobname;
            m_pagesPrinted = pagesPrinted;
            m_startTime = startTime;
            m_stopTime = stopTime;
            m_stopReason = stopReason;
            m_userID = userID;
        }

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("productionRecord");
            serializer.Write("jobName", m_jobName);
            // The page count is written as a double, while Load reads it back as a uint with 0 as
            // the fallback.
            serializer.Write("pagesPrinted", (double)m_pagesPrinted);
            serializer.Write("startTime", m_startTime);
            serializer.Write("stopTime", m_stopTime);
            serializer.Write("stopReason", m_stopReason);
            serializer.Write("userID", m_userID);
            serializer.EndSection();
        }
        
	    public void Load(Serializer serializer)
        {
            m_jobName = serializer.Read<string>("jobName", "");
            m_pagesPrinted = serializer.Read<uint>("pagesPrinted", 0);
            m_startTime = serializer.Read<DateTime>("startTime", DateTime.MinValue);
            m_stopTime = serializer.Read<DateTime>("stopTime", DateTime.MinValue);
            m_stopReason = serializer.Read<string>("stopReason",""); 
            m_userID = serializer.Read<string>("userID", "");
        }
    }

    public class ProductionLog
    {
        /// <summary>
        /// Exposes the live list, which is also the lock object; the private setter keeps the list
        /// object itself from being replaced from outside.
        /// </summary>
        public List<ProductionRecord> ProductionRecords { get; private set; }
        /// <summary>
        /// Running sum maintained by AddRecord, Clear and Load; it is not recomputed from the list
        /// on read.
        /// </summary>
        public uint TotalPages { get; private set; }

        public ProductionLog()
        {
            ProductionRecords = new List<ProductionRecord>();
        }

        /// <summary>
        /// Example: adding jobs of 120 and then 30 pages leaves two records and a TotalPages of
        /// 150.
        /// </summary>
        public ProductionRecord AddRecord(string jobname, uint pagesPrinted, DateTime startTime, DateTime stopTime, string stopReason, string userID)
        {
            ProductionRecord record = new ProductionRecord(jobname, pagesPrinted, startTime, stopTime, stopReason, userID);

            lock (ProductionRecords)
            {
                ProductionRecords.Add(record);
                TotalPages += record.PagesPrinted;
            }

            return record;
        }

        public void Clear()
        {
            // The list and the total are reset under the same lock so no reader sees one reset
            // without the other.
            lock (ProductionRecords)
            {
                ProductionRecords.Clear();
                TotalPages = 0;
            }
        }

        public void Load(string filePath)
        {
            try
            {
                Serializer deserializer = new Serializer(filePath, "tips.ui.productionLog", false);
                ArrayList records = deserializer.ReadCollection("productionRecords", "productionRecord", typeof(ProductionRecord));

                // Reset happens only after the file parsed, so a failed load keeps the old records
                // and total.
                lock (ProductionRecords)
                {
                    ProductionRecords.Clear();
                    TotalPages = 0;
                    foreach (ProductionRecord record in records)
                    {
                        ProductionRecords.Add(record);
                        // The total is rebuilt from the loaded records rather than read from the
                        // file.
                        TotalPages += record.PagesPrinted;
                    }
                }
            }
            catch (XmlException x)
            {
                // On XML or IO failure the file is handed to TryToSaveInvalidFile and the current
                // records and total stay as they were; any other exception leaves this method.
                Miscellaneous.TryToSaveInvalidFile(filePath, x, "ProductionLog");
            }
            catch (IOException x)
            {
                Miscellaneous.TryToSaveInvalidFile(filePath, x, "ProductionLog");
            }
        }

        public void Save(string filePath)
        {
            try
            {
                // If the file does not exist create it and the directory as needed
                if (File.Exists(filePath) == false)
                {
                    // Path.GetDirectoryName takes the folder part of the path; CreateDirectory
                    // also makes any missing parent folders.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }

                Serializer serializer = new Serializer(filePath, "tips.ui.productionLog", true);

                serializer.BeginSection("productionRecords");
                // The lock is held for the whole write so an AddRecord on another thread cannot
                // change the list mid-enumeration.
                lock (ProductionRecords)
                {
                    foreach (ProductionRecord record in ProductionRecords)
                    {
                        record.Save(serializer);
                    }
                }
                serializer.EndSection();

                serializer.Save();
            }
            catch (DirectoryNotFoundException)
            {
                // A missing directory gets the storage-card message only, without a log entry.
                CustomMessageBox.Show(string.Format(Resources.ProductionLogSaveError, Resources.StorageCardError));
            }
            catch(Exception ex)
            {
                // Other failures are logged as a warning with the exception message before the
                // same message is shown to the user.
                Logger.AddLog(LogType.Warning, "ProductionLog", Resources.ProductionLogSaveError, ex.Message);
                CustomMessageBox.Show(string.Format(Resources.ProductionLogSaveError, ex.Message));
            }
        }
    }
}
