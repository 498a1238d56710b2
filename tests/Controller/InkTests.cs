using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tests.V4;
using TIPSSystem.Configuration;
using TIPSSystem.Hardware;
using TIPSSystem.Utilities;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T12: the ink file; against the engine, the ink level it is set to and reports, the low and
    /// empty thresholds, and pen-ID verification with the pen IDs it reports.
    /// </summary>
    [Collection("Controller")]
    public class InkTests
    {
        private const uint JET_FUEL = 0x200000;
        private const uint BULK = 0x100000;
        private const uint INK = 1 << 11;
        private const int WARNING_INK_LOW = 2001;
        private const int ERROR_INK_EMPTY = 1001;

        private readonly ControllerFixture m_fixture;

        public InkTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void T12_InkFileInkLevelAndPenIdsFromTheEngine()
        {
            // InkTypes.Load(file) reads an unencrypted file; ids are hexadecimal.
            string folder = Path.Combine(Path.GetTempPath(), "InkTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string inkFile = Path.Combine(folder, "InkTypes.xml");
            File.WriteAllText(inkFile, "<inkParameters><REVISION>1.2.3</REVISION><inkTypes>"
                + "<inkType><id>401</id><description>Test Black</description><driveVoltage>9.5</driveVoltage>"
                + "<vTrimOffset>-50</vTrimOffset><highSpeedMode>1</highSpeedMode></inkType>"
                + "<inkType><id>2</id><description>Default Non Managed</description></inkType>"
                + "</inkTypes></inkParameters>");
            InkTypes inks = new InkTypes(folder);
            inks.Load(inkFile);
            Directory.Delete(folder, true);
            Assert.Equal("1.2.3", inks.Revision);
            InkType black = inks.GetInkType(0x401);
            Assert.Equal("Test Black", black.Description);
            Assert.Equal(9.5, black.DriveVoltage);
            Assert.Equal(-35, black.VTrimOffset);
            Assert.True(black.HighSpeedMode);
            Assert.Null(inks.GetInkType(PresetInk.DefaultNonManaged).HighSpeedMode);
            Assert.Null(inks.GetInkType(7));

            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            Guid lineId = line.Configuration.Guid;
            PrintController pc = f.PrintController1;
            List<PenConfig> pens = pc.Configuration.PenConfigs;
            InkTracking tracking = line.Configuration.GlobalPenConfig.InkTracking;
            uint[] engineIds = f.Engine.PenIds;
            uint[] oldIds = (uint[])engineIds.Clone();
            bool[] oldPower = pens.Select(p => p.PowerEnable).ToArray();
            int oldLock = pens[3].LockInkCartridgeTypeId;
            List<string> nonJetFuel = new List<string>();
            List<string> mismatch = new List<string>();
            List<string> lockMismatch = new List<string>();
            try
            {
                // A: a jet.fuel cartridge as configured; B: not jet.fuel; C: jet.fuel bulk where a
                // cartridge is configured; D: locked to another ink type.
                engineIds[0] = JET_FUEL | INK;
                engineIds[1] = INK;
                engineIds[2] = JET_FUEL | BULK | INK;
                engineIds[3] = JET_FUEL | INK;
                foreach (PenConfig pen in pens)
                {
                    pen.PowerEnable = true;
                }
                pens[3].LockInkCartridgeTypeId = 7;
                // A reply to a request sent before the change (a reconnection in an earlier test
                // sends one) can still be on its way and answer a later request with the old IDs.
                pc.SendGetPenIds();
                ControllerFixture.WaitFor(() => pc.Configuration.PenIds.IsIncjetCartridge(PenLetter.A), "the new pen IDs");

                Assert.True(line.VerifyPenIds(ref nonJetFuel, ref mismatch, ref lockMismatch));
                string jetEngine = OemSettings.Current.GetJetEngineShortName(1);
                Assert.Equal(new[] { jetEngine + "." + pens[1].PenLabel }, nonJetFuel);
                Assert.Equal(new[] { jetEngine + "." + pens[2].PenLabel + ", Configured: Cartridge, Installed: Bulk" }, mismatch);
                Assert.Equal(new[] { jetEngine + "." + pens[3].PenLabel + ", Configured: CartridgeTypeId=7, Installed: "
                    + pc.Configuration.PenIds.GetCartridgeName(PenLetter.D) }, lockMismatch);

                // With ink tracking on, the count the engine is set to comes back in its status:
                // at the low threshold a warning, at the empty threshold an error, which stops
                // the pen-ID check.
                using (EventLog<ErrorEvent> errors = new EventLog<ErrorEvent>(Guid.Empty))
                {
                    tracking.Enable = true;
                    pc.SendSetPenInkLevel(PenLetter.A, (long)tracking.GetWarningThresholdInPixels(InkSupplyType.Cartridge));
                    errors.Next(e => e.LineId == lineId && e.ErrorCode == WARNING_INK_LOW && !e.Clear);
                    pc.SendSetPenInkLevel(PenLetter.A, (long)tracking.GetErrorThresholdInPixels(InkSupplyType.Cartridge));
                    errors.Next(e => e.LineId == lineId && e.ErrorCode == ERROR_INK_EMPTY && !e.Clear);
                }
                ControllerFixture.WaitFor(() => ErrorManager.Current.IsErrorReported(lineId, ERROR_INK_EMPTY, 0), "the ink empty error");
                Assert.False(line.VerifyPenIds(ref nonJetFuel, ref mismatch, ref lockMismatch));
                Assert.Empty(nonJetFuel.Concat(mismatch).Concat(lockMismatch));
            }
            finally
            {
                pc.SendSetPenInkLevel(PenLetter.A, 0);
                ControllerFixture.WaitFor(() => !ErrorManager.Current.IsErrorReported(lineId, ERROR_INK_EMPTY, 0), "the error cleared");
                tracking.Enable = false;
                ErrorManager.Current.ClearSystemErrorsAndWarnings(lineId);
                Array.Copy(oldIds, engineIds, oldIds.Length);
                for (int i = 0; i < pens.Count; i++)
                {
                    pens[i].PowerEnable = oldPower[i];
                }
                pens[3].LockInkCartridgeTypeId = oldLock;
                // The controller reads the engine's own pen IDs again.
                pc.RetrievePenIds(10000);
            }
        }
    }
}
