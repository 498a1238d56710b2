using V4Communications;

namespace TIPSSystem
{
    /// <summary>
    /// A jet engine's hardware (JetHW) with the rules that depend on it.
    /// </summary>
    public struct JetHardware
    {
        private readonly JetHW m_hardware;

        public JetHardware(JetHW hardware)
        {
            m_hardware = hardware;
        }

        public static implicit operator JetHardware(JetHW hardware)
        {
            return new JetHardware(hardware);
        }

        public static explicit operator JetHW(JetHardware hardware)
        {
            return hardware.m_hardware;
        }

        /// <summary>
        /// True for the print controller and the hardware built on it (configured as system type 1),
        /// whose pens map to jet heads in mirrored order; false for the imagers and Unknown.
        /// </summary>
        public bool IsPrintControllerDerivative()
        {
            switch (m_hardware)
            {
                case JetHW.PrintController:
                case JetHW.SatelliteController:
                case JetHW.OEM:
                case JetHW.HP_LowProfile:
                case JetHW.HP_Core2:
                case JetHW.HP_Core1:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The hardware assumed for a detected engine type: Unknown stays Unknown, every known
        /// engine is a print controller.
        /// </summary>
        public static JetHardware GetDefault(JetEngineHardwareType hardwareType)
        {
            if (hardwareType == JetEngineHardwareType.Unknown)
            {
                return JetHW.Unknown;
            }
            return JetHW.PrintController;
        }
    }
}
