using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Tests.V4;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using TIPSSystem.Hardware;
using TIPSSystem.Utilities;
using Tsg.Messaging;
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
            string folder = SimpleIpsTcpTests.MakeJob(JOB_NAME);
            BlockingCollection<IddCommand> received = new BlockingCollection<IddCommand>();
            ddSocketClient client = new ddSocketClient(ddConfig.DD_PORT2, "127.0.0.1", new ddConfig());
            // Keep-alives left out.
            client.ReceivedMessage += (sender, e) =>
            {
                IddCommand command = ((ddMessageEventArgs)e).Command;
                if (command.MessageID != (byte)ddCommand.KeepAlive)
                {
                    received.Add(command);
                }
            };
            Func<ddCommand, IddCommand> expect = id =>
            {
                IddCommand next;
                Assert.True(received.TryTake(out next, TIMEOUT), "Nothing received; waiting for " + id);
                Assert.Equal(id, (ddCommand)next.MessageID);
                return next;
            };
            TipsConfig config = TipsController.Current.Configuration;
            bool hideErrors = config.HideDDErrors;
            try
            {
                client.Connect();
                Assert.True(client.IsConnected());

                // Clients that send GetSystemStatus as soon as they connect get its ack and answer,
                // also when many connect at once.
                Action askEagerly = () =>
                {
                    using (TcpClient eager = new TcpClient("127.0.0.1", ddConfig.DD_PORT2))
                    {
                        NetworkStream stream = eager.GetStream();
                        stream.ReadTimeout = TIMEOUT;
                        stream.Write(new byte[] { 0x02, 0x12, 0x03 }, 0, 3);
                        byte[] answer = new byte[7];
                        for (int read = 0, n; read < answer.Length; read += n)
                        {
                            n = stream.Read(answer, read, answer.Length - read);
                            Assert.True(n > 0, "Connection closed before the answer");
                        }
                        Assert.Equal(new byte[] { 0x02, 0x20, 0x12, 0x03, 0x02, 0x23, 0x03 }, answer);
                    }
                };
                for (int i = 0; i < 10; i++)
                {
                    askEagerly();
                }
                Parallel.For(0, 500, new ParallelOptions { MaxDegreeOfParallelism = 20 }, i => askEagerly());

                // A COM command whose client was closed before the answer: the answer fails (reported,
                // kept off the error records here), and the next command is still served.
                ComPortClient closed = ComPortTests.ClientOfLine1(folder);
                closed.Disconnect();
                config.HideDDErrors = true;
                EventManager.FireEvent(Guid.Empty, new ddEvent(new GetSystemStatus(), closed));

                // The line is Idle: not ready, and a page is taken (DataAck) but refused with 1019.
                client.SendMessage(new GetSystemStatus());
                Assert.Equal((byte)ddCommand.Get_System_Status, ((CommandAcknowledge)expect(ddCommand.Command_Acknowledge)).AcknowledgedMessageID);
                expect(ddCommand.System_Not_Ready);
                config.HideDDErrors = hideErrors;
                using (EventLog<ErrorAddedEvent> errors = new EventLog<ErrorAddedEvent>(lineId))
                {
                    client.SendMessage(new PrintDynamicData(Encoding.ASCII.GetBytes("EARLY\f")));
                    expect(ddCommand.Data_Acknowledge);
                    Assert.Equal((uint)ErrorAndWarningCodes.INCOMPATIBLE_IMAGER_STATE, ((ImagerError)expect(ddCommand.Imager_Error)).ErrorCode);
                    errors.Next(e => e.ErrorRecord.Code == ErrorAndWarningCodes.INCOMPATIBLE_IMAGER_STATE);
                }
                ErrorManager.Current.ClearSystemErrorsAndWarnings(lineId);

                // A stored job, its pages from print records: StartJob loads it by name and starts
                // it, and the line reports itself ready once the engine is.
                f.Engine.RecordsOnly = true;
                client.SendMessage(new StartJob { JobName = JOB_NAME });
                expect(ddCommand.Command_Acknowledge);
                expect(ddCommand.System_Ready);
                Assert.Equal(JOB_NAME, f.Line1.CurrentJob.JobName);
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

                // StopJob stops the line; StartJob without a name starts the loaded job again.
                client.SendMessage(new StopJob());
                expect(ddCommand.Command_Acknowledge);
                expect(ddCommand.System_Not_Ready);
                ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle", TIMEOUT);
                client.SendMessage(new StartJob());
                expect(ddCommand.Command_Acknowledge);
                expect(ddCommand.System_Ready);
            }
            finally
            {
                config.HideDDErrors = hideErrors;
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
