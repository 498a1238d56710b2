using System;
using System.Collections.Generic;
using System.Linq;
using TIPSSystem.Configuration;
using TIPSSystem.Hardware;
using TIPSSystem.Utilities;
using Tsg.Messaging;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.Controller
{
    /// <summary>
    /// T12 against the engine: pen-ID verification with the pen IDs it reports, and the ink level
    /// reset sent to it.
    /// </summary>
    [Collection("Controller")]
    public class InkTests
    {
        private const uint JET_FUEL = 0x200000;
        private const uint BULK = 0x100000;
        private const uint INK = 1 << 11;
        private const int ERROR_INK_EMPTY = 1001;

        private readonly ControllerFixture m_fixture;

        public InkTests(ControllerFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void T12_PenIdsFromTheEngineAreVerifiedAndInkLevelReachesIt()
        {
            ControllerFixture f = m_fixture;
            LineController line = f.Line1;
            PrintController pc = f.PrintController1;
            List<PenConfig> pens = pc.Configuration.PenConfigs;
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

                Assert.True(line.VerifyPenIds(ref nonJetFuel, ref mismatch, ref lockMismatch));
                string jetEngine = OemSettings.Current.GetJetEngineShortName(1);
                Assert.Equal(new[] { jetEngine + "." + pens[1].PenLabel }, nonJetFuel);
                Assert.Equal(new[] { jetEngine + "." + pens[2].PenLabel + ", Configured: Cartridge, Installed: Bulk" }, mismatch);
                Assert.Equal(new[] { jetEngine + "." + pens[3].PenLabel + ", Configured: CartridgeTypeId=7, Installed: "
                    + pc.Configuration.PenIds.GetCartridgeName(PenLetter.D) }, lockMismatch);

                // An empty pen reported on the line stops the check.
                FireInkEmpty(line, false);
                ControllerFixture.WaitFor(() => ErrorManager.Current.IsErrorReported(line.Configuration.Guid, ERROR_INK_EMPTY, 0), "the ink empty error");
                Assert.False(line.VerifyPenIds(ref nonJetFuel, ref mismatch, ref lockMismatch));
                Assert.Empty(nonJetFuel.Concat(mismatch).Concat(lockMismatch));

                pc.SendSetPenInkLevel(PenLetter.B, 0x100000005L);
                ControllerFixture.WaitFor(() => f.Engine.ReadReceived<SetPenInkLevel>(MessageID.SET_PEN_INK_LEVEL)
                    .Any(m => m.PenID == (byte)PenLetter.B && m.Lcount == 5 && m.Ucount == 1), "SET_PEN_INK_LEVEL");
            }
            finally
            {
                FireInkEmpty(line, true);
                ControllerFixture.WaitFor(() => !ErrorManager.Current.IsErrorReported(line.Configuration.Guid, ERROR_INK_EMPTY, 0), "the error cleared");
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

        private static void FireInkEmpty(LineController line, bool clear)
        {
            EventManager.FireEvent(Guid.Empty, new ErrorEvent(ERROR_INK_EMPTY, ErrorType.InkError, "InkTests", line.Configuration.Guid, clear));
        }
    }
}
