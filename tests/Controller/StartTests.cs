using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TIPSSystem.Configuration;
using TIPSSystem.Hardware;
using TIPSSystem.Utilities;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T1: the controller's start against the imager stand-in; its stop and restart, with and
    /// without an engine listening.
    /// </summary>
    [Collection("Controller")]
    public class StartTests
    {
        private const int WARNING_JET_ENGINE_DISCONNECT = 2004;

        private readonly ControllerFixture m_fixture;

        public StartTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public async Task T1_StartConnectsLine1AndRestartReconnects()
        {
            ControllerFixture f = m_fixture;

            // Line 1 as shipped: enabled, print controller 1 on the stand-in, connected and Idle.
            LineConfig line = f.Line1.Configuration;
            PrintControllerConfig pc = line.PrintControllerConfigs[0];
            Assert.True(line.Enabled);
            Assert.Equal(IPAddress.Loopback, pc.IPAddress);
            Assert.True(pc.UseEmulator);
            Assert.True(f.PrintController1.IsOnline());
            ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.Idle, "line 1 Idle");

            // The hardware configuration: each pen, stitching, imager, ink database; and the
            // comms configuration sent on connection.
            ControllerFixture.WaitFor(() => f.Engine.Received.Any(m => m.Key == MessageID.LOAD_INK_DATABASE), "the ink database");
            Assert.Equal(pc.PenConfigs.Select(p => (byte)p.PenLetter).OrderBy(p => p),
                f.Engine.ReadReceived<SetPenConfiguration>(MessageID.SET_PEN_CONFIGURATION).Select(p => p.penId).Distinct().OrderBy(p => p));
            foreach (MessageID id in new[] { MessageID.GENERATE_STITCHING_TABLE, MessageID.IMAGER_CONFIGURATION_TIPS, MessageID.LOAD_COMMUNICATIONS_CONFIG })
            {
                Assert.Contains(f.Engine.Received, m => m.Key == id);
            }

            // Restart: its shutdown drops the link, then line 1 connects again.
            PrintController before = f.PrintController1;
            Task restart = Task.Run(() => f.Controller.RestartController());
            ControllerFixture.WaitFor(() => !before.IsOnline(), "the shutdown's disconnect");
            await restart;
            Assert.NotSame(before, f.PrintController1);
            f.WaitForIdle();

            // No engine listening: the warning of the dropped link, and after a restart the line
            // stays NotConnected.
            f.Engine.Stop();
            Guid lineId = line.Guid;
            ControllerFixture.WaitFor(() => ErrorManager.Current.IsErrorReported(lineId, WARNING_JET_ENGINE_DISCONNECT, 0), "the disconnect warning");
            f.Controller.RestartController();
            ControllerFixture.WaitFor(() => f.Line1.LineMonitor.CurrentStatus.State == ControllerState.NotConnected, "line 1 NotConnected");
            Assert.Equal(ControllerState.NotConnected, f.PrintController1.CurrentStatus.State);
            Assert.False(f.PrintController1.IsOnline());
            Assert.True(ErrorManager.Current.IsErrorReported(lineId, WARNING_JET_ENGINE_DISCONNECT, 0));

            // A new engine and a restart: connected again, and the warning cleared.
            f.StartEngine();
            f.Controller.RestartController();
            f.WaitForIdle();
            ControllerFixture.WaitFor(() => !ErrorManager.Current.IsErrorReported(lineId, WARNING_JET_ENGINE_DISCONNECT, 0), "the warning cleared");
        }
    }
}
