using System.Linq;

namespace TIPSSystem
{
    /// <summary>
    /// Defines the different jet hardware available.
    /// </summary>
    public enum JetHW
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Print Controller - Full Impulse.
        /// </summary>
        AC_Imager = 1000,

        /// <summary>
        /// Print Controller - Compact Impulse.
        /// </summary>
        MC_Imager = 1001,

        /// <summary>
        /// Print Controller - Not Impulse
        /// </summary>
        PrintController = 1002,

        /// <summary>
        /// Satellite Controller - Not Impulse
        /// </summary>
        SatelliteController = 1003,

        /// <summary>
        /// HP Actual OEM Header, which is different from LP
        /// </summary>
        OEM = 1004,

        /// <summary>
        /// HP Low Profile Header
        /// </summary>
        HP_LowProfile = 1005,

        /// <summary>
        /// HP Core 2 Header
        /// </summary>
        HP_Core2 = 1006,

        /// <summary>
        /// HP Core 1 Header - introduced different jetdrive mapping than Core 2
        /// </summary>
        HP_Core1 = 1007
    }
}
