/*
 * Collects protocol traffic into a bounded in-memory log and can dump it to a text file. A single
 * instance, created on first access to Current, subscribes to Simple IPS, DD and SQL push events.
 * Each handler turns its event into a DataLogItem, and AddDataLog appends it under a lock on the
 * list and then fires the item through EventManager. SaveDataLogs takes the buffered items out
 * under the same lock and writes them one per line. ShutDown removes the subscriptions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TIPSSystem.Hardware;
using TIPSSystem.SimpleIps;
using Tsg.Utilities;
using Tsg.Messaging;
using TIPSSystem.DynamicData;

namespace TIPSSystem.Utilities
{
    public class DataLogItem
    {
        public enum ProtocolEnum
        {
            sIPS,
            xmlPush,
            DD
        }
        public DateTime TimeStamp { get; set; }
        public ProtocolEnum Protocol { get; set; }
        public string Source { get; set; }
        public string Text { get; set; }
        public string Details { get; set; }
        public LogType LogType { get; set; } 
        public override string ToString()
        {
            // Tab-separated line used by SaveDataLogs; the timestamp keeps only hours, minutes and
            // seconds.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", TimeStamp.ToString("HH:mm:ss"), Protocol, Source, Text, Details, LogType);
        }
    }
    public class SqlPushEvent
    {
        public string Text { get; set; }
        public string Category { get; set; }
    }

    public class DataLog
    {
        /// <summary>
        /// Trimming runs only while the count is above this value, so after an add the list can
        /// hold up to 1001 items.
        /// </summary>
        public const int MAX_DATALOG_ITEMS = 1000;

        private List<DataLogItem> Collection = new List<DataLogItem>();

        private static DataLog _instance = new DataLog();
        public static DataLog Current
        {
            get { return _instance; }
        }

        /// <summary>
        /// Events are recorded only once Current or CreateInstance has first been touched, because
        /// the subscriptions happen here.
        /// </summary>
        private DataLog()
        {
            EventManager.Subscribe(Guid.Empty, typeof(SimpleIpsEvent), this, OnSimpleIpsEvent);
            EventManager.Subscribe(Guid.Empty, typeof(ddEvent), this, OnDDEvent);

            EventManager.Subscribe(Guid.Empty, typeof(SqlPushEvent), this, OnSqlPushEvent);
        }

        public void ShutDown()
        {
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);
        }


        /// <summary>
        /// Reading Current forces the static instance into existence, which performs the
        /// subscriptions; the value itself is discarded.
        /// </summary>
        public static void CreateInstance() { var tmp = Current; }

        private void OnSimpleIpsEvent(object eventData)
        {
            SimpleIpsEvent self = (SimpleIpsEvent)eventData;
            // Messages implementing the Simple IPS IToDirector interface are tagged with their
            // Source and all others with local; Details holds the serialized command.
            if (!(self.Message is AckCmd) && !(self.Message is KeepAliveCmd))
                AddDataLog(new DataLogItem()
                {
                    TimeStamp = self.TimeStamp,
                    Protocol = DataLogItem.ProtocolEnum.sIPS,
                    Source = self.Message is TIPSSystem.SimpleIps.IToDirector ? self.Message.Source.ToString() : "local",
                    Text = self.Message.Name,
                    Details = BaseCmd.SerializeToString(self.Message)
                });
        }
        private void OnDDEvent(object eventData)
        {
            ddEvent self = (ddEvent)eventData;
            //Removed ACK 0x20 and NACK 0x30 from the data ddLog.
            if (self.Message.MessageID != (int)ddCommand.Command_Acknowledge && self.Message.MessageID != (int)ddCommand.KeepAlive){
                DataLogItem item = new DataLogItem()
                {
                    TimeStamp = self.TimeStamp,
                    Protocol = DataLogItem.ProtocolEnum.DD,
                    Source = self.Message is TIPSSystem.DynamicData.IToDirector ? self.Message.Source.ToString() : "local",
                    Text = string.Format("Line {0}: {1}", self.Proxy.LineIndex + 1, self.Message.Name),
                    Details = self.Message.ToByteString()
                };
                if (self.Message.MessageID == (int)ddCommand.Imager_Error)
                {
                    item.LogType = LogType.Error;
                    ImagerError err = self.Message as ImagerError;

                    // Produces the description, then the numeric code in parentheses, then CRLF
                    // and the original byte string.
                    item.Details = string.Format(
                        "{0} ({1})\r\n{2}", 
                        ErrorAndWarningCodes.GetDescription2(TIPSSystem.Utilities.ErrorType.Error, err.ErrorCode),
                        err.ErrorCode, 
                        item.Details);
                }
                else if (self.Message.MessageID == (int)ddCommand.Imager_Warning)
                {
                    item.LogType = LogType.Warning;
                    ImagerWarning err = self.Message as ImagerWarning;

                    item.Details = string.Format(
                        "{0} ({1})\r\n{2}",
                        ErrorAndWarningCodes.GetDescription2(TIPSSystem.Utilities.ErrorType.Warning, err.WarningCode),
                        err.WarningCode,
                        item.Details);
                }


                // Runs after the description step, so an attached exception message ends up after
                // the byte string.
                if (self.Message.MessageID == (int)ddCommand.Imager_Error)
                {
                    if ((self.Message as ImagerError).Exception != null)
                    {
                        item.Details += "\n" + (self.Message as ImagerError).Exception.Message;
                    }
                }
                else if (self.Message.MessageID == (int)ddCommand.PrintDynamicData)
                {
                    // PrintDynamicData replaces Details entirely with the message's own text
                    // instead of its bytes.
                    item.Details = (self.Message as PrintDynamicData).ToString();
                }

                AddDataLog(item);
            }
        }


        private void OnSqlPushEvent(object eventData)
        {
            SqlPushEvent self = (SqlPushEvent)eventData;

            // SQL push events carry no timestamp, so the time of handling is used; a null or empty
            // Category falls back to SQL as the source.
            AddDataLog(new DataLogItem()
            {
                TimeStamp = DateTime.Now,
                Protocol = DataLogItem.ProtocolEnum.xmlPush,
                Source = string.IsNullOrEmpty(self.Category) ? "SQL" : self.Category,
                Text = self.Text
            });
        }

        private void AddDataLog(DataLogItem item)
        {
            lock (Collection)
            {
                while (Collection.Count > MAX_DATALOG_ITEMS)
                {
                    Collection.RemoveAt(0);
                }
                Collection.Add(item);
            }
            // Fired after the lock is released, so subscribers reacting to the item do not hold
            // the list.
            EventManager.FireEvent(Guid.Empty, item);
        }

        public void SaveDataLogs()
        {
            DateTime now = DateTime.Now;
            // Month through second are zero-padded to two digits, so a third month becomes 03 and
            // the names sort by time.
            string name = string.Format("DLog_{0}_{1:00}_{2:00}_{3:00}_{4:00}_{5:00}.txt",
                now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);

            // Items are moved out and the buffer cleared under the lock, then written outside it,
            // so each dump holds only items logged since the previous save.
            List<DataLogItem> list = new List<DataLogItem>();
            lock (Collection)
            {
                list.AddRange(Collection);
                Collection.Clear();
            }
            // The path is a plain concatenation, so DataLogsPath must already end with a
            // separator; a file with the same name is overwritten.
            using (StreamWriter sw = new StreamWriter(TipsController.Current.DataLogsPath + name, false))
            {
                sw.WriteLine("DataLog Dump. Columns: TimeStamp, Protocol, Source, Text");
                foreach (DataLogItem item in list)
                {
                    sw.WriteLine(item.ToString());
                    sw.Flush();
                }
            }
        }
    }
}
