/*
 * Keeps the operations log: a list of OperationsRecord entries, each saved and loaded as an
 * operationsRecord section through the Tsg Serializer, with the whole list stored under
 * operationsRecords in a tips.ui.operationsLog file. AddRecrod folds a new record into the last
 * entry when action, source, user and description all match, counting the repeat instead of
 * appending. Load replaces the list only after the file has been read, and Save writes every entry
 * under the list lock and shows any failure in a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using Tsg.Utilities;
using System.Xml;

using TIPSSystem.Hardware;
using TIPSSystem.Properties;
using TIPSSystem.Utilities;

using TSGCompact.UI.CE;

namespace TIPSSystem.Utilities
{
    public class OperationsRecord : ISerializer
    {
        private DateTime m_time;
        private string m_source;
        private string m_description;
        private ErrorAction m_action;
        private string m_userId;

        /// <summary>
        /// RepeatCount is the number of extra occurrences merged into this entry, 0 for a single
        /// one; LastOccurence stays at its default until the first merge sets it.
        /// </summary>
        public int RepeatCount { get; set; }
        public DateTime LastOccurence { get; set; }

        public DateTime Time
        {
            get { return m_time; }
        }

        public string Source
        {
            get { return m_source; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public ErrorAction Action
        {
            get { return m_action; }
        }

        public string UserId
        {
            get { return m_userId; }
        }

        public OperationsRecord()
        {
            // These defaults are the same fallbacks Load uses when a value is missing from the
            // file.
            m_time = DateTime.MinValue;
            m_source = "";
            m_description = "";
            m_action = ErrorAction.Unknown;
            m_userId = "";
        }

        public OperationsRecord(DateTime time,
            string source,
            string description,
            ErrorAction action,
            string userId)
        {
            m_time = time;
            m_source = source;
            m_description = description;
            m_action = action;
            m_userId = userId;
        }

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("operationsRecord");
            serializer.Write("time", m_time);
            serializer.Write("source", m_source);
            serializer.Write("description", m_description);
            // The action is written by name; Load reads it back by passing the enum type, falling
            // back to Unknown.
            serializer.Write("action", m_action.ToString());
            serializer.Write("userId", m_userId);
            serializer.Write("RepeatCount", RepeatCount);
            serializer.Write("LastOccurence", LastOccurence);
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_time = serializer.Read<DateTime>("time", DateTime.MinValue);
            m_source = serializer.Read<string>("source", "");
            m_description = serializer.Read<string>("description", "");
            m_action = (ErrorAction)serializer.Read("action", ErrorAction.Unknown, typeof(ErrorAction));
            m_userId = serializer.Read<string>("userId", "");

            // Files that lack RepeatCount or LastOccurence load as 0 and DateTime.MinValue, the
            // same as a record that was never merged.
            RepeatCount = serializer.Read<int>("RepeatCount", 0);
            LastOccurence = serializer.Read<DateTime>("LastOccurence", DateTime.MinValue);
        }
    }

    public class OperationsLog
    {
        /// <summary>
        /// The list is also the lock object for every change made through this class.
        /// </summary>
        private List<OperationsRecord> m_operationRecords;

        public List<OperationsRecord> OperationRecords { get { return m_operationRecords; } }

        public OperationsLog()
        {
            m_operationRecords = new List<OperationsRecord>();
        }

        /// <summary>
        /// Example: adding the same action, source, user and description twice, then a different
        /// one, leaves two entries, the first with RepeatCount 1 and LastOccurence set to the
        /// second add's time. Only the last entry is compared, so A, B, A gives three entries. The
        /// returned object is the newly built record even when it was merged, so in that case it is
        /// not the one held in the list.
        /// </summary>
        public OperationsRecord AddRecrod(DateTime time, string source, string description, ErrorAction action, string userId)
        {
            OperationsRecord record = new OperationsRecord(time, source, description, action, userId);

            lock (m_operationRecords)
            {
                if (m_operationRecords.Count == 0)
                {
                    m_operationRecords.Add(record);
                }
                else
                {
                    OperationsRecord lastRecord = m_operationRecords[m_operationRecords.Count - 1];
                    if (IsSameError(lastRecord, record))
                    {
                        //Increments the repeat count property in the last record
                        lastRecord.RepeatCount += 1;
                        //Update Last Occurance Time
                        lastRecord.LastOccurence = record.Time;
                    }
                    else
                    {
                        //Add a new error recrod 
                        m_operationRecords.Add(record);
                    }
                }
            }
            return record;
        }

        /// <summary>
        /// Checks if the new record is the same error as the last error record (lastRecord).
        /// </summary>
        /// <param name="lastRecord"></param>
        /// <param name="record"></param>
        /// <returns></returns>
        private bool IsSameError(OperationsRecord lastRecord, OperationsRecord record)
        {
            // OperationsRecord does not override Equals, so the first two checks compare
            // references; for distinct objects the field comparison decides, and Time is not part
            // of it.
            if (object.ReferenceEquals(lastRecord, record) == true)
            {
                return true;
            }

            if (lastRecord.Equals(record) == true)
            {
                return true;
            }

            if ((lastRecord.Action == record.Action) &&
            (lastRecord.Source == record.Source) &&
            (lastRecord.UserId == record.UserId) &&
            (lastRecord.Description == record.Description))
            {
                return true;
            }

            return false;
        }


        public void Clear()
        {
            lock (m_operationRecords)
            {
                m_operationRecords.Clear();
            }
        }

        public void Load(string filePath)
        {
            try
            {
                // The list is cleared and refilled only after ReadCollection returns, so a file
                // that fails to parse leaves the current entries in place.
                Serializer deserializer = new Serializer(filePath, "tips.ui.operationsLog", false);

                ArrayList records = deserializer.ReadCollection("operationsRecords", "operationsRecord", typeof(OperationsRecord));
                lock (m_operationRecords)
                {
                    m_operationRecords.Clear();
                    foreach (OperationsRecord record in records)
                    {
                        m_operationRecords.Add(record);
                    }
                }
            }
            catch (XmlException x)
            {
                // Only XML and IO failures are handed to TryToSaveInvalidFile; any other exception
                // leaves this method.
                Miscellaneous.TryToSaveInvalidFile(filePath, x, "OperationsLog");
            }
            catch (IOException x)
            {
                Miscellaneous.TryToSaveInvalidFile(filePath, x, "OperationsLog");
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

                Serializer serializer = new Serializer(filePath, "tips.ui.operationsLog", true);

                serializer.BeginSection("operationsRecords");

                // The lock is held for the whole write so an AddRecrod on another thread cannot
                // change the list mid-enumeration.
                lock (m_operationRecords)
                {
                    foreach (OperationsRecord record in m_operationRecords)
                    {
                        record.Save(serializer);
                    }
                }

                serializer.EndSection();

                serializer.Save();
            }
            catch (DirectoryNotFoundException)
            {
                // A missing directory gets the storage-card message; every other failure shows its
                // own exception message.
                CustomMessageBox.Show(String.Format(Resources.OperationsLogSaveError, Resources.StorageCardError));
            }
            catch (Exception x)
            {
                CustomMessageBox.Show(String.Format(Resources.OperationsLogSaveError, x.Message));
            }
        }

    }
}
