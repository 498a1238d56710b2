using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using SimpleIPS;
using TIPSSystem;
using TIPSSystem.Hardware;
using TIPSSystem.Jobs;
using TIPSSystem.SimpleIps;
using TIPSSystem.Utilities;
using Tsg.Messaging;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T4: Simple IPS XML over TCP 4865. A SimpleIpsSocketClient sends commands to the
    /// SimpleIpsSocketManager of the controller that the fixture started; every command is acked
    /// by name, then answered.
    /// </summary>
    [Collection("Controller")]
    public class SimpleIpsTcpTests
    {
        /// <summary>
        /// Job folder name shared with the UDP tests, which create and delete the same folder
        /// through MakeJob.
        /// </summary>
        internal const string JOB_NAME = "SimpleIpsJob";
        /// <summary>
        /// Milliseconds; used for every state wait, for IpsClient's wait on a reply and as the UDP
        /// socket's receive timeout.
        /// </summary>
        internal const int TIMEOUT = 20000;

        // One link for all: the server, dropping a client, takes no other for 10 s.
        private static readonly Lazy<IpsClient> s_client = new Lazy<IpsClient>(() => new IpsClient());

        private readonly ControllerFixture m_fixture;

        public SimpleIpsTcpTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// A stored OnBoardRIP job for print controller 1, where RunJob finds it by name:
        /// &lt;root&gt;/Jobs/OnBoard RIP/&lt;name&gt;/&lt;name&gt;_1.ijs (schema 1). Returns its folder.
        /// </summary>
        internal static string MakeJob(string name)
        {
            // JobsPath may hold backslashes; they are turned into this platform's separator so the
            // path also works where '/' is the separator.
            string jobs = TipsController.Current.JobsPath.Replace('\\', Path.DirectorySeparatorChar);
            string folder = Path.Combine(jobs, "OnBoard RIP", name);
            // CreateDirectory does nothing if the folder already exists, so a folder left by an
            // earlier run is reused.
            Directory.CreateDirectory(folder);
            // The "_1" suffix ties the file to print controller 1; its content is a fixed
            // seven-byte array.
            File.WriteAllBytes(Path.Combine(folder, name + "_1.ijs"), new byte[] { 0, 0, 0, 1, 0x49, 0x50, 0x53 });
            // Callers delete this folder recursively in their finally blocks.
            return folder;
        }

        /// <summary>
        /// Stops the line if a test left it printing, unloads its job and clears its errors.
        /// </summary>
        internal static void PutLineBack(ControllerFixture f)
        {
            // StopCurrentJob and the wait run only when the line is not already Idle; the unload
            // and error clearing below run in every case.
            if (f.Line1.LineMonitor.CurrentStatus.State != ControllerState.Idle)
            {
                f.Line1.StopCurrentJob();
                ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle", TIMEOUT);
            }
            f.Line1.UnloadJob();
            ErrorManager.Current.ClearSystemErrorsAndWarnings(f.Line1.Configuration.Guid);
        }

        /// <summary>
        /// Takes the next queued command, which Next requires to be a ResultCmd. Comparing the four
        /// fields as one array makes a failure show all of them together.
        /// </summary>
        private static void ExpectResult(IpsClient client, bool success, ErrorType type, int code, string text)
        {
            ResultCmd result = client.Next<ResultCmd>();
            Assert.Equal(new object[] { success, type, code, text }, new object[] { result.Success, result.ErrorType, result.Code, result.Text });
        }

        [Fact]
        public void T4_LineStatusLoadRunJobRunJobAndStopJob()
        {
            ControllerFixture f = m_fixture;
            string folder = MakeJob(JOB_NAME);
            try
            {
                // The first use of the Lazy creates the client and connects it; every later test
                // reuses that connection.
                IpsClient client = s_client.Value;
                client.Send(new LineStatusCmd());
                client.NextAck("LineStatus");
                TipsStatusStructured status = client.Next<LineStatusResponseCmd>().TipsStatus;
                Assert.Equal(f.Controller.LineControllers.Count, status.Lines.Count);
                LineStatusStructured line = status.Lines.Single(l => l.LineNumber == 1);
                Assert.Equal(ControllerState.Idle, line.PrintControllers.Single().Status.State);

                // A start tag with an attribute ends at its plain end tag.
                client.Send(new FreeXmlCmd { XmlCommand = "<LineStatus version=\"1\"></LineStatus>" });
                // Sent as free text, the command is still acked under the root element's name and
                // answered like the typed LineStatusCmd.
                client.NextAck("LineStatus");
                client.Next<LineStatusResponseCmd>();

                // LoadRunJob without AutoStartPrint only loads the job.
                client.Send(new LoadRunJobCmd { LineNumber = 1, JobName = JOB_NAME });
                client.NextAck("LoadRunJob");
                // A success Result carries ErrorType.Unknown, code 0 and the command's name as its
                // text.
                ExpectResult(client, true, ErrorType.Unknown, 0, "LoadRunJob");
                Assert.Equal(JOB_NAME, f.Line1.CurrentJob.JobName);
                Assert.Equal(ControllerState.Idle, f.Line1.LineMonitor.CurrentStatus.State);

                // RunJob loads and starts it: the engine prints.
                int starts = f.Engine.Received.Count(m => m.Key == MessageID.START_PRINT);
                // START_PRINT messages are counted just before sending, so prints from earlier
                // tests do not count; exactly one more must arrive.
                client.Send(new RunJobCmd { LineNumber = 1, JobName = JOB_NAME });
                client.NextAck("RunJob");
                ExpectResult(client, true, ErrorType.Unknown, 0, "RunJob");
                // Printing is reached after the Result, so the state is polled rather than read
                // once.
                ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Printing, "line 1 Printing", TIMEOUT);
                Assert.Equal(starts + 1, f.Engine.Received.Count(m => m.Key == MessageID.START_PRINT));

                client.Send(new LineStatusCmd());
                client.NextAck("LineStatus");
                line = client.Next<LineStatusResponseCmd>().TipsStatus.Lines.Single(l => l.LineNumber == 1);
                Assert.True(line.JobStatus.jobLoaded);
                Assert.Equal(JOB_NAME, line.JobStatus.jobName);

                client.Send(new StopJobCmd { LineNumber = 1 });
                client.NextAck("StopJob");
                ExpectResult(client, true, ErrorType.Unknown, 0, "StopJob");
                ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle", TIMEOUT);
            }
            finally
            {
                // The line is stopped and its job unloaded before the job's folder is deleted.
                PutLineBack(f);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void T4_DirConfigAndLoadRunXMLJobStartedOnRequest()
        {
            ControllerFixture f = m_fixture;
            VerticalResolution original = f.Line1.Configuration.VerticalResolution;
            string text = "<Job>T4 remote XML job</Job>";
            try
            {
                IpsClient client = s_client.Value;
                // Stepping through 300 and then 600 makes at least one real change whatever the
                // starting value, and leaves the line at 600, the DPI the XML job record below
                // uses.
                foreach (VerticalResolution dpi in new[] { VerticalResolution.DPI_300, VerticalResolution.DPI_600 })
                {
                    client.Send(new DirConfigCmd { VerticalResolution = dpi == VerticalResolution.DPI_300 ? "300_DPI" : "600_DPI" });
                    client.NextAck("DirConfig");
                    ExpectResult(client, true, ErrorType.Unknown, 0, "DirConfig");
                    ControllerFixture.WaitFor(() => f.Line1.Configuration.VerticalResolution == dpi, "line 1 at " + dpi, TIMEOUT);
                }

                // Stored, checked and loaded on line 1, then started: the engine gets the job text.
                LoadRunXMLJobCmd cmd = new LoadRunXMLJobCmd { AutoStartPrint = true, AutoStartTimeoutInSeconds = 20 };
                cmd.LineNumbers.Add(1);
                cmd.JetEngineJobs.Add(new XMLJobRecord { JobName = "T4Xml", JetEngineNumber = 1, VericalDPI = 600, HorizontalDPI = 600, JobRecordText = text });
                client.Send(cmd);
                client.NextAck("LoadRunXMLJob");
                ExpectResult(client, true, ErrorType.Unknown, 0, "LoadRunXMLJob");
                Assert.Equal(text, File.ReadAllText(Path.Combine(f.Controller.RemoteXmlJobsPath.Replace('\\', Path.DirectorySeparatorChar), "Line1", "JE1.xml")));
                Assert.Equal("T4Xml", f.Line1.CurrentJob.JobName);
                // The engine must have received a LOAD_XML_JOB whose payload, read as ASCII, is
                // the job text exactly.
                Assert.Contains(f.Engine.Received, m => m.Key == MessageID.LOAD_XML_JOB && Encoding.ASCII.GetString(m.Value) == text);
                // Either state is accepted for a job loaded with AutoStartPrint.
                Assert.Contains(f.Line1.LineMonitor.CurrentStatus.State, new[] { ControllerState.ReadyToPrint, ControllerState.Printing });
            }
            finally
            {
                if (f.Line1.Configuration.VerticalResolution != original)
                {
                    // The resolution is restored by firing the change event directly instead of
                    // sending another DirConfig, and only when it differs from the saved value.
                    EventManager.FireEvent(Guid.Empty, new DirConfigChangedEvent { VericalResolution = original });
                }
                PutLineBack(f);
                // Removes the remote XML job files this test wrote.
                RemoteXMLJobHelper.PurgeRemoteXmlJobs();
            }
        }

        [Fact]
        public void T4_ErrorResults()
        {
            IpsClient client = s_client.Value;
            // Malformed XML: acked under its root name, then 1016 with the place of the fault.
            client.Send(new FreeXmlCmd { XmlCommand = "<LineStatus><Open></LineStatus>" });
            // Even unparsable XML is acked under its root element's name before the error Result.
            client.NextAck("LineStatus");
            ResultCmd malformed = client.Next<ResultCmd>();
            Assert.Equal(ErrorAndWarningCodes.INVALID_XML_ERROR, malformed.Code);
            // The error text names the position in the XML where parsing failed.
            Assert.Contains("LinePosition", malformed.Text);

            client.Send(new FreeXmlCmd { XmlCommand = "<NoSuchCommand></NoSuchCommand>" });
            client.NextAck("NoSuchCommand");
            Assert.Equal(ErrorAndWarningCodes.UNKNOWN_COMMAND, client.Next<ResultCmd>().Code);

            client.Send(new RunJobCmd { LineNumber = 9, JobName = JOB_NAME });
            client.NextAck("RunJob");
            // An invalid line number yields one warning Result whose text is the number, with no
            // closing Result named after the command.
            ExpectResult(client, false, ErrorType.Warning, ErrorAndWarningCodes.INVALID_LINE_WARNING, "9");

            client.Send(new RunJobCmd { LineNumber = 1, JobName = "NoSuchJob" });
            client.NextAck("RunJob");
            ExpectResult(client, false, ErrorType.Warning, ErrorAndWarningCodes.UNABLE_LOAD_JOB, "NoSuchJob");
            // An unloadable job yields two Results: a warning naming the job, then a failure
            // Result named after the command.
            ExpectResult(client, false, ErrorType.Unknown, 0, "RunJob");

            // A job that an unfinished run left locked is loaded but cannot start: 2011.
            string folder = MakeJob(JOB_NAME);
            try
            {
                // An empty file with the lock extension beside the job stands for an unfinished
                // run.
                File.WriteAllText(Path.Combine(folder, JOB_NAME + JobFileInfo.LOCK_FILE_EXT), "");
                client.Send(new RunJobCmd { LineNumber = 1, JobName = JOB_NAME });
                client.NextAck("RunJob");
                ExpectResult(client, false, ErrorType.Warning, ErrorAndWarningCodes.UNABLE_RUN_JOB, JOB_NAME);
                ExpectResult(client, false, ErrorType.Unknown, 0, "RunJob");
                Assert.Equal(ControllerState.Idle, m_fixture.Line1.LineMonitor.CurrentStatus.State);
            }
            finally
            {
                PutLineBack(m_fixture);
                Directory.Delete(folder, true);
            }

            client.Send(new DirConfigCmd { VerticalResolution = "450_DPI" });
            client.NextAck("DirConfig");
            // An unsupported resolution string gives INVALID_PARAMETER_ERROR, then the closing
            // failure Result below.
            Assert.Equal(ErrorAndWarningCodes.INVALID_PARAMETER_ERROR, client.Next<ResultCmd>().Code);
            ExpectResult(client, false, ErrorType.Unknown, 0, "DirConfig");

            // A remote XML job file that cannot be written (a file holds the folder's place): 1013.
            string remoteXml = m_fixture.Controller.RemoteXmlJobsPath.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
            // The remote jobs are purged first, then a plain file is written at the folder's own
            // path.
            RemoteXMLJobHelper.PurgeRemoteXmlJobs();
            File.WriteAllText(remoteXml, "");
            try
            {
                // AutoStartPrint is left unset here.
                LoadRunXMLJobCmd cmd = new LoadRunXMLJobCmd();
                cmd.LineNumbers.Add(1);
                cmd.JetEngineJobs.Add(new XMLJobRecord { JobName = "T4Xml", JetEngineNumber = 1, VericalDPI = 600, HorizontalDPI = 600, JobRecordText = "<Job/>" });
                client.Send(cmd);
                client.NextAck("LoadRunXMLJob");
                // The failed write is reported as UNEXPECTED_ERROR with empty text, followed by
                // the closing failure Result.
                ExpectResult(client, false, ErrorType.Unknown, ErrorAndWarningCodes.UNEXPECTED_ERROR, "");
                ExpectResult(client, false, ErrorType.Unknown, 0, "LoadRunXMLJob");
            }
            finally
            {
                // Deleting the file frees the path for later tests that write remote XML jobs.
                File.Delete(remoteXml);
            }
        }
    }

    /// <summary>
    /// The project's own Simple IPS client on 127.0.0.1:4865, keeping what it receives. It acks
    /// what it receives and waits for the ack of what it sends, as SimpleIPS's link does.
    /// </summary>
    internal sealed class IpsClient
    {
        private readonly SimpleIpsSocketClient m_client;
        /// <summary>
        /// Filled by the socket's ReceivedMessage handler and drained by the test thread through
        /// Next.
        /// </summary>
        private readonly BlockingCollection<ISimpleIpsCommand> m_received = new BlockingCollection<ISimpleIpsCommand>();

        public IpsClient()
        {
            m_client = new SimpleIpsSocketClient("127.0.0.1", new SimpleIpsConfig());
            // Keep-alive acks left out.
            m_client.ReceivedMessage += (sender, e) =>
            {
                ISimpleIpsCommand command = ((AsciiMessageEventArgs)e).Command;
                // Keep-alive Acks are dropped because they would otherwise sit between the replies
                // that tests read in order.
                if (!(command is AckCmd && ((AckCmd)command).AcknowledgedName == "KeepAlive"))
                {
                    m_received.Add(command);
                }
            };
            m_client.Connect();
            // The constructor fails at once if the server did not accept the connection.
            Assert.True(m_client.IsConnected());
        }

        public void Send(ISimpleIpsCommand cmd)
        {
            m_client.SendMessage(cmd);
        }

        /// <summary>
        /// The next command received.
        /// </summary>
        public T Next<T>() where T : ISimpleIpsCommand
        {
            ISimpleIpsCommand next;
            // Waits up to TIMEOUT for a command; the failure message names the type that was
            // expected.
            Assert.True(m_received.TryTake(out next, SimpleIpsTcpTests.TIMEOUT), "Nothing received; waiting for " + typeof(T).Name);
            // IsType checks the exact type, so a command of another type fails the test instead of
            // being skipped.
            return Assert.IsType<T>(next);
        }

        public void NextAck(string name)
        {
            // Takes the next command, which must be an Ack, and checks the name it acknowledges.
            Assert.Equal(name, Next<AckCmd>().AcknowledgedName);
        }
    }
}
