/*
 * Collects the log file locations, result keywords, section labels and patterns used when reading
 * the diagnostic command-line tool's logs. None of these members hold behaviour; they are names
 * for values matched against or written to log text.
 */
using System;
using System.IO;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    public static class LogConstants
    {
        /// <summary>
        /// The path is computed once, when the class is first used: common application data, then
        /// Evritra, LDiag and the current user's name. A process that runs under another account
        /// later still sees the first user's folder.
        /// </summary>
        public static readonly String LOG_DIRECTORY = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "LDiag", Environment.UserName);
        public const String LOG_ERROR_FILE_NAME = "ldiag_errors.log";

        public const String LOG_FILE_NAME = "ldiag.log";

        internal const String LOG_FAILURE = "FAILURE";
        internal const String LOG_FAILURE_2 = "FAILED";
        internal const String LOG_ABORTED = "ABORTED";
        internal const String LOG_SUCCESS = "SUCCESS";
        internal const String LOG_WARNING = "WARNING";
        internal const String LOG_NEVER_RUN = "NEVER_RUN";
        internal const String LOG_DIAG_ERROR = "diagError";
        internal const String LOG_NEVER_RUN_DIAG = "neverRunDiag";

        /// <summary>
        /// T is not a format specifier, so it appears literally: eight date digits, a T, then six
        /// time digits with no separators.
        /// </summary>
        internal const String LOG_DATE_FORMAT = "yyyyMMddTHHmmss";
        internal const string UTC = "UTC";

        /// <summary>
        /// These label and marker strings are static fields rather than constants, so they are read
        /// at run time instead of being copied into callers when compiled.
        /// </summary>
        internal static String START_MODULE = "+++";
        internal static String BEGIN_EXECUTION = "Begin Execution";
        internal static String FINAL_EXECUTION = "Final Execution";

        internal static String START_DATE_TIME = "Start Date and Time";
        internal static String END_DATE_TIME = "End Date and Time";
        internal static String FINAL_RESULT_CODE_LABEL = "Final Result Code:";
        internal static String MACHINE_MODEL_LABEL = "Machine Model";
        internal static String MACHINE_TYPE_MODEL_LABEL = "Machine Type-Model";
        internal static String SERIAL_NUMBER_LABEL = "Serial Number";
        internal static String BIOS_VERSION_LABEL = "BIOS Version";
        internal static String CLI_VERSION_LABEL = "Application Version";
        internal static String WIRED_MAC_LABEL = "Wired Ethernet Mac Address";
        internal static String WIRELESS_MAC_LABEL = "Wireless Mac Address";
        internal static String PRODUCT_NAME_LABEL = "Product Name";

        /// <summary>
        /// Matches twelve characters from the bracketed class, a hyphen, then six more from the
        /// same class.
        /// </summary>
        internal static String FINAL_RESULT_CODE_REGEX = "[A-Z|0-9]{12}-[A-Z|0-9]{6}";

        internal static String TEST_MESSAGE_TYPE_MESSAGE = "MESSAGE";
        internal static String TEST_MESSAGE_TYPE_WARNING = "WARNING";
        internal static String TEST_MESSAGE_TYPE_CRITICAL = "CRITICAL";
        internal static String TEST_MESSAGE_TYPE_ERROR = "ERROR";

        internal static String TEST_START = "START";
        internal static String TEST_STOP = "STOP";
    }
}
