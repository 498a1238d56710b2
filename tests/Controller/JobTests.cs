using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Tests.V4;
using TIPSSystem.Configuration;
using TIPSSystem.Hardware;
using TIPSSystem.Jobs;
using TIPSSystem.Utilities;
using Tsg.Messaging;
using Tsg.Utilities;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T3: jobs run on line 1 through LineController, PrintController and the imager stand-in,
    /// with their production and operations records; T8: imager errors that stop a job, and
    /// their clearing. Each test makes its job in a folder of its own and leaves line 1 Idle,
    /// with no job loaded, no errors and the engine's pace as it found them.
    /// </summary>
    [Collection("Controller")]
    public class JobTests
    {
        /// <summary>
        /// The job folder and the file stems inside it (JobTest_1.ijs, JobTest.dtc.bin,
        /// JobTest.lock) are all built from this name.
        /// </summary>
        private const string JOB_NAME = "JobTest";
        /// <summary>
        /// Written as the job's .dtc.bin table; T3 checks that the ALPHA_CODES_TABLE message body
        /// equals these three bytes exactly.
        /// </summary>
        private static readonly byte[] ALPHA_CODES = { 0xA1, 0xA2, 0xA3 };

        /// <summary>
        /// The fixture's engine keeps one Received list for all tests, so each test takes a mark of
        /// its count before an action and reads only what came after it.
        /// </summary>
        private readonly ControllerFixture m_fixture;

        public JobTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// A job folder as the job compiler leaves it: the job file of engine 1 (OnBoardRIP:
        /// JobTest_1.ijs, the schema in its first 4 bytes; RemoteXML: JE1.xml), JobProperties.xml,
        /// JobVariables.xml (the director variable @LineCounter and one variable edited on job
        /// start) and the alpha-code table.
        /// </summary>
        private static JobFileInfo MakeJob(JobFileInfo.JobType type, JobProperties properties, byte[] jobData)
        {
            // The extra JobTests_<guid> level gives each run its own parent while the job folder
            // keeps the job's name. CleanUp deletes that parent, so the whole run goes at once.
            string folder = Path.Combine(Path.GetTempPath(), "JobTests_" + Guid.NewGuid().ToString("N"), JOB_NAME);
            Directory.CreateDirectory(folder);
            // The same bytes go to JE1.xml for a RemoteXML job and to JobTest_1.ijs for any other
            // type.
            File.WriteAllBytes(Path.Combine(folder, type == JobFileInfo.JobType.RemoteXML ? "JE1.xml" : JOB_NAME + "_1.ijs"), jobData);
            File.WriteAllBytes(Path.Combine(folder, JOB_NAME + ".dtc.bin"), ALPHA_CODES);
            // The caller's properties are saved as given, for example JobCounter = 5 in T3 or the
            // embedded-database settings in the RemoteXML test.
            properties.Save(Path.Combine(folder, "JobProperties.xml"));

            // Every BeginSection below is closed by its EndSection. The outer "variables" section
            // closes only after both variables, before Save writes the file.
            Serializer variables = new Serializer(Path.Combine(folder, "JobVariables.xml"), "ips.jobVariables", true);
            variables.BeginSection("variables");
            variables.BeginSection("variable");
            variables.Write("name", "@LineCounter");
            variables.Write("global", "Director");
            variables.Write("usedInJob", true);
            variables.EndSection();
            variables.BeginSection("variable");
            // Lot has static field 1, is editable on job start, and defaults to "AB". T3 finds
            // those two letters in the INITIALIZE_STATIC_RECORD_DATA record.
            variables.Write("name", "Lot");
            variables.Write("staticFieldNumber", 1);
            variables.Write("usedInJob", true);
            variables.Write("editableOnJobStart", true);
            variables.Write("defaultValue", "AB");
            variables.EndSection();
            variables.EndSection();
            variables.Save();

            // LoadJob later gets this same instance, and T3 checks with Assert.Same that
            // JobLoadedEvent and JobUnloadedEvent carry it back.
            return new JobFileInfo(JobFileInfo.JobLocation.CompactFlash, type) { JobPath = folder, JobName = JOB_NAME };
        }

        private static byte[] OnBoardRipJobData()
        {
            // Only byte 3 (the schema, read back as JobSchema 3) and the last byte are set. The
            // rest stays zero, and EndsWith compares all 100 bytes against the tail of
            // START_PRINT.
            byte[] data = new byte[100];
            data[3] = 3;
            data[99] = 0x5A;
            return data;
        }

        /// <summary>
        /// The messages the engine received from the mark on, without the status polls.
        /// </summary>
        private List<KeyValuePair<MessageID, byte[]>> ReceivedSince(int mark)
        {
            // Skip(mark) drops everything the engine received before the action. Status polls are
            // removed because they arrive continually and would sit between the messages under
            // test.
            return m_fixture.Engine.Received.Skip(mark).Where(m => m.Key != MessageID.QUERY_STATUS_REQUEST).ToList();
        }

        /// <summary>
        /// The ids must appear in the given order, but other messages may lie between them.
        /// </summary>
        private static void AssertInOrder(List<KeyValuePair<MessageID, byte[]>> received, params MessageID[] ids)
        {
            int at = 0;
            foreach (MessageID id in ids)
            {
                // Each search starts just past the previous match. For [A, X, B], asking A then B
                // finds 0, then 2 from index 1. Asking B then A finds 2, then searches from 3 and
                // gets -1.
                at = received.FindIndex(at, m => m.Key == id);
                Assert.True(at >= 0, id + " not received in order in: " + string.Join(",", received.Select(m => m.Key)));
                at++;
            }
        }

        private static bool EndsWith(byte[] body, byte[] tail)
        {
            // Compares only the last tail.Length bytes. With a 120-byte body and the 100-byte job
            // data, bytes 20 to 119 are compared. A body shorter than the tail returns false at
            // once.
            return body.Length >= tail.Length && body.Skip(body.Length - tail.Length).SequenceEqual(tail);
        }

        private void WaitForIdle()
        {
            ControllerFixture.WaitFor(() => m_fixture.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle");
        }

        private void WaitForLine(ControllerState state, uint pages)
        {
            // State and page count must hold together, so a pause counts as done only once the
            // expected page is in the count.
            ControllerFixture.WaitFor(() => m_fixture.Line1.LineMonitor.CurrentStatus.State == state
                && m_fixture.Line1.LineMonitor.CurrentStatus.PagesPrinted == pages, "line 1 " + state + " with " + pages + " pages");
        }

        /// <summary>
        /// Stops the job if one runs, unloads it, clears line 1's errors and removes the job folder.
        /// </summary>
        private void CleanUp(JobFileInfo job)
        {
            LineController line = m_fixture.Line1;
            // Unloading comes after the line is back to Idle; a job that is not running is only
            // unloaded.
            if (line.LineMonitor.CurrentStatus.State != ControllerState.Idle)
            {
                line.StopCurrentJob();
                WaitForIdle();
            }
            line.UnloadJob();
            // Line errors are cleared first. Then the cleared records under the print controller's
            // ShortNameWithLine source are removed, so later tests count from none.
            ErrorManager.Current.ClearSystemErrorsAndWarnings(line.Configuration.Guid);
            ErrorManager.Current.RemoveClearedErrors(m_fixture.PrintController1.Configuration.ShortNameWithLine);
            // T3 and the overspeed test change the page period; 500 is the value every test leaves
            // behind.
            m_fixture.Engine.PagePeriod = 500;
            // JobPath is the JobTest folder, so its parent is the unique JobTests_<guid>
            // directory.
            Directory.Delete(Path.GetDirectoryName(job.JobPath), true);
        }

        [Fact]
        public void T3_JobRunsTwoPagesIntoAProductionRecord()
        {
            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            Guid lineId = line.Configuration.Guid;
            byte[] jobData = OnBoardRipJobData();
            JobFileInfo job = MakeJob(JobFileInfo.JobType.OnBoardRIP, new JobProperties { JobCounter = 5 }, jobData);
            // The line counter is saved and persisted, and this run adds 2 to it, so the finally
            // block writes the old value back.
            uint lineCounter = line.LineMonitor.LineCounter.Value;
            // Twice the 500 that CleanUp restores, which leaves more time between pages for the
            // pause requests below.
            f.Engine.PagePeriod = 1000;
            try
            {
                // A job file that its writer still holds fails to load with the open error.
                string jobFile = Path.Combine(job.JobPath, JOB_NAME + "_1.ijs");
                // The exclusive handle (FileShare.None) makes the loader's own open fail, and that
                // failure surfaces as IOException.
                using (File.Open(jobFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.Throws<IOException>(() => new OnBoardRIPJob(jobFile).Load());
                }

                // Load: the job file with its schema, properties and variables; JobLoadedEvent.
                using (EventLog<JobLoadedEvent> loaded = new EventLog<JobLoadedEvent>(lineId))
                {
                    // The EventLog opened just above is already listening, so the JobLoadedEvent
                    // raised during LoadJob cannot be missed.
                    Assert.True(line.LoadJob(job, false));
                    Assert.Same(job, loaded.Next().Job);
                }
                // Schema 3 comes from byte 3 of the job data. JobData holds one OnBoardRIPJob per
                // engine, and index 0 is engine 1's.
                Assert.Equal(3, ((List<OnBoardRIPJob>)line.CurrentJob.JobData)[0].JobSchema);
                Assert.Equal(5u, line.CurrentJob.JobProperties.JobCounter);
                // Both variables are listed, in file order, even though @LineCounter is a Director
                // global rather than editable on start.
                Assert.Equal(new[] { "@LineCounter", "Lot" }, line.CurrentJob.EditableJobVariables.Values.Select(v => v.Name));

                // Start: stop, clear, alpha codes, hardware configuration, start print with the job
                // data, static record data; the engine's ReadyToPrint enables printing.
                int mark = f.Engine.Received.Count;
                using (EventLog<StackLightControlEvent> lights = new EventLog<StackLightControlEvent>(lineId))
                using (EventLog<PrintController.PagePrintedEvent> pages = new EventLog<PrintController.PagePrintedEvent>(f.PrintController1.Configuration.Guid))
                {
                    // Starting raises the green solid light for SystemReady and then page 1. Both
                    // logs were opened before the call.
                    Assert.True(line.StartJob(new StartJobParams()));
                    lights.Next(l => l.ErrorType == ErrorType.SystemReady && l.OutputSelect == StackLightOutput.GREEN && l.RequestedState == StackLightState.SOLID);
                    pages.Next(p => p.PageId == 1);
                    List<KeyValuePair<MessageID, byte[]>> received = ReceivedSince(mark);
                    // Checks order only; other messages may appear between these eight.
                    AssertInOrder(received, MessageID.STOP_PRINTING, MessageID.CLEAR_EMBEDDED_DATABASE, MessageID.ALPHA_CODES_TABLE,
                        MessageID.SET_PEN_CONFIGURATION, MessageID.IMAGER_CONFIGURATION_TIPS, MessageID.START_PRINT,
                        MessageID.INITIALIZE_STATIC_RECORD_DATA, MessageID.ENABLE_PRINTING);
                    Assert.Equal(ALPHA_CODES, received.First(m => m.Key == MessageID.ALPHA_CODES_TABLE).Value);
                    // The job file's bytes must form the tail of the START_PRINT body, after
                    // whatever header comes before them.
                    Assert.True(EndsWith(received.First(m => m.Key == MessageID.START_PRINT).Value, jobData));
                    // The static record's fields end with CR LF (13, 10), and the record ends with
                    // a form feed (12). "AB" is Lot's default value. Last() takes the most recent
                    // record sent.
                    Assert.Equal(new byte[] { (byte)'0', 13, 10, (byte)'A', (byte)'B', 13, 10, 12 },
                        f.Engine.ReadReceived<PrintRecord>(MessageID.INITIALIZE_STATIC_RECORD_DATA).Last().recordBytes);

                    // Pause after page 1 and resume; pause again after page 2.
                    line.PauseCurrentJob();
                    // A pause is confirmed by ReadyToPrint with exactly one page counted, not by
                    // the request returning.
                    WaitForLine(ControllerState.ReadyToPrint, 1);
                    line.ResumeCurrentJob();
                    // Resuming must give page 2 before the second pause, which then settles at two
                    // pages.
                    pages.Next(p => p.PageId == 2);
                    line.PauseCurrentJob();
                    WaitForLine(ControllerState.ReadyToPrint, 2);
                }

                // Stop: PrintingStoppedEvent, the job counter, the line counter and a production
                // record of two pages.
                using (EventLog<PrintingStoppedEvent> stopped = new EventLog<PrintingStoppedEvent>(lineId))
                using (EventLog<ProductionRecoredAddedEvent> production = new EventLog<ProductionRecoredAddedEvent>(lineId))
                {
                    mark = f.Engine.Received.Count;
                    line.StopCurrentJob();
                    stopped.Next();
                    // The production record is added when printing stops and carries the job name
                    // and the two pages.
                    ProductionRecord record = production.Next().Record;
                    Assert.Equal(JOB_NAME, record.JobName);
                    Assert.Equal(2u, record.PagesPrinted);
                }
                WaitForIdle();
                // Last() picks the STOP_PRINTING sent by this stop, not one from the start
                // sequence.
                Assert.Equal((byte)TIPSSystem.Hardware.StopMethod.StopLegacy, f.Engine.ReadReceived<StopPrinting>(MessageID.STOP_PRINTING).Last().stop_arg);
                JobProperties saved = new JobProperties();
                saved.Load(Path.Combine(job.JobPath, "JobProperties.xml"));
                // 7 = the saved JobCounter of 5 plus the two pages printed, read back from the job
                // folder's file.
                Assert.Equal(7u, saved.JobCounter);
                Assert.Equal(lineCounter + 2, line.LineMonitor.LineCounter.Value);
                // The line counter is checked both in memory and in line1_cache.xml under the
                // application path; Read falls back to 0 when the key is absent.
                Serializer cache = new Serializer(Path.Combine(f.Controller.ApplicationPath, "line1_cache.xml"), "ips.BuiltInVariables", false);
                Assert.Equal(lineCounter + 2, cache.Read("LineCounter", 0u));
                ProductionLog log = new ProductionLog();
                // Reads the production log from its file, so the record of two pages must have
                // been written, not only raised as an event.
                log.Load(line.LineMonitor.ProductionLogFilePath);
                Assert.Equal(2u, log.ProductionRecords.Last().PagesPrinted);

                // Unload: JobUnloadedEvent names the job unloaded.
                using (EventLog<JobUnloadedEvent> unloaded = new EventLog<JobUnloadedEvent>(lineId))
                {
                    line.UnloadJob();
                    Assert.Same(job, unloaded.Next().Job);
                }
                // After unloading, CurrentJob still exists but reports no job loaded.
                Assert.False(line.CurrentJob.JobLoaded);
            }
            finally
            {
                CleanUp(job);
                // Restored after CleanUp and saved, because the run's two pages were persisted to
                // the cache file.
                line.LineMonitor.LineCounter.Value = lineCounter;
                line.LineMonitor.SaveLineCounter();
            }
        }

        [Fact]
        public void T3_RemoteXmlJobWithEmbeddedDatabaseLocksAndRetrievesIt()
        {
            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            byte[] xml = System.Text.Encoding.UTF8.GetBytes("<job name=\"JobTest\"/>");
            byte[] database = { 1, 2, 3, 4, 5 };
            // DatabaseName keeps its .mdb extension here, but the file the controller uses is
            // "Records", as databasePath below shows.
            JobProperties properties = new JobProperties { UseEmbeddedDatabase = true, DatabaseName = "Records.mdb", JobCounter = 10 };
            JobFileInfo job = MakeJob(JobFileInfo.JobType.RemoteXML, properties, xml);
            // The database file is the name without its extension, in the job folder.
            string databasePath = Path.Combine(job.JobPath, "Records");
            File.WriteAllBytes(databasePath, database);
            // The lock file is named after the job and lives in the job folder. It exists only
            // while the job is enabled.
            string lockPath = Path.Combine(job.JobPath, JOB_NAME + ".lock");
            try
            {
                // A job file that its writer still holds fails to load with the open error.
                string jobFile = Path.Combine(job.JobPath, "JE1.xml");
                using (File.Open(jobFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // The RemoteXML loader takes the path in Load rather than in its constructor,
                    // and fails the same way on a held file.
                    Assert.Throws<IOException>(() => new RemoteXmlJob().Load(jobFile));
                }

                Assert.True(line.LoadJob(job, false));
                Assert.True(line.CurrentJob.JobProperties.UseEmbeddedDatabase);

                // Start: the XML job and the database go to the engine; the database's ACK and
                // ReadyToPrint enable printing, which makes the lock file.
                int mark = f.Engine.Received.Count;
                using (EventLog<PrintController.PagePrintedEvent> printed = new EventLog<PrintController.PagePrintedEvent>(f.PrintController1.Configuration.Guid))
                {
                    Assert.True(line.StartJob(new StartJobParams()));
                    printed.Next(p => p.PageId == 1);
                    line.PauseCurrentJob();
                }
                List<KeyValuePair<MessageID, byte[]>> received = ReceivedSince(mark);
                // An XML job is sent as LOAD_XML_JOB, followed by the database. The next line
                // checks that START_PRINT is never used.
                AssertInOrder(received, MessageID.LOAD_XML_JOB, MessageID.LOAD_EMBEDDED_DATABASE, MessageID.ENABLE_PRINTING);
                Assert.DoesNotContain(received, m => m.Key == MessageID.START_PRINT);
                Assert.True(EndsWith(received.First(m => m.Key == MessageID.LOAD_XML_JOB).Value, xml));
                // The database goes to the engine byte for byte: {1, 2, 3, 4, 5}.
                Assert.Equal(database, received.First(m => m.Key == MessageID.LOAD_EMBEDDED_DATABASE).Value);
                Assert.True(File.Exists(lockPath));
                // How many pages print before the pause takes effect depends on timing, so the
                // count is read here and used in the asserts that follow.
                ControllerFixture.WaitFor(() => line.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint
                    && line.LineMonitor.CurrentStatus.PagesPrinted > 0, "line 1 paused");
                uint pages = line.LineMonitor.CurrentStatus.PagesPrinted;

                // Stop: the record count and the database come back from the engine (over a
                // local copy changed meanwhile), the lock file goes, and the job properties take
                // the count.
                File.WriteAllBytes(databasePath, new byte[] { 0 });
                // A new mark, so the order check below sees only the stop sequence.
                mark = f.Engine.Received.Count;
                line.StopCurrentJob();
                WaitForIdle();
                // The database is cleared after the line reaches Idle, so the test waits for that
                // message before checking the order.
                ControllerFixture.WaitFor(() => ReceivedSince(mark).Any(m => m.Key == MessageID.CLEAR_EMBEDDED_DATABASE), "the database cleared");
                AssertInOrder(ReceivedSince(mark), MessageID.STOP_PRINTING, MessageID.REQUEST_RECORD_COUNT,
                    MessageID.REQUEST_EMBEDDED_DATABASE, MessageID.CLEAR_EMBEDDED_DATABASE);
                Assert.False(File.Exists(lockPath));
                // The engine's copy {1, 2, 3, 4, 5} overwrites the {0} written meanwhile, which
                // proves the file came back from the engine.
                Assert.Equal(database, File.ReadAllBytes(databasePath));
                JobProperties saved = new JobProperties();
                saved.Load(Path.Combine(job.JobPath, "JobProperties.xml"));
                // The counter adds the pages printed to the saved 10, so two pages would give 12.
                Assert.Equal(10 + pages, saved.JobCounter);
                Assert.Equal(pages, saved.LastRecrodPrinted);
            }
            finally
            {
                CleanUp(job);
            }
        }

        [Fact]
        public void T8_ImagerErrorStopsTheJobAndIsCleared()
        {
            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            Guid lineId = line.Configuration.Guid;
            // The error record's Source must be this controller's short name with its line.
            string source = f.PrintController1.Configuration.ShortNameWithLine;
            JobFileInfo job = MakeJob(JobFileInfo.JobType.OnBoardRIP, new JobProperties(), OnBoardRipJobData());
            try
            {
                Assert.True(line.LoadJob(job, false));
                using (EventLog<PrintController.PagePrintedEvent> pages = new EventLog<PrintController.PagePrintedEvent>(f.PrintController1.Configuration.Guid))
                using (EventLog<ErrorAddedEvent> added = new EventLog<ErrorAddedEvent>(lineId))
                using (EventLog<PrintingStoppedEvent> stopped = new EventLog<PrintingStoppedEvent>(lineId))
                {
                    // The stack light is turned on after the start, which saves the line's file.
                    Assert.True(line.StartJob(new StartJobParams()));
                    // Set only after StartJob succeeds, so the light messages that follow come
                    // from this job.
                    f.PrintController1.Configuration.EnableStackLight = true;
                    pages.Next(p => p.PageId == 1);
                    ControllerFixture.WaitFor(() => line.LineMonitor.CurrentStatus.State == ControllerState.Printing, "line 1 Printing");

                    // Firmware error 7 is recorded, but the job prints on.
                    f.Engine.SendError(7, 0);
                    // Waiting for one more page after code 7 shows the job kept printing.
                    added.Next(e => e.ErrorRecord.FirmwareErrorCode == 7);
                    pages.Next();
                    Assert.Equal(ControllerState.Printing, line.LineMonitor.CurrentStatus.State);

                    // Firmware error 5 (pen buffer out of sync) stops it: its record with the
                    // engine's text, the red light and alarm flashing, an operations record.
                    int mark = f.Engine.Received.Count;
                    f.Engine.SendError(5, 0);
                    // Code 5 is recorded as error 1000 on the line, keeps the firmware code, and
                    // takes its description from the engine's message table.
                    ErrorRecord record = added.Next(e => e.ErrorRecord.FirmwareErrorCode == 5).ErrorRecord;
                    Assert.Equal(1000, record.Code);
                    Assert.Equal(5u, record.FirmwareErrorCode);
                    Assert.Equal(source, record.Source);
                    Assert.Equal(V4Messages.ERROR_MESSAGES[5], record.Description);
                    stopped.Next();
                    WaitForIdle();
                    // Searches every STACK_LIGHT_CONTROL message received for red FLASH, without a
                    // mark.
                    ControllerFixture.WaitFor(() => f.Engine.ReadReceived<StackLightControl>(MessageID.STACK_LIGHT_CONTROL).Any(
                        l => l.outputSelect == (byte)StackLightOutput.RED && l.requestedState == (byte)StackLightState.FLASH), "the red light flashing");
                    Assert.Contains(ReceivedSince(mark), m => m.Key == MessageID.STOP_PRINTING);
                }
                Assert.Equal(2, ErrorManager.Current.GetErrorCounts(lineId).Errors);
                // The operations log gets a New record for code 5's description.
                Assert.Contains(line.LineMonitor.OperationsLog.OperationRecords, r => r.Description == V4Messages.ERROR_MESSAGES[5] && r.Action == ErrorAction.New);

                // Clearing: no errors left, the records say so, the red light goes off.
                Func<int> clearedRecords = () => line.LineMonitor.OperationsLog.OperationRecords.Count(r => r.Description == V4Messages.ERROR_MESSAGES[5] && r.Action == ErrorAction.OpCleared);
                // Earlier runs may have left OpCleared records in the log, so the test waits for
                // the count to rise rather than for a fixed number.
                int clearedBefore = clearedRecords();
                // Counts the light messages so far, so only messages after the clear are searched
                // for red OFF.
                int lightsBefore = f.Engine.ReadReceived<StackLightControl>(MessageID.STACK_LIGHT_CONTROL).Count;
                using (EventLog<ErrorClearedEvent> cleared = new EventLog<ErrorClearedEvent>(lineId))
                {
                    ErrorManager.Current.ClearSystemErrorsAndWarnings(lineId);
                    cleared.Next(e => e.ErrorRecord.FirmwareErrorCode == 5);
                }
                Assert.False(ErrorManager.Current.IsErrorExists(lineId));
                ControllerFixture.WaitFor(() => clearedRecords() > clearedBefore, "the cleared record");
                ControllerFixture.WaitFor(() => f.Engine.ReadReceived<StackLightControl>(MessageID.STACK_LIGHT_CONTROL).Skip(lightsBefore).Any(
                    l => l.outputSelect == (byte)StackLightOutput.RED && l.requestedState == (byte)StackLightState.OFF), "the red light off");

                // The controller's restart reads the operations log back from its file.
                f.PrintController1.Configuration.EnableStackLight = false;
                // A snapshot taken before the restart. Action and the round-trip time ("o") must
                // match after the log is read back, in the same order.
                List<OperationsRecord> records = line.LineMonitor.OperationsLog.OperationRecords.Where(r => r.Description == V4Messages.ERROR_MESSAGES[5]).ToList();
                f.Controller.RestartController();
                // The fixture's own wait, not this class's WaitForIdle, because the restart
                // replaces the controllers.
                f.WaitForIdle();
                Assert.Equal(records.Select(r => r.Action + " " + r.Time.ToString("o")),
                    f.Line1.LineMonitor.OperationsLog.OperationRecords.Where(r => r.Description == V4Messages.ERROR_MESSAGES[5]).Select(r => r.Action + " " + r.Time.ToString("o")));
            }
            finally
            {
                // Turned off again here in case an assert failed before the earlier reset.
                f.PrintController1.Configuration.EnableStackLight = false;
                CleanUp(job);
            }
        }

        [Fact]
        public void T8_OverSpeedStopsTheJob()
        {
            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            Guid lineId = line.Configuration.Guid;
            JobFileInfo job = MakeJob(JobFileInfo.JobType.OnBoardRIP, new JobProperties(), OnBoardRipJobData());
            try
            {
                Assert.True(line.LoadJob(job, false));
                using (EventLog<PrintController.PagePrintedEvent> pages = new EventLog<PrintController.PagePrintedEvent>(f.PrintController1.Configuration.Guid))
                using (EventLog<PrintingStoppedEvent> stopped = new EventLog<PrintingStoppedEvent>(lineId))
                {
                    Assert.True(line.StartJob(new StartJobParams()));
                    pages.Next(p => p.PageId == 1);
                    // Error 1010 must be absent while the page period is still normal, so the stop
                    // below comes from the speed change.
                    Assert.False(ErrorManager.Current.IsErrorReported(lineId, 1010, 0));

                    // A page every 50 ms is an encoder rate of 20 kHz, over the 15 kHz allowed.
                    f.Engine.PagePeriod = 50;
                    // The engine's faster pages alone must stop printing; the test never calls
                    // StopCurrentJob.
                    stopped.Next();
                }
                WaitForIdle();
                // CleanUp then puts the page period back to 500.
                Assert.True(ErrorManager.Current.IsErrorReported(lineId, 1010, 0));
            }
            finally
            {
                CleanUp(job);
            }
        }

        [Fact]
        public void PageSyncErrorWhenAControllerDriftsPastTheTolerance()
        {
            // A line of two print controllers that are not started: their page counts are fed
            // by hand, as the engines' page events would.
            SystemConfiguration system = new SystemConfiguration();
            LineConfig config = new LineConfig { LineNumber = 4, EnablePageSyncChecking = true, PageSyncTolerance = 150 };
            system.Devices.Add(config);
            // Dependencies are built after the line joins the system configuration and before
            // print controllers are added to it.
            config.BuildDependencies(system);
            config.AddPrintController(1, MACAddress.Empty, IPAddress.Loopback, IPAddress.Loopback, IPAddress.Any);
            config.AddPrintController(2, MACAddress.Empty, IPAddress.Loopback, IPAddress.Loopback, IPAddress.Any);
            LineController line = new LineController(config);
            foreach (PrintControllerConfig pc in config.PrintControllerConfigs)
            {
                line.PrintControllers.Add(new PrintController(pc));
            }
            PrintController pc1 = line.PrintControllers[0];
            PrintController pc2 = line.PrintControllers[1];
            // Both monitors and the line monitor are set up for a job before any page is fed in.
            pc1.PrintMonitor.InitializeToStartJob();
            pc2.PrintMonitor.InitializeToStartJob();
            line.LineMonitor.StartJob();

            // Feeds one page with each controller's encoder count and fires PagePrintedEvent for
            // controller 2 only. It then waits until both monitors have no count pending, which
            // means the line checked that page.
            Action<uint, uint, uint> page = (pageId, count1, count2) =>
            {
                pc1.PrintMonitor.PrintedPage(true, pageId, count1);
                pc2.PrintMonitor.PrintedPage(true, pageId, count2);
                EventManager.FireEvent(pc2.Configuration.Guid, new PrintController.PagePrintedEvent(4, pc2.Configuration.Guid, true, pageId, 0, 0));
                ControllerFixture.WaitFor(() => !pc1.PrintMonitor.HasEncoderCount() && !pc2.PrintMonitor.HasEncoderCount(), "page " + pageId + " checked");
            };
            try
            {
                // The first page sets the distance (200); pages within 150 of it pass, a page
                // past that raises error 1009.
                page(1, 1000, 1200);
                page(2, 2000, 2350);
                page(3, 3000, 3050);
                Assert.False(ErrorManager.Current.IsErrorReported(config.Guid, 1009, 0));
                page(4, 4000, 4351);
                ControllerFixture.WaitFor(() => ErrorManager.Current.IsErrorReported(config.Guid, 1009, 0), "error 1009");
            }
            finally
            {
                // Stopping the line monitor and clearing its errors keep error 1009 from lasting
                // past this test.
                line.LineMonitor.PrintingStopped();
                ErrorManager.Current.ClearSystemErrorsAndWarnings(config.Guid);
            }
        }

        [Fact]
        public void PagesPrintedWhileTheLineStopsAreCountedOnce()
        {
            // A line of one print controller that is not started: its status is set by hand, as
            // the engine's status would set it, while the line is Stopping.
            SystemConfiguration system = new SystemConfiguration();
            LineConfig config = new LineConfig { LineNumber = 4 };
            system.Devices.Add(config);
            config.BuildDependencies(system);
            config.AddPrintController(1, MACAddress.Empty, IPAddress.Loopback, IPAddress.Loopback, IPAddress.Any);
            LineController line = new LineController(config);
            PrintController pc = new PrintController(config.PrintControllerConfigs[0]);
            line.PrintControllers.Add(pc);
            // Startup subscribes the line monitor to events, which is why the finally block
            // unsubscribes it.
            line.LineMonitor.Startup();
            try
            {
                // The line is set to Stopping while the controller still reports Printing, the
                // window in which pages must still be counted.
                line.LineMonitor.CurrentStatus.State = ControllerState.Stopping;
                pc.CurrentStatus.State = ControllerState.Printing;
                foreach (uint pages in new uint[] { 1, 2, 3 })
                {
                    // Each status carries the controller's total pages, so the line counter must
                    // equal that total. After totals 1 and 2 it reads 2, not 3.
                    uint before = line.LineMonitor.PageCounter;
                    pc.CurrentStatus.PagesPrinted = pages;
                    EventManager.FireEvent(pc.Configuration.Guid, new UpdateStatusEvent());
                    ControllerFixture.WaitFor(() => line.LineMonitor.PageCounter != before, "page " + pages + " counted");
                    Assert.Equal(pages, line.LineMonitor.PageCounter);
                }
            }
            finally
            {
                // A hand-built line is not shut down by the fixture, so its monitor's
                // subscriptions are removed here.
                EventManager.UnSubscribeAll(line.LineMonitor);
            }
        }

        [Fact]
        public void HardwareConfigurationSkipsIoEventsPastTheEnginesLists()
        {
            // The engine takes 7 input and 2 output events: input 8 and output 3 are past them.
            ControllerFixture f = m_fixture;
            IOEventsConfig events = f.PrintController1.Configuration.IOEventsConfig;
            // Input key 8 and output key 3 each lie one past the engine's lists of 7 inputs and 2
            // outputs.
            events.InputEventConfigs.Add(8, new InputEventConfig(8, "Input 7"));
            events.OutputEventConfigs.Add(3, new OutputEventConfig(3, "Output 3"));
            try
            {
                int mark = f.Engine.Received.Count;
                // The event goes out on the empty Guid and names PrintController1 in its body.
                EventManager.FireEvent(Guid.Empty, new SendHardwareConfigurationEvent(f.PrintController1.Configuration.Guid));
                // LOAD_INK_DATABASE serves as the sign that the configuration was sent.
                // IMAGER_CONFIGURATION_TIPS must still be among the messages despite the extra
                // events.
                ControllerFixture.WaitFor(() => ReceivedSince(mark).Any(m => m.Key == MessageID.LOAD_INK_DATABASE), "the hardware configuration");
                Assert.Contains(ReceivedSince(mark), m => m.Key == MessageID.IMAGER_CONFIGURATION_TIPS);
            }
            finally
            {
                // Removing both events leaves PrintController1's configuration as the test found
                // it.
                events.InputEventConfigs.Remove(8);
                events.OutputEventConfigs.Remove(3);
            }
        }
    }
}
