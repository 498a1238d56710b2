/*
 * Saves the controller's configuration to files in a temporary folder, reads it back and checks
 * it, and checks the OEM settings when custom.config cannot be read. The constructor makes the
 * folder and the OEM settings before any test runs, and Dispose deletes the folder with everything
 * the tests wrote. Two tests fill a TipsConfig or a SystemConfiguration, save it, load it into a
 * new object and compare the settings one by one. The third test builds the OEM settings in
 * separate application domains, so each build reads its own folder with no earlier instance in the
 * way.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using TIPSSystem;
using TIPSSystem.Configuration;
using TIPSSystem.Jobs;
using Tsg.Utilities;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T2: configuration saved and read back; T16: OEM settings without a readable custom.config.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets a folder of
        /// its own.
        /// </summary>
        private readonly string m_folder;

        public ConfigurationTests()
        {
            // The "N" format writes the GUID as 32 hex digits with no hyphens, which keeps the
            // folder name to one plain segment.
            m_folder = Path.Combine(Path.GetTempPath(), "ConfigurationTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_folder);
            // The configuration classes read their defaults from the OEM settings.
            OemSettings.CreateInstance(m_folder);
        }

        public void Dispose()
        {
            // Passing true deletes the folder together with the files and subfolders the test
            // wrote; Directory.Delete without it throws on a folder that is not empty.
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void TipsConfigSavedAndLoadedBackHoldsTheSameSettings()
        {
            string file = Path.Combine(m_folder, "TIPSConfiguration.xml");

            // As the controller starts: a missing file reads as the defaults, which Load writes back.
            TipsConfig config = new TipsConfig();
            // The file does not exist yet, so the assertions below check that Load created it and
            // filled in the defaults.
            config.Load(file);
            Assert.True(File.Exists(file));
            Assert.Equal(IPAddress.None, config.IPAddress);
            Assert.Equal(SystemUnit.Imperial, config.SystemUnit);
            Assert.True(config.AutomaticFirmwareUpdate);
            Assert.Equal(5000, config.SimpleIpsKeepAlivePeriod);
            // Permissions is indexed by element; each entry carries its own level.
            Assert.Equal(PermissionLevel.Technician, config.Permissions[PermissionElement.Counter].Level);

            config.Name = "Packing hall";
            config.SystemUnit = SystemUnit.Metric;
            config.PrintSpeedDisplayUnit = PrintSpeedDisplayUnit.MetersPerMinute;
            config.AutomaticFirmwareUpdate = false;
            config.DebugLogType = LogType.Verbose;
            config.DisablePenTestErrors = true;
            config.UserStorageFolder = "/srv/tips/storage/";
            config.Language = "Chinese (Simplified)";
            config.StopOnPenIdMisread = true;
            config.Priority = "Normal";
            config.AutoLoadLastJob = true;
            config.Permissions[PermissionElement.Counter].Level = PermissionLevel.Developer;
            // Save writes only what has a setter; the edit below adds the two values that have
            // none.
            config.Save(file);

            // The address and the Simple IPS keep-alive period have no setter: they come from the file.
            Serializer edit = new Serializer(file, "configuration", false);
            edit.Write("ipAddress", "127.0.0.1");
            edit.Write("SimpleIpsKeepAlivePeriod", 7000);
            edit.Save();

            // A new instance, so every value checked below comes from the file and not from
            // memory.
            TipsConfig loaded = new TipsConfig();
            loaded.Load(file);
            // The Guid is read back and not made again, so the loaded configuration keeps the
            // saved one's identity.
            Assert.Equal(config.Guid, loaded.Guid);
            Assert.Equal("Packing hall", loaded.Name);
            Assert.Equal(IPAddress.Loopback, loaded.IPAddress);
            Assert.Equal(SystemUnit.Metric, loaded.SystemUnit);
            Assert.Equal(PrintSpeedDisplayUnit.MetersPerMinute, loaded.PrintSpeedDisplayUnit);
            Assert.False(loaded.AutomaticFirmwareUpdate);
            Assert.Equal(LogType.Verbose, loaded.DebugLogType);
            Assert.True(loaded.DisablePenTestErrors);
            Assert.Equal("/srv/tips/storage/", loaded.UserStorageFolder);
            Assert.Equal("Chinese (Simplified)", loaded.Language);
            Assert.True(loaded.StopOnPenIdMisread);
            Assert.Equal("Normal", loaded.Priority);
            Assert.True(loaded.AutoLoadLastJob);
            Assert.Equal(PermissionLevel.Developer, loaded.Permissions[PermissionElement.Counter].Level);
            // LoadJob was never changed, so its level shows that untouched permissions keep their
            // default through saving and loading.
            Assert.Equal(PermissionLevel.Operator, loaded.Permissions[PermissionElement.LoadJob].Level);
            // 7000 reached the file only through the Serializer edit, so this shows Load reads
            // keys that have no setter.
            Assert.Equal(7000, loaded.SimpleIpsKeepAlivePeriod);
            // Load writes the file back, keeping what it read.
            Assert.Equal(7000, new Serializer(file, "configuration", false).Read("SimpleIpsKeepAlivePeriod", 0));
        }

        [Fact]
        public void SystemConfigurationSavedAndLoadedBackHoldsTheSameSettings()
        {
            string file = Path.Combine(m_folder, "Line1.xml");

            // A line with one print controller and four pens, built as the controller builds its default line.
            SystemConfiguration configuration = new SystemConfiguration();
            LineConfig line = new LineConfig();
            line.Name = "Line A";
            configuration.Devices.Add(line);
            // Called after the line joins configuration.Devices and before a print controller is
            // added to it.
            line.BuildDependencies(configuration);
            // Print controller number 1 with a MAC, address, mask and gateway; the assertions
            // below show it comes with four pens.
            line.AddPrintController(1, new MACAddress("00-11-22-33-44-55"), IPAddress.Loopback, IPAddress.Parse("255.255.0.0"), IPAddress.Parse("127.0.0.254"));

            line.ConveyorDirection = ConveyorDirection.RightToLeft;
            line.VerticalResolution = VerticalResolution.DPI_300;
            line.PageSyncTolerance = 40;
            line.EnablePausePrint = true;
            line.LastJobPrinting.JobName = "Labels";
            line.LastJobPrinting.Type = JobFileInfo.JobType.OnBoardRIP;
            line.SerialConfig.PortName = "COM3";
            line.SerialConfig.Parity = Parity.Even;

            PrintControllerConfig controller = line.PrintControllerConfigs[0];
            controller.UseEmulator = true;
            controller.StatusPollingPeriod = 500;
            controller.EnableStackLight = true;
            controller.Encoder.FreeRunDivider = 250;

            // The third of the four pens; it is read back by the same index, so the order of the
            // pens must survive loading.
            PenConfig pen = controller.PenConfigs[2];
            pen.PenDirection = PenDirection.Down;
            pen.InkSupplyType = InkSupplyType.Bulk;
            pen.DistanceFromSensor = 2.75;
            pen.TempA2DThreshold = 40;
            pen.DriveVoltage = 9.5f;

            // Input 5 is set up here, and input 6 is checked later as still disabled, so settings
            // must not spill over to the next entry.
            InputEventConfig input = controller.IOEventsConfig.InputEventConfigs[5];
            input.Enable = true;
            input.AddLeadingEdgeAction(InputEventConfig.InputAction.StartDefaultJob);
            input.AddTrailingEdgeAction(InputEventConfig.InputAction.StopJob);
            OutputEventConfig output = controller.IOEventsConfig.OutputEventConfigs[2];
            output.Enable = true;
            output.Action = OutputEventConfig.OutputAction.Error;
            output.Pulse = true;
            output.PulseDuration = 0.25;

            PortConfiguration ports = controller.CommunicationConfig.PortConfiguration;
            ports.serialAConfig.baud = 19200;
            ports.serialAConfig.parity = SerialConfig.ParityMode.Even;
            ports.masterEthernetBufferSize = 4096;
            // The ASCII protocol goes in slot 1 only; slot 2 is left alone and loads as
            // RawProtocolCfg, so each slot is rebuilt as its own type.
            ASCIIProtocolCfg ascii = new ASCIIProtocolCfg();
            ascii.lineTerm1Def = 13;
            ascii.matchString[1, 2] = 65;
            // The loaded matchEvent is compared as a whole with { 0, 0, 0, 77 }: four entries,
            // with only index 3 set.
            ascii.matchEvent[3] = 77;
            ports.protocol[1] = ascii;
            ports.msgRedirect.debug = 2;

            configuration.Save(file);

            SystemConfiguration loaded = new SystemConfiguration();
            // Load reports success as a bool; a false here would make every check below
            // meaningless, so it is asserted first.
            Assert.True(loaded.Load(file));
            // Each device is built from the _type its item names: TIPSSystem's types, built by the Serializer of the framework.
            Assert.Equal(new[] { typeof(LineConfig), typeof(PrintControllerConfig), typeof(PenConfig), typeof(PenConfig), typeof(PenConfig), typeof(PenConfig) },
                loaded.Devices.Cast<Device>().Select(d => d.GetType()));

            // Found by the Guid it had before saving.
            LineConfig loadedLine = (LineConfig)loaded.Devices.Find(line.Guid);
            Assert.Equal("Line A", loadedLine.Name);
            Assert.Equal(ConveyorDirection.RightToLeft, loadedLine.ConveyorDirection);
            Assert.Equal(VerticalResolution.DPI_300, loadedLine.VerticalResolution);
            Assert.Equal(40, loadedLine.PageSyncTolerance);
            Assert.True(loadedLine.EnablePausePrint);
            Assert.Equal("Labels", loadedLine.LastJobPrinting.JobName);
            Assert.Equal(JobFileInfo.JobType.OnBoardRIP, loadedLine.LastJobPrinting.Type);
            Assert.Equal("COM3", loadedLine.SerialConfig.PortName);
            Assert.Equal(Parity.Even, loadedLine.SerialConfig.Parity);

            // The controller and its pens are linked to their parents again.
            PrintControllerConfig loadedController = loadedLine.PrintControllerConfigs.Single();
            Assert.Equal(controller.Guid, loadedController.Guid);
            Assert.Equal(1, loadedController.Number);
            Assert.Equal("00-11-22-33-44-55", loadedController.MACAddress.ToString());
            Assert.Equal(IPAddress.Loopback, loadedController.IPAddress);
            Assert.Equal(IPAddress.Parse("255.255.0.0"), loadedController.IPMask);
            Assert.Equal(IPAddress.Parse("127.0.0.254"), loadedController.IPGateway);
            Assert.True(loadedController.UseEmulator);
            Assert.Equal(500, loadedController.StatusPollingPeriod);
            Assert.True(loadedController.EnableStackLight);
            // The u suffix matches the unsigned property, so Assert.Equal compares values of the
            // same type.
            Assert.Equal(250u, loadedController.Encoder.FreeRunDivider);

            Assert.Equal(4, loadedController.PenConfigs.Count);
            PenConfig loadedPen = loadedController.PenConfigs[2];
            Assert.Equal(pen.Guid, loadedPen.Guid);
            Assert.Equal(PenDirection.Down, loadedPen.PenDirection);
            Assert.Equal(InkSupplyType.Bulk, loadedPen.InkSupplyType);
            Assert.Equal(2.75, loadedPen.DistanceFromSensor);
            Assert.Equal(40u, loadedPen.TempA2DThreshold);
            Assert.Equal(9.5f, loadedPen.DriveVoltage);
            // PixelsToDisable is never set here; 4 is the value a default pen has after loading.
            Assert.Equal(4, loadedPen.PixelsToDisable);

            InputEventConfig loadedInput = loadedController.IOEventsConfig.InputEventConfigs[5];
            Assert.True(loadedInput.Enable);
            Assert.Equal(new[] { InputEventConfig.InputAction.StartDefaultJob }, loadedInput.LeadingEdgeActions);
            Assert.Equal(new[] { InputEventConfig.InputAction.StopJob }, loadedInput.TrailingEdgeActions);
            Assert.False(loadedController.IOEventsConfig.InputEventConfigs[6].Enable);
            OutputEventConfig loadedOutput = loadedController.IOEventsConfig.OutputEventConfigs[2];
            Assert.True(loadedOutput.Enable);
            Assert.Equal(OutputEventConfig.OutputAction.Error, loadedOutput.Action);
            Assert.True(loadedOutput.Pulse);
            Assert.Equal(0.25, loadedOutput.PulseDuration);

            PortConfiguration loadedPorts = loadedController.CommunicationConfig.PortConfiguration;
            Assert.Equal(19200u, loadedPorts.serialAConfig.baud);
            Assert.Equal(SerialConfig.ParityMode.Even, loadedPorts.serialAConfig.parity);
            // serialBConfig was never touched; its port reads back as 1.
            Assert.Equal(1, loadedPorts.serialBConfig.port);
            Assert.Equal(4096u, loadedPorts.masterEthernetBufferSize);
            ASCIIProtocolCfg loadedAscii = Assert.IsType<ASCIIProtocolCfg>(loadedPorts.protocol[1]);
            Assert.Equal(13, loadedAscii.lineTerm1Def);
            Assert.Equal(65, loadedAscii.matchString[1, 2]);
            Assert.Equal(new uint[] { 0, 0, 0, 77 }, loadedAscii.matchEvent);
            Assert.IsType<RawProtocolCfg>(loadedPorts.protocol[2]);
            Assert.Equal(2, loadedPorts.msgRedirect.debug);
        }

        [Fact]
        public void OemSettingsWithoutReadableCustomConfigFallBackToDefaults()
        {
            // No custom.config.
            string missing = Path.Combine(m_folder, "missing");
            // An empty folder, so there is no custom.config to read.
            Directory.CreateDirectory(missing);
            // A custom.config that XmlHelper does not decode (NotSupportedException).
            string hidden = Path.Combine(m_folder, "hidden");
            Directory.CreateDirectory(hidden);
            // Plain text in place of the file's expected content.
            File.WriteAllText(Path.Combine(hidden, "custom.config"), "encrypted");

            // Both folders must give the same values: a missing file and an unreadable one fall
            // back the same way.
            foreach (Hashtable oem in new[] { CreateOemSettings(missing), CreateOemSettings(hidden) })
            {
                Assert.Equal("DorriDex", oem["Oem"]);
                Assert.Equal(4, oem["MaxLines"]);
                Assert.Equal(4, oem["MaxJetEngines"]);
                Assert.Equal("Fabrikam IPS\\", oem["StorageRootFolder"]);
                Assert.Equal(15.0, oem["MaxEncoderSpeedAllowed"]);
                Assert.Equal(false, oem["IpsSolo"]);
            }
        }

        /// <summary>
        /// Runs OemSettings.CreateInstance(folder) in a new application domain, where OemSettings
        /// starts afresh, and hands back the settings it made.
        /// </summary>
        private static Hashtable CreateOemSettings(string folder)
        {
            // Using the current domain's setup information lets the new domain load the same
            // assemblies. Static state is kept per domain, so the OEM settings made by the
            // constructor do not carry over into it.
            AppDomain domain = AppDomain.CreateDomain("OemSettings", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // SetData and GetData pass the folder in and the results out; a string and a
                // Hashtable of strings, numbers and bools cross the domain boundary as copies.
                domain.SetData("folder", folder);
                // DoCallBack runs the static method inside the new domain and waits for it to
                // return.
                domain.DoCallBack(CreateOemSettingsInThisDomain);
                return (Hashtable)domain.GetData("oem");
            }
            finally
            {
                // Unload runs in finally, so the domain is freed even when the callback or the
                // cast throws; the exception still reaches the test.
                AppDomain.Unload(domain);
            }
        }

        private static void CreateOemSettingsInThisDomain()
        {
            // Runs inside the new domain: it reads the folder that the calling domain stored with
            // SetData.
            string folder = (string)AppDomain.CurrentDomain.GetData("folder");
            // This is the first CreateInstance in the domain, so the settings are built from this
            // folder alone.
            OemSettings.CreateInstance(folder);
            OemSettings settings = OemSettings.Current;
            Hashtable oem = new Hashtable();
            // Oem is turned into text so that the calling domain gets a plain string.
            oem["Oem"] = settings.Oem.ToString();
            oem["MaxLines"] = settings.MaxLines;
            oem["MaxJetEngines"] = settings.MaxJetEngines;
            oem["StorageRootFolder"] = settings.StorageRootFolder;
            oem["MaxEncoderSpeedAllowed"] = settings.MaxEncoderSpeedAllowed;
            oem["IpsSolo"] = settings.IpsSolo;
            // The Hashtable holds only copied values, so it can go back across the boundary before
            // the domain is unloaded.
            AppDomain.CurrentDomain.SetData("oem", oem);
        }
    }
}
