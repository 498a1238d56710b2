/*
 * Fixed integer codes for an imager: warnings, errors, head position, input-change notification
 * modes, hardware generation, cleaning station status, log categories, run state and cleaning
 * station commands. Every member has an explicit value, so reordering members keeps the numbers,
 * but editing a value changes what any integer cast to that enum maps to.
 */
namespace V4Communications
{
    /// <summary>
    /// Warning codes are not contiguous: 8 through 14 have no member, and an integer in that range
    /// still casts to ImagerWarnings but has no name.
    /// </summary>
    public enum ImagerWarnings
    {
        NO_RESPONSE_FROM_PEN_DRIVER = 1,
        ILLEGAL_CARTRIDGE_ID = 2,
        PEN_OUT_OF_SYNC_CHECK_DISABLED = 3,
        PEN_FAILED_TO_POWER_UP = 4,
        PEN_EARLY_PAGE_TERMINATION = 5,
        INVALID_COMMAND = 6,
        DATA_BUFFER_OVERWRITE = 7,
        ILLEGAL_CARTRIDGE = 15,
        NON_MANAGED_INK_CARTRIDGE = 16,
        FAILED_TO_LOAD_MANAGED_INK_PARAMS = 17,
        MANAGED_INK_NO_DATABASE = 18,
        PEN_STATUS_WARNING = 19,
        DRAFT_MODE_SELECTED = 20
    }

    /// <summary>
    /// Error codes skip 8, 14 through 20 and 23; such integers cast without error but produce
    /// unnamed values.
    /// </summary>
    public enum ImagerErrors
    {
        PEN_UNDERRUN = 1,
        ILLEGAL_COMMAND = 2,
        EXTERNAL_IO_DEVICE_FAILURE = 3,
        PEN_BUFFER_WRITE_ERROR = 4,
        PEN_BUFFER_OUT_OF_SYNC = 5,
        RASTER_BUFFER_LOAD_ERROR = 6,
        PEN_POWER_FAULT_ERROR = 7,
        COMMAND_EXECUTION_ERROR = 9,
        COMMUNICATIONS_BUFFER_OVERFLOW = 10,
        SYSTEM_OVERLOAD = 11,
        PRINT_CYCLE_START_FAILURE = 12,
        DOUBLE_TOF = 13,
        PARTIAL_PEN_UNDERRUN = 21,
        PEN_SYNC_TEST_FAILURE = 22,
        OUT_OF_BUFFERS_EROR = 22,
        DEBUG_DATA = 24,
        DATABASE_LOAD_ERROR = 25,
        COMMUNICATION_ERROR = 26,
        OBR_RENDERING_ERROR = 27,
        XML_TRANSLATION_ERROR = 28,
        PEN_STATUS_ERROR = 29
    }

    /// <summary>
    /// Unknown is zero, so an unassigned ImagerPosition field reads as Unknown.
    /// </summary>
    public enum ImagerPosition
    {
        Unknown = 0,
        Print = 1,
        Park = 2
    }

    /// <summary>
    /// AnyChangeNotify equals HighToLowNotify | LowToHighNotify numerically (1 | 2 = 3), although
    /// the enum is not marked as flags.
    /// </summary>
    public enum InputChangeNotificationType
    {
        CancelInputNotify = 0,
        HighToLowNotify = 1,
        LowToHighNotify = 2,
        AnyChangeNotify = 3
    }

    /// <summary>
    /// Zero, the default for an unassigned field, is Unknown.
    /// </summary>
    public enum JetEngineHardwareType
    {
        Unknown = 0,
        V4Hardware = 1,
        V5Hardware = 2,
        V7Hardware = 3
    }

    public enum CleaningStationStatus
    {
        None = 0,
        ID_CLEAN_PIC_ACK_NO_ERR = 1,
        ID_CLEAN_PIC_READ_ERROR = 2,
        ID_CLEAN_PIC_WRITE_ERROR = 3,
        ID_CLEAN_PIC_ACK_HORZ_ERR = 4,
        ID_CLEAN_PIC_ACK_VERT_ERR = 5,
        ID_CLEAN_PIC_ACK_TRAY_ERR = 6,
        ID_CLEAN_CALIBRATION_FAIL_NO_PENS = 7,
        ID_CLEAN_CALIBRATION_FAIL_INSUFFICIENT_VERT_TRAVEL = 8,
        ID_CLEAN_CALIBRATION_FAIL_EXCESS_VERT_TRAVEL = 9,
        ID_CLEAN_VERTICAL_HOME_ERROR = 10,
        ID_CLEAN_CALIBRATION_RETRY_COUNT_EXCEEDED = 11,
        ID_CLEAN_INTERLOCK_OPEN = 12
    }

    /// <summary>
    /// Bit flags meant to be combined with |: the categories occupy bits 0 to 7, ErrorMessages is
    /// bit 15, and All (0xffff) sets every bit from 0 to 15, including the unnamed bits 8 to 14.
    /// </summary>
    [System.Flags]
    public enum ImagerLogLevels
    {
        None = 0x00,
        Command = 0x01,
        RegisterOperation = 0x02,
        LowLevelRegisterOperations = 0x04,
        PrintOperations = 0x08,
        PenOperations = 0x10,
        FlashOperations = 0x20,
        CleaningStationOperations = 0x40,
        Miscellaneous = 0x80,
        ErrorMessages = 0x8000,
        All = 0xffff
    }

    /// <summary>
    /// Unknown is -1 rather than 0, so a default-initialised ImagerState reads as Idle, not
    /// Unknown.
    /// </summary>
    public enum ImagerState
    {
        Unknown = -1,
        Idle = 0,
        ReadyToPrint = 1,
        Printing = 2,
        Error = 3,
    }

    /// <summary>
    /// Values jump from 4 to 16, so 5 through 15 name no command.
    /// </summary>
    public enum CleanCommands
    {
        None = 0,
        Print = 1,
        Park = 2,
        Clean = 3,
        RemoveTray = 4,
        MaintenanceOffset = 16,
        JogUp = 17,
        JogDown = 18,
        JogIn = 19,
        JogOut = 20,
        Reset = 21,
        HomeVertical = 22,
        HomeHorizontal = 23,
        Spit = 24,
        DownPrint = 25,
        DownCap = 26,
        DownSpit = 27,
        DownWickWipe = 28,
        OutRemTray = 29,
        OutWickWipe = 30,
        PrintHeight = 31,
        CalibrateVertical = 32
    }
}
