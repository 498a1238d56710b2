/*
 * Maps numeric error and warning codes to localized description strings. TIPS codes run
 * consecutively from 1000 for errors and from 2000 for warnings, and each maps to the resource
 * array entry at code minus the first code, so the constants and array order must stay aligned.
 * Firmware codes travel alongside a TIPS code of 1000 or 2000 and are looked up in the
 * V4Communications message tables instead. GetDescription2 takes a category and a single code and
 * decides which scheme the code belongs to before calling GetDescription.
 */
using System.Resources;
using V4Communications;
using TIPSSystem.Configuration;
using TIPSSystem.Properties;

namespace TIPSSystem.Utilities
{
	public class ErrorAndWarningCodes
	{
        #region TIPS Error Codes

        /// <summary>
        /// Base subtracted from a TIPS error code to get its ERROR_MESSAGES index; it equals
        /// FIRMWARE_ERROR_CODE.
        /// </summary>
        public const int FIRST_ERROR_CODE = 1000;

        public const int FIRMWARE_ERROR_CODE = 1000;
        public const int PEN_STALL_INK_EMPTY_ERROR = 1001;
        public const int PEN_TEST_ERROR = 1002;
        public const int PEN_DRIVER_ERROR = 1003;
        public const int BULK_INK_EMPTY_ERROR = 1004;
        public const int ENCODER_MISMATCH_ERROR = 1005;
        public const int COMPLETED_COUNT_MISMATCH_ERROR = 1006;
        public const int JET_ENGINE_JOB_NAME_MISMATCH_ERROR = 1007;
        public const int LOADED_JOB_NAME_MISMATCH_ERROR = 1008;
        public const int PAGE_SYNCHRONIZATION_ERROR = 1009;
        public const int ENCODER_OVERSPEED_ERROR = 1010;
        public const int CHECKSUM_ERROR = 1011;
        public const int MISSING_JOBSEGMENT_ERROR = 1012;
        public const int UNEXPECTED_ERROR = 1013;
        public const int VARIABLE_ERROR = 1014;
        public const int INVALID_STATICDATA_ERROR = 1015;
        public const int INVALID_XML_ERROR = 1016;
        public const int UNKNOWN_COMMAND = 1017;
        public const int MISSING_VARIABLE_ERROR = 1018;
        public const int INCOMPATIBLE_IMAGER_STATE = 1019;
        public const int CARTRIDGE_ID_MISREAD = 1020;
        public const int INVALID_PARAMETER_ERROR = 1021;
        public const int OUT_OF_MEMORY_ERROR = 1022;
        public const int LOCKED_CARTRIDGE_MISMATCH_ERROR = 1023;
        public const int XML_JOB_EXCEEDS_2MB = 1024;

        /// <summary>
        /// Indexed by code minus FIRST_ERROR_CODE; 25 entries cover 1000 to 1024, and a new code
        /// needs its entry at the matching position or later lookups shift.
        /// </summary>
        public static string[] ERROR_MESSAGES = new string[]{
			Properties.Resources.ErrorFirmware,				// 1000
			Properties.Resources.ErrorPenStallInkEmpty,		// 1001
			Properties.Resources.ErrorPenTestError,			// 1002
			Properties.Resources.ErrorPenDriverError,		// 1003
			Properties.Resources.ErrorBulkInkEmpty,			// 1004
			Properties.Resources.ErrorEncoderMismatch,		// 1005
			Properties.Resources.ErrorCompletedCountMismatch, 	// 1006
			Properties.Resources.ErrorJetEngineJobNameMismatch,// 1007
			Properties.Resources.ErrorLoadedJobNameMismatch,	// 1008
			Properties.Resources.ErrorPageSynchronization,	// 1009
			Properties.Resources.ErrorOverSpeed,			// 1010
			Properties.Resources.ErrorChecksum,				// 1011
			Properties.Resources.ErrorMissingJobSegment,	// 1012
			Properties.Resources.ErrorUnexpected,	    	// 1013
			Properties.Resources.ErrorInvalidVariable,		// 1014
			Properties.Resources.ErrorInvalidStaticData,	// 1015
			Properties.Resources.ErrorInvalidXml,			// 1016
			Properties.Resources.ErrorUnknownCommand,		// 1017
			Properties.Resources.ErrorMissingVariable,		// 1018
			Properties.Resources.ErrorIncompatibleImagerState,  // 1019
			Properties.Resources.CartridgeIDMisread,		// 1020
			Properties.Resources.ErrorInvalidParameter,		// 1021
			Properties.Resources.ErrorOutOfMemory,			// 1022
			Properties.Resources.ErrorLockedCartridgeMismatch, // 1023
            Properties.Resources.ErrorXmlJobExceeds2MB		// 1024
		};
		#endregion

		#region TIPS Warnings
        /// <summary>
        /// Base for TIPS warning codes, indexed into WARNING_MESSAGES the same way as errors.
        /// </summary>
        public const int FIRST_WARNING_CODE = 2000;

        public const int FIRMWARE_WARNING_CODE = 2000;
        public const int PEN_STALL_INK_LOW_WARNING = 2001;
        public const int PEN_TEST_WARNING = 2002;
        public const int PEN_DRIVER_WARNING = 2003;
        public const int JET_ENGINE_DISCONNECT = 2004;
        public const int JET_FUEL_CARTRIDGE_WARNING = 2005;
        public const int CARTRIDGE_MISMATCH_WARNING = 2006;
        public const int JOBNAME_MISMATCH_WARNING = 2007;
        public const int CORRUPTED_JOB_WARNING = 2008;
        public const int CORRUPTED_FILE_WARNING = 2009;
        public const int UNABLE_LOAD_JOB = 2010;
        public const int UNABLE_RUN_JOB = 2011;
        public const int INVALID_LINE_WARNING = 2012;
        public const int BULK_INK_EMPTY_WARNING = 2013;
        public const int MISSING_JOBS_WARNING = 2014;
        public const int PRINTER_OFFLINE_WARNING = 2015;
        public const int PRINTER_BUSY_WARNING = 2016;

