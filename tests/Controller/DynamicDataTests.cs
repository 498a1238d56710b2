using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Tests.V4;
using TIPSSystem.DynamicData;
using TIPSSystem.Hardware;
using TIPSSystem.Jobs;
using TIPSSystem.Utilities;
using MessageID = V4Communications.V4Messages.MessageID;
using PrintRecord = V4Communications.V4Messages.PrintRecord;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T6: dynamic data over TCP. A ddSocketClient on line 1's port (5136) talks to the
    /// controller's ddSocketManager and DynamicDataProcessor; pages reach the imager stand-in as
    /// print records.
    /// </summary>
    [Collection("Controller")]
    public class DynamicDataTests
    {
        private const string JOB_NAME = "DDRecordsJob";
        private const int TIMEOUT = 20000;

        private readonly ControllerFixture m_fixture;

        public DynamicDataTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void T6_StatusStartPagesAndStopOverTcp()
        {
            ControllerFixture f = m_fixture;
            Guid lineId = f.Line1.Configuration.Guid;
            string folder = Path.Combine(Path.GetTempPath(), "DynamicDataTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            BlockingCollection<IddCommand> received = new BlockingCollection<IddCommand>();
            ddSocketClient client = new ddSocketClient(ddConfig.DD_PORT2, "127.0.0.1", new ddConfig());
            client.ReceivedMessage += (sender, e) => received.Add(((ddMessageEventArgs)e).Command);
            Func<ddCommand, IddCommand> expect = id =>
            {
                IddCommand next;
                do
                {
                    Assert.True(received.TryTake(out next, TIMEOUT), "Nothing received; waiting for " + id);
                }
                while (next.MessageID == (byte)ddCommand.KeepAlive);
                Assert.Equal(id, (ddCommand)next.MessageID);
                return next;
            };
            try
            {
                client.Connect();
                Assert.True(client.IsConnected());

                // The line is Idle: not ready, and a page is taken (DataAck) but refused with 1019.
                client.SendMessage(new GetSystemStatus());
                Assert.Equal((byte)ddCommand.Get_System_Status, ((CommandAcknowledge)expect(ddCommand.Command_Acknowledge)).AcknowledgedMessageID);
                expect(ddCommand.System_Not_Ready);
                using (EventLog<ErrorAddedEvent> errors = new EventLog<ErrorAddedEvent>(lineId))
                {
                    client.SendMessage(new PrintDynamicData(Encoding.ASCII.GetBytes("EARLY\f")));
                    expect(ddCommand.Data_Acknowledge);
                    Assert.Equal((uint)ErrorAndWarningCodes.INCOMPATIBLE_IMAGER_STATE, ((ImagerError)expect(ddCommand.Imager_Error)).ErrorCode);
                    errors.Next(e => e.ErrorRecord.Code == ErrorAndWarningCodes.INCOMPATIBLE_IMAGER_STATE);
                }
                ErrorManager.Current.ClearSystemErrorsAndWarnings(lineId);

                // A job whose pages come from print records: StartJob starts it, and the line
                // reports itself ready once the engine is.
                File.WriteAllBytes(Path.Combine(folder, JOB_NAME + "_1.ijs"), new byte[] { 0, 0, 0, 1, 0x44, 0x44 });
                JobFileInfo job = new JobFileInfo(JobFileInfo.JobLocation.CompactFlash, JobFileInfo.JobType.OnBoardRIP);
                job.JobPath = folder;
                job.JobName = JOB_NAME;
                Assert.True(f.Line1.LoadJob(job, false));
                f.Engine.RecordsOnly = true;
                client.SendMessage(new StartJob { JobName = JOB_NAME });
                expect(ddCommand.Command_Acknowledge);
                expect(ddCommand.System_Ready);
                ControllerFixture.WaitFor(() => f.Controller.DDProcessor.GetLineQ(0).IsActivated, "the line's page queue active");

                // A page: acked, sent to the engine as print record 1 with its data, printed.
                byte[] page = Encoding.ASCII.GetBytes("REC1\r\nREC2\f");
                client.SendMessage(new PrintDynamicData(page));
                expect(ddCommand.Data_Acknowledge);
                expect(ddCommand.Page_Printed);
                PrintRecord record = f.Engine.ReadReceived<PrintRecord>(MessageID.PRINT_RECORD).Single(r => r.recordBytes.SequenceEqual(page));
                Assert.Equal(1u, record.uliPageNumber);

                // Paused, the line is ReadyToPrint: GetSystemStatus answers ready.
                f.Line1.PauseCurrentJob();
                ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint, "line 1 ReadyToPrint", TIMEOUT);
                client.SendMessage(new GetSystemStatus());
                expect(ddCommand.Command_Acknowledge);
                expect(ddCommand.System_Ready);

                // StopJob stops the line.
                client.SendMessage(new StopJob());
                expect(ddCommand.Command_Acknowledge);
                expect(ddCommand.System_Not_Ready);
                ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle", TIMEOUT);
            }
            finally
            {
                f.Engine.RecordsOnly = false;
                client.Disconnect(null);
                if (f.Line1.LineMonitor.CurrentStatus.State != ControllerState.Idle)
                {
                    f.Line1.StopCurrentJob();
                    ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle", TIMEOUT);
                }
                f.Line1.UnloadJob();
                ErrorManager.Current.ClearSystemErrorsAndWarnings(lineId);
                Directory.Delete(folder, true);
            }
        }
    }
}
