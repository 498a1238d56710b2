/*
 * Lists the byte ids placed in the frame header's messageID field, one value per message type. The
 * numbers are the wire values, so renaming a member is harmless but renumbering one breaks talking
 * to the engine.
 */
namespace V4Communications.V4Messages
{
    /// <summary>
    /// One id space for both directions. Below 0xC0 the PC's commands (and the engine's
    /// READ_FPGA_REGISTER_RETURN and GUI_ACK_MSG); from 0xC0 the messages only the engine sends.
    /// </summary>
    public enum MessageID : byte
    {
        /// <summary>
        /// Values are sparse; a new id must be added with its exact wire number, not the next free
        /// value.
        /// </summary>
        POWER_UP_REQUEST = 1,
        WRITE_FPGA_REGISTER = 16,
        READ_FPGA_REGISTER = 17,
        READ_FPGA_REGISTER_RETURN = 18,
        PROGRAM_FPGA = 20,
        STOP_PRINTING = 22,
        TEST_PURGE = 32,
        SET_OUTPUT_CHANNEL = 33,
        ENABLE_PRINTING = 37,
        /// <summary>
        /// The engine's acknowledgement of every command (AcknowledgeMsg).
        /// </summary>
        GUI_ACK_MSG = 48,
        GUI_SHUTDOWN = 49,
        CLEAR_ALL_IMAGE_BUFFERS = 53,
        LOAD_STITCH_TABLE = 56,
        LOAD_STITCH_TABLE_ZERO_OFFSET = 57,
        SAVE_CONFIGURATION = 64,
        PULSE_OUTPUT_CONFIG = 66,
        INPUT_CONTROL = 67,
        LOGGING_REQUEST = 72,
        PRINT_RECORD = 85,
        START_PRINT = 86,
        SET_RTC = 98,
        IO_STATES_REQUEST = 101,
        TRIGGER_PULSE_GENERATOR = 103,
        STORE_PRINT_JOB = 114,
        DELETE_PRINT_JOB = 115,
        LIST_PRINT_JOBS = 116,
        SET_DEFAULT_PRINT_JOB = 118,
        STORE_INTERNAL_RIP_FONT = 121,
        DELETE_INTERNAL_RIP_FONT = 122,
        STORE_INTERNAL_RIP_BITMAP = 125,
        DELETE_INTERNAL_RIP_BITMAP = 126,
        GET_PEN_IDS = 130,
        INITIALIZE_STATIC_RECORD_DATA = 133,
        CLEAR_PRINTING_SYSTEM = 134,
        SET_PEN_CONFIGURATION = 138,
        /// <summary>
        /// Also the keep-alive. The engine answers it with QUERY_STATUS_RESPONSE.
        /// </summary>
        QUERY_STATUS_REQUEST = 141,
        IMAGER_CONFIGURATION_TIPS = 143,
        SHIFT_PEN_OFFSET = 146,
        STACK_LIGHT_CONTROL = 147,
        ALPHA_CODES_TABLE = 152,
        GENERATE_STITCHING_TABLE = 153,
        LOAD_COMMUNICATIONS_CONFIG = 154,
        /// <summary>
        /// Body is LoadEmbeddedDatabase, which streams a file as a long message.
        /// </summary>
        LOAD_EMBEDDED_DATABASE = 155,
        REQUEST_EMBEDDED_DATABASE = 156,
        CLEAR_EMBEDDED_DATABASE = 158,
        REQUEST_RECORD_COUNT = 159,
        READ_BULK_DATA = 161,
        LOAD_INK_MANAGEMENT_TABLES = 172,
        SET_PEN_INK_LEVEL = 177,
        LOAD_INK_DATABASE = 178,
        IMAGE_PREVIEW = 179,
        LOAD_XML_JOB = 180,
        PAUSE_PRINTING = 181,
        RESUME_PRINTING = 182,
        BIDIRECTIONAL_CONFIGURATION = 183,
        /// <summary>
        /// 184 is the highest command id, which leaves 185 to 191 unused below the engine range.
        /// </summary>
        READ_ENCODER_COUNT = 184,

        /// <summary>
        /// 0xC0 is 192, and the engine's ids run with no gaps from here to 0xD2, which is 210,
        /// giving 19 values in all.
        /// </summary>
        POWER_UP_MSG = 0xC0,
        READY_FOR_DATA_MSG = 0xC1,
        READY_TO_PRINT_EVENT = 0xC2,
        LOG_ENTRY_EVENT = 0xC3,
        IO_STATES_EVENT = 0xC4,
        IMAGER_ERROR_EVENT = 0xC5,
        /// <summary>
        /// Body is ImagerWarning, whose code indexes V4Messages.WARNING_MESSAGES for display.
        /// </summary>
        IMAGER_WARNING_EVENT = 0xC6,
        INPUT_LEVEL_CHANGED_EVENT = 0xC7,
        QUERY_STATUS_RESPONSE = 0xC8,
        PRINT_JOBS_LIST_RETURN = 0xC9,
        PURGE_DONE = 0xCA,
        INK_LEVEL_ALERT = 0xCB,
        PEN_IDS = 0xCC,
        EMBEDDED_DATABASE_FILE = 0xCD,
        PAGE_LOADED_NOTIFICATION_EVENT = 0xCE,
        RECORD_COUNT = 0xCF,
        READ_BULK_DATA_RETURN = 0xD0,
        IMAGE_PREVIEW_RESPONSE = 0xD1,
        IMAGE_DATA_RESPONSE = 0xD2
    }
}
