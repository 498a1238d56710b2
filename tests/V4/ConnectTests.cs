using System.Linq;
using ImagerStandIn;
using V4Communications;
using Xunit;

namespace Tests.V4
{
    /// <summary>
    /// V1: connect to an imager, power-up version and hardware type, status poll, pen IDs, IO
    /// states, link drop and disconnect.
    /// </summary>
    [Collection("ImagerStandIn")]
    public class ConnectTests
    {
        [Fact]
        public void ConnectReportsPowerUpStatusPenIdsAndIoStates()
        {
            // The first number pairs this engine with Imager("V1", 11). The second is the firmware
            // revision that the power-up message must report.
            using (PrintEngine engine = new PrintEngine(11, 5060526))
            {
                engine.Start();
                Imager imager = new Imager("V1", 11);
                imager.KeepAlivePeriod = 100;
                // The logs are opened before Connect, because the connect, power-up and first
                // status events arrive during the connection.
                using (var connected = new EventLog<Imager.ConnectedEvent>(imager.Id))
                using (var powerUp = new EventLog<Imager.PowerUpEvent>(imager.Id))
                using (var status = new EventLog<Imager.ImagerStatusEvent>(imager.Id))
                using (var penIds = new EventLog<Imager.ImagerPenIdsEvent>(imager.Id))
                using (var ioStates = new EventLog<Imager.IoStatesEvent>(imager.Id))
                using (var disconnected = new EventLog<Imager.DisconnectedEvent>(imager.Id))
                {
                    Assert.True(imager.Connect("127.0.0.1", true));
                    connected.Next();
                    Assert.Equal(5060526u, powerUp.Next().PowerUpMsg.FirmwareRevision);
                    Assert.Equal(JetEngineHardwareType.V5Hardware, Imager.GetHardwareType(imager.VersionNumber));
                    // This waits for the first Idle status. Reading index 3 requires at least four
                    // pens in the status list.
                    Assert.Equal(300u, status.Next(e => e.Status.State == ImagerState.Idle).Status.PenStatusList[3].GoodNozzles);

                    imager.SendGetPenIds();
                    Assert.Equal(engine.PenIds, penIds.Next().PenIds.Select(p => p.penId));
                    imager.SendIoStatesRequest();
                    Imager.IoStatesEvent io = ioStates.Next();
                    Assert.Equal((byte)7, io.NumInputsReported);
                    Assert.Equal((byte)2, io.NumOutputsReported);

                    // The device drops the link; then nothing listens any more.
                    engine.Stop();
                    // Wait until the dropped link is seen before disconnecting, so the Online
                    // check is not racing it.
                    disconnected.Next();
                    imager.Disconnect();
                    Assert.False(imager.Online);
                    // Nothing listens after Stop, so a new connection must fail.
                    Assert.False(imager.Connect("127.0.0.1", true));
                }
            }
        }
    }
}