        /// <summary>
        /// 17 entries cover 2000 to 2016; the JET_ENGINE_DISCONNECT entry is used as a format
        /// string with the jet engine label as its argument.
        /// </summary>
        public static string[] WARNING_MESSAGES = new string[] {
			Properties.Resources.WarningFirmwareWarning,	// 2000
			Properties.Resources.WarningPenStallInkLow,		// 2001
			Properties.Resources.WarningPenTestWarning,		// 2002
			Properties.Resources.WarningPenDriverWarning,	// 2003
			Properties.Resources.WarningJetEngineDisconnect,// 2004
			Properties.Resources.WarningNonJetFuelCartridge, // 2005
			Properties.Resources.WarninCartridgeMismatch,	// 2006
			Properties.Resources.WarningJobNameMismatch,	// 2007
			Properties.Resources.WarningCorruptedJob,		// 2008
			Properties.Resources.WarningCorruptedFile,		// 2009
			Properties.Resources.WarningUnableToLoadJob,	// 2010
			Properties.Resources.WarningUnableToRunJob,		// 2011
			Properties.Resources.WarningInvalidLine,		// 2012
			Properties.Resources.WarningBulkInkEmpty,		// 2013
			Properties.Resources.WarningMissingJobs,		// 2014
			Properties.Resources.WarningPrinterOffline,		// 2015
			Properties.Resources.WarningPrinterBusy         // 2016
		};
		#endregion


        #region static Get message string methods 
        /// <summary>
        /// A nonzero firmwareCode takes precedence and is looked up only when code is 1000 or 2000;
        /// otherwise both numbers go into the unknown-error text. With firmwareCode 0, code is
        /// range-checked against the error table and then the warning table: 1005 gives
        /// ERROR_MESSAGES[5], while 1500 gives index 500, fails the error check, is below 2000, and
        /// yields the unknown UI error text.
        /// </summary>
        public static string GetDescription(int code, uint firmwareCode)
        {
            string message;
            //First check for firmware defined errors/warnings
            if (firmwareCode > 0)
            {
                if (code == FIRMWARE_ERROR_CODE)
                {
                    // Firmware codes past the end of the V4 table are reported through a formatted
                    // message that includes the raw code.
                    if (firmwareCode < V4Communications.V4Messages.V4Messages.ERROR_MESSAGES.Length)
                        message = V4Communications.V4Messages.V4Messages.ERROR_MESSAGES[firmwareCode];
                    else
                        message = string.Format(Properties.Resources.FirmwareErrorCodeMessage, firmwareCode);
                }
                else if (code == FIRMWARE_WARNING_CODE)
                {
                    if (firmwareCode < V4Communications.V4Messages.V4Messages.WARNING_MESSAGES.Length)
                        message = V4Communications.V4Messages.V4Messages.WARNING_MESSAGES[firmwareCode];
                    else
                        message = string.Format(Properties.Resources.FirmwareWarningCodeMessage, firmwareCode);
                }
                else
                    message = string.Format(Properties.Resources.UnknownErrorMessage, code, firmwareCode);
            }
            else if (code >= FIRST_ERROR_CODE && (code - FIRST_ERROR_CODE) < ERROR_MESSAGES.Length)
            {
                    message = ERROR_MESSAGES[code - FIRST_ERROR_CODE];
            }
            else if (code >= FIRST_WARNING_CODE && (code - FIRST_WARNING_CODE) < WARNING_MESSAGES.Length)
            {
                //Need to show that we lost command of a modular jet engine, otherwise you'll
                //get nothing from the tsgfw as it's repeating the same error over and over.
                if (code == JET_ENGINE_DISCONNECT)
                    message = string.Format(WARNING_MESSAGES[code - FIRST_WARNING_CODE], OemSettings.Current.JetEngineLabel);
                else
                    message = WARNING_MESSAGES[code - FIRST_WARNING_CODE];
            }
            else
                message = string.Format(Properties.Resources.UnknownUIErrorMessage, code);

            return message;

        }
        /// <summary>
        /// Codes at or above the category's first TIPS code are treated as TIPS codes; smaller ones
        /// are passed as firmware codes with 1000 or 2000. For example, a Warning with code 15
        /// becomes GetDescription(2000, 15) and reads the V4 warning table, while an Error with
        /// code 1004 becomes GetDescription(1004, 0). An Error with code 0 becomes
        /// GetDescription(1000, 0) and returns ERROR_MESSAGES[0].
        /// </summary>
        public static string GetDescription2(ErrorType errorType, uint code)
        {
                // get desctiption works both with firmware and with tips error codes
                if (errorType == ErrorType.Error || errorType == ErrorType.InkError)
                {
                    if (code >= FIRST_ERROR_CODE)
                        return ErrorAndWarningCodes.GetDescription((int)code, 0);
                    else
                        return ErrorAndWarningCodes.GetDescription(FIRST_ERROR_CODE, code);
                }
                else if (errorType == ErrorType.Warning || errorType == ErrorType.InkWarning)
                {
                    // A warning code between 1000 and 1999 is below 2000, so it is looked up as a
                    // firmware warning, not as a TIPS error.
                    if (code >= FIRST_WARNING_CODE)
                        return ErrorAndWarningCodes.GetDescription((int)code, 0);
                    else
                        return ErrorAndWarningCodes.GetDescription(FIRST_WARNING_CODE, code);
                }
                else
                    return "No Error Description";

        }
        #endregion




	}
}
