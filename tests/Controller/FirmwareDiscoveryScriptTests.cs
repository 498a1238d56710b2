/*
 * Checks automatic firmware update through the controller when the fixture's print engine restarts
 * at an older revision, loading a line script whose database connection fails, and network
 * discovery replies. All three share the ControllerFixture that the xUnit collection injects, so
 * each restores it: the firmware test turns the setting off, restarts the engine and waits for
 * idle; the script test deletes its file; the discovery test unloads its job. Message builds raw
 * discovery frames as a header, a message id and an optional body, and NextDeviceInfo reads a
 * reply frame back the same way.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ImagerStandIn;
using Tests.V4;
using TIPSSystem.Configuration;
using TIPSSystem.Hardware;
using TIPSSystem.LineScriptFiles;
using TIPSSystem.Jobs;
using TIPSSystem.Utilities;
using Tsg.Discovery;
using Tsg.Discovery.DiscoveryMessages;
using Tsg.IO;
using Tsg.Messaging;
using Tsg.Ports;
using V4Communications;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T13: firmware update through the controller; T14: line scripts; T15: network discovery.
    /// </summary>
    [Collection("Controller")]
    public class FirmwareDiscoveryScriptTests
    {
        /// <summary>
        /// Also goes into the image file name, and the test expects it as the director's revision
        /// in the update offer.
        /// </summary>
        private const uint NEW_REVISION = 5070100;
        private const uint TIPS_MESSAGE_HEADER = 0xABCDDCBA;
        private const int DISCOVERY_PORT = 4608;
        private const int GET_DEVICE_INFO = 1001;
        private const int SEND_DEVICE_INFO = 1002;
        private const int GET_LOADED_JOBS = 1005;
        private const int SEND_LOADED_JOBS = 1006;

        private readonly ControllerFixture m_fixture;

        public FirmwareDiscoveryScriptTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void T13_PowerUpBelowTheImageRevisionIsUpdatedAndReconnects()
        {
            ControllerFixture f = m_fixture;
            TipsController controller = f.Controller;
            string folder = controller.FirmwarePath;
            // The firmware folder is deleted afterwards only if it is created here, so an existing
            // folder is left in place.
            bool newFolder = !Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            // The revision goes into the file name, as TIPS_B5070100_APP.srec; the offer below
            // reports that same number.
            string image = Path.Combine(folder, string.Format("TIPS_B{0}_APP.srec", NEW_REVISION));
            try
            {
                // Motorola S-record text: an S0 header carrying the hardware type that
                // GetFirmwareImage is asked for, one S1 data record built by FirmwareTests.S1, and
                // an S9 end record.
                File.WriteAllText(image, "S0V5Hardware\n" + FirmwareTests.S1(0x1000, Encoding.ASCII.GetBytes("IMAGER FIRMWARE ")) + "S9030000FC\n");
                // The setting turned on: saved, and the images of Firmware\ loaded by hardware type.
                controller.Configuration.AutomaticFirmwareUpdate = true;
                EventManager.FireEvent(controller.Configuration.Guid, new TipsConfigChangedEvent(controller.Configuration.Guid));
                // Images are loaded after the configuration event, so the test polls until the
                // V5Hardware image is present.
                ControllerFixture.WaitFor(() => controller.GetFirmwareImage(JetEngineHardwareType.V5Hardware) != null, "the firmware image");

                // The log subscribes before the engine restarts so the upgrade offer is not
                // missed.
                using (var upgrade = new EventLog<PrintController.FirmwareUpgradeEvent>(f.PrintController1.Configuration.Guid))
                {
                    // The engine powers up again at its older revision: the update is offered, and
                    // the start's handler takes it. The image is uploaded, the engine restarts with
                    // it, and after the controller's pause it reconnects.
                    f.Engine.Stop();
                    PrintEngine engine = f.StartEngine();
                    ControllerFixture.WaitFor(() => engine.Received.Count > 0, "the reconnection");
                    PrintController.FirmwareUpgradeEvent offer = upgrade.Next();
                    Assert.Same(f.PrintController1, offer.PrintController);
                    Assert.Equal(ControllerFixture.FIRMWARE_REVISION, offer.PrinterFirmwareVersion);
                    Assert.Equal(NEW_REVISION, offer.DirectorFirmwareVersion);
                    ControllerFixture.WaitFor(() => engine.FirmwareRevision == NEW_REVISION, "the upload");
                    // The longer 40-second wait covers the upload, the engine restart and the
                    // controller's pause before it reconnects.
                    ControllerFixture.WaitFor(() => f.PrintController1.FirmwareVersion == NEW_REVISION && f.PrintController1.CurrentStatus.State == ControllerState.Idle,
                        "the reconnection with the new revision", 40000);
                }
            }
            finally
            {
                File.Delete(image);
                if (newFolder)
                {
                    Directory.Delete(folder);
                }
                // The setting is turned off and saved so later tests and runs do not start with
                // automatic updates on.
                controller.Configuration.AutomaticFirmwareUpdate = false;
                controller.SaveConfiguration();
                f.Engine.Stop();
                PrintEngine engine = f.StartEngine();
                // The restarted engine is treated as reconnected once it receives a status query,
                // and WaitForIdle then holds until the line is idle for the next test.
                ControllerFixture.WaitFor(() => engine.Received.Any(m => m.Key == MessageID.QUERY_STATUS_REQUEST), "the reconnection");
                f.WaitForIdle();
            }
        }

        [Fact]
        public void T14_LineScriptLoadsAndItsConnectionFailsIntoTheErrorPath()
        {
            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            string folder = f.Controller.UserStorageScriptsPath;
            bool newFolder = !Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Line1.Script.xml");
            // {0} and {1} are the query's placeholders for the two parameters, whose default
            // values are ACME and 42.
            const string SQL = "SELECT * FROM Labels WHERE Customer = '{0}' AND OrderNo = {1}";
            try
            {
                // There is no script file yet, so loading reports false.
                Assert.False(line.LoadLineScript(folder));

                // No SQL Server here: the connection string is built by joining the fields, so the
                // server field also shortens the login wait.
                File.WriteAllText(file, "<lineScript><scriptName>Cartons</scriptName>"
                    + "<sqlConnection><server>127.0.0.1;Connect Timeout=1</server><database>Labels</database>"
                    + "<username>tips</username><password>secret</password></sqlConnection>"
                    + "<job><jobTemplateFieldName>Template</jobTemplateFieldName><autoStartPrint>True</autoStartPrint></job>"
                    + "<scriptVariables><scriptVariable><name>Lot</name><value>A1</value></scriptVariable></scriptVariables>"
                    + "<query><name>ByOrder</name><sqlCommand>" + SQL + "</sqlCommand><parameters>"
                    + "<parameter><prompt>Customer</prompt><defaultValue>ACME</defaultValue></parameter>"
                    + "<parameter><prompt>Order</prompt><defaultValue>42</defaultValue></parameter>"
                    + "</parameters></query></lineScript>");
                Assert.True(line.LoadLineScript(folder));
                LineScript script = line.LineScript;
                Assert.Equal("Cartons", script.ScriptName);
                SqlConnectionConfig sql = Assert.IsType<SqlConnectionConfig>(script.ConnectionConfig);
                Assert.Equal("Labels", sql.Database);
                Assert.Equal("tips", sql.UserName);
                Assert.Equal("Template", script.JobTemplateFieldName);
                Assert.True(script.AutoStartPrint);
                Assert.Equal("A1", script.ScriptVariables["Lot"].Value);
                Assert.Equal(SQL, script.Query.SqlCommand);
                Assert.Equal(new[] { "Customer", "Order" }, script.Query.Parameters.Select(p => p.Prompt));
                // Each parameter's Value starts as its defaultValue from the file.
                Assert.Equal(new[] { "ACME", "42" }, script.Query.Parameters.Select(p => p.Value));

                // The log subscribes before the script runs so the failure message is caught.
                using (var pushed = new EventLog<SqlPushEvent>(Guid.Empty))
                {
                    DataSet ds;
                    // When the connection fails, ExecuteScript returns false and sets the data set
                    // to null.
                    Assert.False(script.ExecuteScript(out ds));
                    Assert.Null(ds);
                    // The message quotes the server field as written, including the timeout
                    // appended to it.
                    Assert.StartsWith("Unable to connect to database. Connection: Server= 127.0.0.1;Connect Timeout=1, Database= Labels, Exception: ",
                        pushed.Next().Text);
                }
            }
            finally
            {
                File.Delete(file);
                if (newFolder)
                {
                    Directory.Delete(folder);
                }
            }
        }

        private static byte[] Message(int messageId, IBinaryReadWrite body)
        {
            // The frame is the header as a uint, then the message id as an int, then the body if
            // one is given; Flush runs before ToArray so every written byte is in the array.
            MemoryStream stream = new MemoryStream();
            TsgBinaryWriter writer = new TsgBinaryWriter(stream, false);
            writer.Write(TIPS_MESSAGE_HEADER);
            writer.Write(messageId);
            if (body != null)
            {
                body.Write(writer);
            }
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// The next SEND_DEVICE_INFO heard, read as the discovering side reads it.
        /// </summary>
        private static EthernetDevice NextDeviceInfo(BlockingCollection<byte[]> heard)
        {
            byte[] data;
            // Waits up to 5 seconds for each frame and skips any frame whose header or message id
            // differs. The loop ends when nothing arrives within that time.
            while (heard.TryTake(out data, 5000))
            {
                TsgBinaryReader reader = new TsgBinaryReader(new MemoryStream(data), false);
                // The && stops at a wrong header, so the message id is read only after the header
                // matches.
                if (reader.ReadUInt32() == TIPS_MESSAGE_HEADER && reader.ReadInt32() == SEND_DEVICE_INFO)
                {
                    EthernetDevice device = new EthernetDevice();
                    device.Read(reader);
                    return device;
                }
            }
            // Assert.Fail throws, so the return after it is never reached.
            Assert.Fail("No SEND_DEVICE_INFO heard");
            return null;
        }

        [Fact]
        public void T15_DiscoveryAnswersDeviceInfoAndLoadedJobs()
        {
            ControllerFixture f = m_fixture;
            TipsConfig config = f.Controller.Configuration;
            PrintControllerConfig pcConfig = f.PrintController1.Configuration;

            // GET_DEVICE_INFO broadcast, as a discovering tool sends it; the answer is broadcast.
            BlockingCollection<byte[]> heard = new BlockingCollection<byte[]>();
            // The port listens on the discovery port so the broadcast reply is heard.
            using (UdpPort port = new UdpPort(DISCOVERY_PORT))
            {
                // Frames are added from the port's receive callback; BlockingCollection lets
                // NextDeviceInfo take them from the test thread.
                port.ReceivedData += (data, sender) => heard.Add(data);
                port.Send(Message(GET_DEVICE_INFO, null), new IPEndPoint(IPAddress.Broadcast, DISCOVERY_PORT));
                EthernetDevice device = NextDeviceInfo(heard);
                Assert.Equal(config.Guid, device.DeviceId);
                Assert.Equal(config.Name, device.Name);
                Assert.Equal(typeof(TipsDiscoveryHandler).ToString(), device.HandlerType);
                // The fixture's controller has exactly one print controller, reported as the only
                // child device, and it is on the loopback address.
                EthernetDevice child = Assert.Single(device.ChildDevices);
                Assert.Equal(pcConfig.Guid, child.DeviceId);
                Assert.Equal(pcConfig.MACAddress.ToString(), child.MACAddress.ToString());
                Assert.Equal(IPAddress.Loopback, child.IPAddress);
            }

            // GET_LOADED_JOBS to the controller's address: the answer goes to port 4608 of the
            // sender's address, where the controller's own handler hears it.
            JobFileInfo job = new JobFileInfo(JobFileInfo.JobLocation.JetEngineFlash, JobFileInfo.JobType.OnBoardRIP);
            job.JobName = "Flash1";
            job.JobPath = "Flash1";
            // The job is loaded from engine flash so that the loaded-jobs reply has a known name
            // to list; the finally block unloads it.
            Assert.True(f.Line1.LoadJob(job, false));
            try
            {
                using (var messages = new EventLog<DiscoveryMessageEvent>(Guid.Empty))
                using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // The request carries the controller's configured IP address.
                    byte[] request = Message(GET_LOADED_JOBS, new GetLoadedJobsList(config.IPAddress));
                    client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, DISCOVERY_PORT));
                    // Waits for the discovery event with the SEND_LOADED_JOBS id and casts its
                    // message to the loaded-jobs response type.
                    GetLoadedJobsListResponse jobs = (GetLoadedJobsListResponse)messages.Next(m => m.MessageId == SEND_LOADED_JOBS).Message;
                    Assert.Equal(IPAddress.Loopback, jobs.IpAddress);
                    Assert.Equal(new[] { "Flash1" }, jobs.Jobs);
                }
            }
            finally
            {
                f.Line1.UnloadJob();
            }
        }
    }
}
