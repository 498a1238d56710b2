// The controller's start: creates the singletons, starts the controller and the remote interfaces
// that nothing in the library starts, and runs until Enter or Ctrl-C.
using System;
using System.IO;
using System.Threading;
using Tsg.Discovery;
using Tsg.Messaging;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using TIPSSystem.Hardware;
using TIPSSystem.SimpleIps;
using TIPSSystem.Utilities;

namespace TipsHost
{
    public class Program
    {
        public static void Main()
        {
            Start();
            ManualResetEvent end = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                end.Set();
            };
            // Enter ends it; a closed input (no terminal) leaves Ctrl-C.
            new Thread(delegate() { if (Console.ReadLine() != null) end.Set(); }) { IsBackground = true }.Start();
            Console.WriteLine("TIPS controller started. Enter or Ctrl-C ends it.");
            end.WaitOne();
            Stop();
        }

        /// <summary>
        /// Starts the controller whose root is the parent of the folder holding TIPSSystem.dll.
        /// </summary>
        public static void Start()
        {
            // The controller's Bin folder: there it looks for custom.config and InkTypes.
            string folder = Path.GetDirectoryName(typeof(TipsController).Assembly.Location);
            OemSettings.CreateInstance(folder);
            InkTypes.CreateInstance(folder);
            ErrorManager.CreateInstance();
            DataLog.CreateInstance();
            TipsController.CreateInstance();

            TipsController controller = TipsController.Current;
            SimpleIpsSocketManager.CreateInstance(new SimpleIpsConfig(controller.Configuration));
            IpsProxy.CreateInstance(new SimpleIpsConfig(controller.Configuration));
            IpsProxy.Current.Startup();
            ddSocketManager.CreateInstance(new ddConfig(controller.Configuration), controller.LineControllers.Count);
            // Before the start, whose line startups fire the ComPortConfigurationChangedEvent it hears.
            ComPortManager.CreateInstance(controller.Configuration.LineConfigs);
            // Network discovery (UDP 4608): device info and the loaded jobs, for the discovering tools.
            DiscoveryManager.Current.RegisterHandler(new TipsDiscoveryHandler());
            // A print controller offers a firmware update after its engine's power-up; the console has no
            // dialog, so the automaticFirmwareUpdate setting is the operator's consent.
            EventManager.Subscribe(Guid.Empty, typeof(PrintController.FirmwareUpgradeEvent), typeof(Program), OnFirmwareUpgrade);
            EventManager.FireEvent(Guid.Empty, new StartControllerEvent());
        }

        private static void OnFirmwareUpgrade(object eventData)
        {
            PrintController printController = ((PrintController.FirmwareUpgradeEvent)eventData).PrintController;
            lock (printController)
            {
                printController.UpdateFirmwareIfRequired();
            }
        }

        /// <summary>
        /// Shuts the controller down and closes the remote interfaces.
        /// </summary>
        public static void Stop()
        {
            EventManager.UnSubscribeAll(typeof(Program));
            TipsController.Current.Shutdown();
            SimpleIpsSocketManager.Current.Shutdown();
            IpsProxy.Current.Shutdown();
            ddSocketManager.Current.Shutdown();
            ComPortManager.Shutdown();
            DiscoveryManager.Current.Shutdown();
        }
    }
}
