/*
 * Holds string keys for localized text, each set to the same text as its field name. It also holds
 * a table that maps the wired and wireless MAC labels from the log parser's constants to interface
 * names. The type only declares data and performs no lookup itself.
 */
using System.Collections.Generic;
using Evritra.Modern.Utilities.Services;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Resources
{
    public static class TranslationToken
    {
        /// <summary>
        /// These are public static fields rather than constants, so they can be reassigned at run
        /// time and are read as field values instead of being compiled into callers.
        /// </summary>
        public static string CONNECT_POWER = "CONNECT_POWER";
        public static string CPU = "CPU";
        public static string CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION = "CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        public static string CPU_QUICK_DIAGNOSTIC_DESCRIPTION = "CPU_QUICK_DIAGNOSTIC_DESCRIPTION";
        public static string DISABLE_AIRPLANE_MODE = "DISABLE_AIRPLANE_MODE";
        public static string DO_NOT_USE_CPU = "DO_NOT_USE_CPU";
        public static string EXTENDED_TESTS_TOOLTIP = "EXTENDED_TESTS_TOOLTIP";
        public static string FINAL_RESULT_CODE_FAIL = "FINAL_RESULT_CODE_FAIL";
        public static string FINAL_RESULT_CODE_SUCCESS = "FINAL_RESULT_CODE_SUCCESS";
        public static string GROUP_RESULT_FAIL = "GROUP_RESULT_FAIL";
        public static string GROUP_RESULT_SUCCESS = "GROUP_RESULT_SUCCESS";
        public static string MEMORY = "MEMORY";
        public static string MEMORY_EXTENDED_TEST_DESCRIPTION = "MEMORY_EXTENDED_TEST_DESCRIPTION";
        public static string MEMORY_QUICK_TEST_DESCRIPTION = "MEMORY_QUICK_TEST_DESCRIPTION";
        public static string MOTHERBOARD = "MOTHERBOARD";
        public static string MOTHERBOARD_EXTENDED_DIAGNOSTIC_DESCRIPTION = "MOTHERBOARD_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        public static string MOTHERBOARD_QUICK_DIAGNOSTIC_DESCRIPTION = "MOTHERBOARD_QUICK_DIAGNOSTIC_DESCRIPTION";
        public static string PCIEXPRESS_EXTENDED_DIAGNOSTIC_DESCRIPTION = "PCIEXPRESS_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        public static string PCIEXPRESS_QUICK_DIAGNOSTIC_DESCRIPTION = "PCIEXPRESS_QUICK_DIAGNOSTIC_DESCRIPTION";
        public static string PCI_EXPRESS = "PCI_EXPRESS";
        public static string QUICK_TESTS_TOOLTIP = "QUICK_TESTS_TOOLTIP";
        public static string STORAGE = "STORAGE";
        public static string TEST_RESULT_CANCELLED = "TEST_RESULT_CANCELLED";
        public static string TEST_RESULT_NA = "TEST_RESULT_NA";
        public static string WIRELESS = "WIRELESS";
        public static string WIRELESS_EXTENDED_DIAGNOSTIC_DESCRIPTION = "WIRELESS_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        public static string WIRELESS_QUICK_DIAGNOSTIC_DESCRIPTION = "WIRELESS_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>
        /// The audio controller group follows the same pattern as the other hardware groups: a
        /// group name plus quick and extended description keys.
        /// </summary>
        public static string AUDIO_CONTROLLER = "AUDIO_CONTROLLER";
        public static string AUDIO_CONTROLLER_EXTENDED_DIAGNOSTIC_DESCRIPTION = "AUDIO_CONTROLLER_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        public static string AUDIO_CONTROLLER_QUICK_DIAGNOSTIC_DESCRIPTION = "AUDIO_CONTROLLER_QUICK_DIAGNOSTIC_DESCRIPTION";

        /// <summary>
        /// The keys come from LogConstants, so the two MAC labels must differ or this initializer
        /// throws on first use of the class. A label other than these two has no entry: the indexer
        /// would throw KeyNotFoundException, while TryGetValue would return false.
        /// </summary>
        public static Dictionary<string, string> NETWORK_INTERFACE_DICTIONARY = new Dictionary<string, string>
        {
            { LSCWrapper.CLILogParser.Log.LogConstants.WIRED_MAC_LABEL, "wiredInterface" },
            { LSCWrapper.CLILogParser.Log.LogConstants.WIRELESS_MAC_LABEL, "wirelessInterface" }
        };
                }
}
