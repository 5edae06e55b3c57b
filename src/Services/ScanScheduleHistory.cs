/*
 * Holds settable static defaults for the scan summary file name, the category prefix and the
 * history folder names. Each instance also carries one StorableCategory, which starts as null.
 */
using Evritra.HardwareScanPlugin.Extensions;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Services
{
    public class ScanScheduleHistory
    {
        public static string ScanSummaryFilename { get; set; } = "ScanSummary.xml";
        public static string CategoryNamePrefix { get; set; } = "Components";
        public static string HardwareScanFolderName { get; set; } = "HardwareScan";
        public static string HistoryFolderName { get; set; } = "History";

        public StorableCategory storableCategory { get; set; } = null;
    }
}
