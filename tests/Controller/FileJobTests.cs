/*
 * Checks that the running controller writes debug and data logs to disk, round-trips users and
 * alpha codes through XML files, merges pen stall and printer type tables from edited XML, and
 * converts lengths and speeds by the configured system unit. Each test changes shared singletons
 * such as TipsController.Current, Logger.Current, PenStallTypes.Current, PrinterTypes.Current and
 * the controller's configuration. It puts them back in a finally block and then deletes its
 * temporary folder. The log test runs inside WithUserStorage, which points user storage at a fresh
 * folder, and LogsFolder rebuilds the path where the saved files are expected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Tests.V4;
using TIPSSystem;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using TIPSSystem.Hardware;
using TIPSSystem.SimpleIps;
using TIPSSystem.Utilities;
using Tsg.Messaging;
using Tsg.Utilities;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// File jobs: debug and data logs (T9), users (T10), alpha codes (T11), hardware
    /// tables and units (T16), on the controller that the collection's ControllerFixture started.
    /// Shared singletons that a test changes are put back when it ends.
    /// </summary>
    [Collection("Controller")]
    public class FileJobTests
    {
        private static TipsController Controller()
        {
            return TipsController.Current;
        }

        private static string NewFolder()
        {
            // The GUID in "N" format (32 hex digits, no hyphens) gives every call its own folder,
            // so repeated or overlapping runs never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "FileJobTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the action with the controller's user storage set to a fresh folder.
        /// </summary>
        private static void WithUserStorage(Action<TipsController, string> action)
        {
            TipsController controller = Controller();
            string oldStorage = controller.Configuration.UserStorageFolder;
            string folder = NewFolder();
            // The setting gets a trailing separator, while the bare folder path goes to the action
            // for LogsFolder to combine.
            controller.Configuration.UserStorageFolder = folder + Path.DirectorySeparatorChar;
            try
            {
                action(controller, folder);
            }
            finally
            {
                // The setting is restored before the delete, so the configuration is back even if
                // Directory.Delete throws on a locked file.
                controller.Configuration.UserStorageFolder = oldStorage;
                Directory.Delete(folder, true);
            }
        }

        private static string LogsFolder(string storage, string name)
        {
            // TrimEnd drops a trailing backslash from the OEM root so Path.Combine adds exactly
            // one separator: a root of "Root\" gives storage\Root\Logs\Debug Logs.
            return Path.Combine(storage, OemSettings.Current.StorageRootFolder.TrimEnd('\\'), "Logs", name);
        }

        [Fact]
        public void T9_DebugAndDataLogsAreSavedUnderUserStorage()
        {
            WithUserStorage((controller, storage) =>
            {
                // A fresh GUID in the text lets the assertion find this test's own line among
                // whatever else the logger holds.
                string marker = "debug line " + Guid.NewGuid();
                Logger.AddLog(LogType.Error, "FileJobTests", marker);
                // The logger's last-N file path is saved here and put back even if SaveDebugLogs
                // throws, so later tests see the logger as it was.
                string oldLastNPath = Logger.Current.FilePathLastNLogs;
                try
                {
                    controller.SaveDebugLogs();
                }
                finally
                {
                    Logger.Current.FilePathLastNLogs = oldLastNPath;
                }
                string[] debugLogs = Directory.GetFiles(LogsFolder(storage, "Debug Logs"));
                // Passes if any saved debug log file contains the marker; the file's name is not
                // checked.
                Assert.Contains(debugLogs, f => File.ReadAllText(f).Contains(marker));

                IPEndPoint director = new IPEndPoint(IPAddress.Loopback, 4865);
                // The log subscribes before the events are fired so none of them is missed, and it
                // is disposed at the end of the using block.
                using (var items = new EventLog<DataLogItem>(Guid.Empty))
                {
                    EventManager.FireEvent(Guid.Empty, new SimpleIpsEvent(new LineStatusCmd() { Source = director }, new IpsProxyStub()));
                    EventManager.FireEvent(Guid.Empty, new ddEvent(new GetSystemStatus() { Source = director }, new DdProxyStub()));
                    // This event has no Source set, so its row shows "local" as the source in the
                    // dump checked below.
                    EventManager.FireEvent(Guid.Empty, new ddEvent(new ImagerError(1019), new DdProxyStub()));
                    // Each subscription is delivered on its own, so the items may come in any order.
                    List<Predicate<DataLogItem>> wanted = new List<Predicate<DataLogItem>>
                    {
                        i => i.Text == "LineStatus" && i.Source == director.ToString(),
                        i => i.Text == "Line 1: Get_System_Status",
                        i => i.Text == "Line 1: Imager_Error" && i.LogType == LogType.Error,
                    };
                    while (wanted.Count > 0)
                    {
                        // Takes the next item that matches any predicate still wanted, then drops
                        // every predicate it satisfies. The loop ends once each of the three has
                        // been seen, in whatever order they arrive.
                        DataLogItem item = items.Next(i => wanted.Exists(w => w(i)));
                        wanted.RemoveAll(w => w(item));
                    }
                }
                controller.SaveDataLogs();
                // Single requires exactly one DLog_*.txt; the fresh storage folder ensures no
                // older dump is there, and a second file would make it throw.
                string dataLog = File.ReadAllText(Directory.GetFiles(LogsFolder(storage, "Data Logs"), "DLog_*.txt").Single());
                Assert.StartsWith("DataLog Dump. Columns: TimeStamp, Protocol, Source, Text", dataLog);
                // Columns are tab-separated, and the leading tab follows the timestamp column,
                // whose value is not checked.
                Assert.Contains("\tsIPS\t127.0.0.1:4865\tLineStatus\t<LineStatus", dataLog);
                Assert.Contains("\tDD\t127.0.0.1:4865\tLine 1: Get_System_Status\t 02 12 03", dataLog);
                // The expected description comes from the same ErrorAndWarningCodes call, followed
                // by the numeric code in parentheses.
                Assert.Contains("\tDD\tlocal\tLine 1: Imager_Error\t" + ErrorAndWarningCodes.GetDescription2(ErrorType.Error, 1019) + " (1019)", dataLog);
            });
        }

        [Fact]
        public void T10_UsersRoundTripAndCurrentUserLevel()
        {
            TipsController controller = Controller();
            string folder = NewFolder();
            // The current user is kept so the finally block can restore it after the test sets it
            // to null and to "op".
            UserConfig oldUser = controller.CurrentUser;
            try
            {
                // Only the temp folder exists, so the Configurations subfolder is missing and Save
                // has to succeed without it.
                string usersFile = Path.Combine(folder, "Configurations", "Users.xml");
                UserManager users = new UserManager();
                users.AddUser("op", "op-pass", PermissionLevel.Operator);
                users.AddUser("tech", "tech-pass", PermissionLevel.Technician);
                users.AddUser("dev", "dev-pass", PermissionLevel.Developer);
                users.Save(usersFile);

                UserManager loaded = new UserManager();
                loaded.Load(usersFile);
                // Users come back in the order they were added.
                Assert.Equal(new[] { "op", "tech", "dev" }, loaded.Users.Select(u => u.UserName));
                Assert.Equal("tech-pass", loaded.Find("tech").Password);
                Assert.Equal(PermissionLevel.Developer, loaded.Find("dev").PermissionLevel);
                // An unknown name gives null rather than throwing.
                Assert.Null(loaded.Find("nobody"));
                Assert.True(loaded.RemoveUser("tech"));
                Assert.False(loaded.Exists("tech"));
                loaded.Save(usersFile);
                // Loading into the first manager replaces its three users instead of appending to
                // them, so only op and dev remain.
                users.Load(usersFile);
                Assert.Equal(new[] { "op", "dev" }, users.Users.Select(u => u.UserName));

                controller.CurrentUser = null;
                // With no current user the level reads as Technician and the ID as an empty
                // string.
                Assert.Equal(PermissionLevel.Technician, controller.CurrentUserPermissionLevel);
                Assert.Equal("", controller.CurrentUserID);
                controller.CurrentUser = users.Find("op");
                Assert.Equal(PermissionLevel.Operator, controller.CurrentUserPermissionLevel);
                Assert.Equal("op", controller.CurrentUserID);
            }
            finally
            {
                controller.CurrentUser = oldUser;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void T11_AlphaCodesDefaultsAndRoundTrip()
        {
            // Enum.GetValues returns the values in ascending order, which is the order the counts
            // below are listed in.
            AlphaCodeType[] types = (AlphaCodeType[])Enum.GetValues(typeof(AlphaCodeType));
            AlphaCodeManager codes = new AlphaCodeManager();
            // Each list has one entry per value of its unit: 24 hours, 60 minutes, 7 days, 366
            // days of the year, 31 dates, 53 weeks, 12 months and 99 years.
            Assert.Equal(new[] { 24, 60, 7, 366, 31, 53, 12, 99 }, types.Select(t => codes.GetAlphaCodeList(t).Count));
            Assert.Equal("A", codes.GetAlphaCodeList(AlphaCodeType.Hour)[0].Code);
            // Indexes are zero-based, so Minute[24] is the 25th minute code.
            Assert.Equal("AA", codes.GetAlphaCodeList(AlphaCodeType.Minute)[24].Code);
            Assert.Equal("SUN", codes.GetAlphaCodeList(AlphaCodeType.Day)[0].Code);
            Assert.Equal("BA", codes.GetAlphaCodeList(AlphaCodeType.DayOfYear)[24].Code);
            Assert.Equal("GA", codes.GetAlphaCodeList(AlphaCodeType.Date)[30].Code);
            Assert.Equal("CE", codes.GetAlphaCodeList(AlphaCodeType.Week)[52].Code);
            Assert.Equal("DEC", codes.GetAlphaCodeList(AlphaCodeType.Month)[11].Code);
            Assert.Equal("EC", codes.GetAlphaCodeList(AlphaCodeType.Year)[98].Code);

            // The lists are live: a changed code is what Save writes.
            foreach (AlphaCodeType type in types)
            {
                // Entry 1 of each list gets "Z" plus the type's numeric value, such as "Z3" for a
                // value of 3, so every list carries a distinct change for the save to write.
                codes.GetAlphaCodeList(type)[1].Code = "Z" + (int)type;
            }
            string folder = NewFolder();
            try
            {
                string file = Path.Combine(folder, "AlphaCodes.xml");
                codes.Save(file);
                AlphaCodeManager loaded = new AlphaCodeManager();
                loaded.Load(file);
                foreach (AlphaCodeType type in types)
                {
                    // The whole list is compared in order, so the load must keep every entry and
                    // its position, not just the changed one.
                    Assert.Equal(codes.GetAlphaCodeList(type).Select(c => c.Code), loaded.GetAlphaCodeList(type).Select(c => c.Code));
                    Assert.Equal("Z" + (int)type, loaded.GetAlphaCodeList(type)[1].Code);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void T16_PenStallsPrinterTypesAndUnits()
        {
            TipsController controller = Controller();
            string folder = NewFolder();
            // This holds a reference into the singleton table; MergeWithFile updates this same
            // object, which is why the asserts read from it.
            PenStallType industrial = PenStallTypes.Current[PenStallIDs.HP_Industrial];
            float oldDelay = industrial.LeadingEdgeDelay;
            string printerTypesFile = Path.Combine(folder, "PrinterTypes.xml");
            SystemUnit oldUnit = controller.Configuration.SystemUnit;
            try
            {
                // No file: the defaults are written. A changed file then adjusts them.
                string stallFile = Path.Combine(folder, "PenStallTypes.xml");
                // The first merge finds no file in the folder, so it writes the defaults to
                // PenStallTypes.xml.
                PenStallTypes.Current.MergeWithFile(folder);
                XmlDocument doc = new XmlDocument();
                doc.Load(stallFile);
                XmlNode delay = doc.SelectSingleNode("/root/PenStallTypes/PenStall[ID='HP_Industrial']/LeadingEdgeDelay");
                // Delays are written with three decimal places, and six stall types are written in
                // all.
                Assert.Equal("0.710", delay.InnerText);
                Assert.Equal(6, doc.SelectNodes("/root/PenStallTypes/PenStall").Count);
                delay.InnerText = "0.800";
                doc.Save(stallFile);
                // The second merge reads the edited delay into the existing object, while fields
                // left unedited, such as PenSpacing, keep their values.
                PenStallTypes.Current.MergeWithFile(folder);
                Assert.Equal(0.8f, industrial.LeadingEdgeDelay);
                Assert.Equal(1.563f, industrial.PenSpacing);

                // Printer types: saved, changed in the file, loaded back and still valid.
                Serializer writer = new Serializer(printerTypesFile, "root", true);
                // The table is saved before any change, so this file also serves as the copy the
                // finally block reloads.
                PrinterTypes.Current.Save(writer);
                writer.Save();
                Assert.True(PrinterTypes.Current.Contains(JetHW.HP_Core1));
                Assert.Equal(PenStallIDs.HP_OEM_Plastic, PrinterTypes.Current[JetHW.HP_Core1].StallInfo[0].StallID);
                doc.Load(printerTypesFile);
                // Printer types are keyed by the enum's numeric value in the XML ID element.
                doc.SelectSingleNode("/root/PrinterTypes/PrinterType[ID='" + (int)JetHW.HP_Core1 + "']/Stalls/Stall/NumberOfPens").InnerText = "1";
                // The edit goes to a second file so that PrinterTypes.xml keeps the unchanged
                // table.
                string changedFile = Path.Combine(folder, "PrinterTypes2.xml");
                doc.Save(changedFile);
                PrinterTypes.Current.Load(new Serializer(changedFile, "root", false));
                Assert.Equal(1, PrinterTypes.Current[JetHW.HP_Core1].StallInfo[0].NumberOfPens);
                // AC_Imager was not edited and still has its two stalls after the load.
                Assert.Equal(2, PrinterTypes.Current[JetHW.AC_Imager].StallInfo.Count);
                // The edited table must pass Validate without throwing.
                PrinterTypes.Current.Validate();

                // Units follow the configured system unit.
                controller.Configuration.SystemUnit = SystemUnit.Imperial;
                // Imperial works in inches, so both conversions leave 2.5 unchanged.
                Assert.Equal(2.5, Units.ConvertFromInches(2.5));
                Assert.Equal(2.5, Units.ConvertToInchesPerSecond(2.5));
                controller.Configuration.SystemUnit = SystemUnit.Metric;
                // Metric uses 39.37 inches per unit, checked to 9 decimal places: 39.37 inches is
                // 1.0 and 1.0 is 39.37 inches.
                Assert.Equal(1.0, Units.ConvertFromInches(39.37), 9);
                Assert.Equal(39.37, Units.ConvertToInches(1.0), 9);
                // Metric speed is 60 times the length figure: 39.37 in/s is 1 unit per second, and
                // the result is 60.0, a per-minute value.
                Assert.Equal(60.0, Units.ConvertFromInchesPerSecond(39.37), 9);
                Assert.Equal(39.37, Units.ConvertToInchesPerSecond(60.0), 9);
            }
            finally
            {
                controller.Configuration.SystemUnit = oldUnit;
                industrial.LeadingEdgeDelay = oldDelay;
                // The backup file exists only if the save above got that far; when it does, the
                // table is reloaded from the state saved before the edit.
                if (File.Exists(printerTypesFile))
                {
                    PrinterTypes.Current.Load(new Serializer(printerTypesFile, "root", false));
                }
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The Simple IPS client a command came from; answers go nowhere.
        /// </summary>
        private class IpsProxyStub : IIpsProxy
        {
            public int Port { get { return 4865; } }
            public ProtocolFormat Format { get { return ProtocolFormat.Xml; } }
            public int BufferSize { get { return 4096; } }
            public void SendMessage(IPEndPoint endPoint, ISimpleIpsCommand msg) { }
            /// <summary>
            /// No response is ever produced: the out value is null and the call reports failure.
            /// </summary>
            public bool SendMessageAndGetResponse(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout, SimpleIpsCommand responseId, out ISimpleIpsCommand responseMsg)
            {
                responseMsg = null;
                return false;
            }
            public bool SendMessageAndGetAck(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout) { return false; }
            public void Disconnect() { }
            /// <summary>
            /// Reports a live connection while every send is discarded.
            /// </summary>
            public bool IsConnected() { return true; }
        }

        /// <summary>
        /// The dynamic-data client of line 1; answers go nowhere.
        /// </summary>
        private class DdProxyStub : IDDProxy
        {
            public bool IsConnected() { return true; }
            public bool Connect() { return true; }
            public void Disconnect() { }
            public void SendMessage(IddCommand msg) { }
            public int LineIndex { get { return 0; } }
        }
    }
}
