/*
 * Sends binary Simple IPS datagrams to the controller's UDP port from a loopback socket and reads
 * each reply with the same layout the server expects. A reply has a leading byte that must be 2, a
 * command id and a GUID. SimpleIpsCommandFactory turns these into a command, which then reads the
 * rest of the datagram. Exchange waits for a fixed number of reply datagrams and checks that
 * exactly one of them acknowledges the sent command. The test also points the logger's last-N-logs
 * dump at a temporary folder, so that it can count a parse error for a command id that no class
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TIPSSystem.Hardware;
using TIPSSystem.SimpleIps;
using Tsg.IO;
using Tsg.Utilities;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T5: Simple IPS binary over UDP 4864. Datagrams built by the commands' own BuildMessage go
    /// to the IpsProxy of the controller that the fixture started; the replies are read as
    /// IpsProxy reads a datagram.
    /// </summary>
    [Collection("Controller")]
    public class SimpleIpsUdpTests
    {
        private readonly ControllerFixture m_fixture;

        public SimpleIpsUdpTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// Every datagram goes to the loopback address at the Simple IPS UDP port.
        /// </summary>
        private static void Send(UdpClient udp, byte[] datagram)
        {
            udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, SimpleIpsConfig.SIMPLEIPS_PORT));
        }

        /// <summary>
        /// Sends the command and takes the datagrams that answer it, the Ack first found among
        /// them: it must carry the command's GUID and name.
        /// </summary>
        private static List<ISimpleIpsCommand> Exchange(UdpClient udp, ISimpleIpsCommand cmd, int count)
        {
            Send(udp, cmd.BuildMessage());
            List<ISimpleIpsCommand> replies = new List<ISimpleIpsCommand>();
            // The caller gives the number of datagrams to wait for, 2 for an Ack and one reply.
            // Receive blocks until the socket's ReceiveTimeout, then throws.
            while (replies.Count < count)
            {
                IPEndPoint from = null;
                byte[] data = udp.Receive(ref from);
                // Replies must come from the server's own port.
                Assert.Equal(SimpleIpsConfig.SIMPLEIPS_PORT, from.Port);
                using (TsgBinaryReader reader = new TsgBinaryReader(new MemoryStream(data), false))
                {
                    Assert.Equal(2, reader.ReadByte());
                    ISimpleIpsCommand reply = SimpleIpsCommandFactory.Create((SimpleIpsCommand)reader.ReadByte(), reader.ReadGuid());
                    reply.Read(reader);
                    // No bytes may be left over, so a reply whose Read consumes too few bytes
                    // fails here.
                    Assert.Equal(0, reader.BytesRemaining);
                    replies.Add(reply);
                }
            }
            // The Ack may arrive before or after the other reply, but there must be exactly one.
            AckCmd ack = replies.OfType<AckCmd>().Single();
            Assert.Equal(cmd.Guid, ack.AcknowledgedGuid);
            Assert.Equal(cmd.Name, ack.AcknowledgedName);
            // The Ack has its own GUID, distinct from the one it acknowledges.
            Assert.NotEqual(cmd.Guid, ack.Guid);
            return replies;
        }

        private static int CountLogged(string text, string folder)
        {
            // Dumps the recent log lines into the folder set as FilePathLastNLogs. Single expects
            // that folder to hold just this one dump.
            Logger.WriteLastNLogs();
            string file = Directory.GetFiles(folder).Single();
            int count = File.ReadAllLines(file).Count(l => l.Contains(text));
            // The dump is deleted after counting, so the next call again finds a single file.
            File.Delete(file);
            return count;
        }

        [Fact]
        public void T5_LineStatusAndRunJobOverUdp()
        {
            ControllerFixture f = m_fixture;
            string job = SimpleIpsTcpTests.MakeJob(SimpleIpsTcpTests.JOB_NAME);
            // A fresh folder name for each run keeps dumps from other runs out of the count.
            string logs = Path.Combine(Path.GetTempPath(), "SimpleIpsUdpTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logs);
            string oldLogs = Logger.Current.FilePathLastNLogs;
            // The previous path is saved first and restored in the finally block.
            Logger.Current.FilePathLastNLogs = logs;
            try
            {
                // Port 0 lets the system choose a free local port for the replies.
                using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    udp.Client.ReceiveTimeout = SimpleIpsTcpTests.TIMEOUT;

                    LineStatusStructured line = Exchange(udp, new LineStatusCmd(), 2).OfType<LineStatusResponseCmd>().Single().TipsStatus.Lines.Single(l => l.LineNumber == 1);
                    Assert.Equal(f.Line1.Configuration.ShortName, line.ShortName);
                    Assert.Equal(IPAddress.Loopback, line.PrintControllers.Single().IP);
                    Assert.Equal(ControllerState.Idle, line.PrintControllers.Single().Status.State);

                    ResultCmd result = Exchange(udp, new RunJobCmd { LineNumber = 1, JobName = SimpleIpsTcpTests.JOB_NAME }, 2).OfType<ResultCmd>().Single();
                    Assert.True(result.Success);
                    Assert.Equal("RunJob", result.Text);
                    ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Printing, "line 1 Printing", SimpleIpsTcpTests.TIMEOUT);

                    Assert.True(Exchange(udp, new StopJobCmd { LineNumber = 1 }, 2).OfType<ResultCmd>().Single().Success);
                    ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle", SimpleIpsTcpTests.TIMEOUT);

                    // A command id that no class reads: no Ack, the parse error in the log.
                    string error = "CustomMessageBox: DorriDex Exception: Unknown message type";
                    // The baseline is taken before the unknown datagram is sent, so only a new
                    // occurrence satisfies the wait below.
                    int before = CountLogged(error, logs);
                    // Eighteen bytes hold only the header: the leading 2, one id byte and a
                    // 16-byte GUID.
                    byte[] unknown = new byte[18];
                    unknown[0] = 2;
                    unknown[1] = 0x7F;
                    Send(udp, unknown);
                    // Each poll dumps, counts and deletes the log, until the count exceeds the
                    // baseline or the wait ends.
                    ControllerFixture.WaitFor(() => CountLogged(error, logs) > before, "the parse error logged");
                    // No datagram is waiting, so the unknown command got no Ack.
                    Assert.Equal(0, udp.Available);
                }
            }
            finally
            {
                Logger.Current.FilePathLastNLogs = oldLogs;
                Directory.Delete(logs, true);
                // PutLineBack runs before the job folder is deleted.
                SimpleIpsTcpTests.PutLineBack(f);
                Directory.Delete(job, true);
            }
        }
    }
}
