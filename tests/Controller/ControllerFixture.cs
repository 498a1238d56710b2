using System;
using System.Diagnostics;
using System.Threading;
using ImagerStandIn;
using TIPSSystem.Hardware;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// The controller started as its start does (TipsHost.Program.Start), from the tests' own root
    /// folder (bin/Debug/, laid out with the shipped configuration), against an imager stand-in
    /// for print controller 1. A test that stops the engine or the controller leaves both
    /// running again, print controller 1 Idle.
    /// </summary>
    public class ControllerFixture : IDisposable
    {
        public const uint FIRMWARE_REVISION = 5060526;

        public ControllerFixture()
        {
            StartEngine();
            TipsHost.Program.Start();
            WaitForIdle();
        }

        /// <summary>
        /// The stand-in of print controller 1.
        /// </summary>
        public PrintEngine Engine { get; private set; }

        public TipsController Controller
        {
            get { return TipsController.Current; }
        }

        /// <summary>
        /// Line 1's controller; RestartController builds a new one.
        /// </summary>
        public LineController Line1
        {
            get { return Controller.LineControllers.Find(l => l.Configuration.LineNumber == 1); }
        }

        public PrintController PrintController1
        {
            get { return Line1.PrintControllers[0]; }
        }

        /// <summary>
        /// Starts a new stand-in in place of the one before (which must be stopped).
        /// </summary>
        public PrintEngine StartEngine()
        {
            Engine = new PrintEngine(1, FIRMWARE_REVISION);
            Engine.Start();
            return Engine;
        }

        public void WaitForIdle()
        {
            WaitFor(() => PrintController1.CurrentStatus.State == ControllerState.Idle, "print controller 1 Idle");
        }

        /// <summary>
        /// Polls the condition until it holds; fails the test after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int timeoutMs = 30000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // A list or table the controller is adding to can change under the condition: that reads as not yet.
            while (!Holds(condition))
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (NullReferenceException)
            {
                // A Dictionary read while its first entry is being added.
                return false;
            }
        }

        public void Dispose()
        {
            TipsHost.Program.Stop();
            Engine.Stop();
        }
    }

    [CollectionDefinition("Controller", DisableParallelization = true)]
    public class ControllerCollection : ICollectionFixture<ControllerFixture>
    {
    }
}
