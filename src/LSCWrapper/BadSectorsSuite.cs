/*
 * Tracks one bad-sector recovery run by folding parsed key/value output lines into its properties,
 * one call to update per line. A "=>" key starts a new device: it advances the device counter and
 * resets every per-device counter, the progress and the status. Count keys overwrite their
 * counters, and "Operation status" ends the device with a pass or action-required result. "Elapsed
 * time" is reformatted to hh:mm:ss, and any other unlisted key is read as a progress percentage
 * whose value is taken as the elapsed time.
 */
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.Utilities.Services.Logging;
using Evritra.Modern.Utilities.Services.Logging.MemberInfoManager.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    public class BadSectorsSuite
    {
        /// <summary>
        /// State keeps its zero value Null until the first "=&gt;" line arrives. It is Started
        /// while a device is being processed and Ended once that device's operation status line is
        /// seen.
        /// </summary>
        public enum RunningState
        {
            Null = 0,
            Started,
            Ended
        };
        [LoggableProperty]
        public RunningState State { get; set; }
        [LoggableProperty]
        public String CurrentDeviceName { get; set; }
        [LoggableProperty]
        public int Progress { get; set; }
        public List<RunningDiagnostic> Diagnostics { get; set; }

        [LoggableProperty]
        public int ReadSectors { get; set; }
        [LoggableProperty]
        public int BadSectors { get; set; }
        [LoggableProperty]
        public int FixedSectors { get; set; }
        [LoggableProperty]
        public int NonFixedSectors { get; set; }
        [LoggableProperty]
        public TestResultType Status { get; set; }
        [LoggableProperty]
        public string TimeSpent { get; set; }
        /// <summary>
        /// Starts at -1 so the first "=&gt;" line brings it to 0, giving a zero-based index of the
        /// device under recovery.
        /// </summary>
        public int CurrentDeviceInRecover = -1;

        /// <summary>
        /// Item1 is the key and Item2 the value. Numeric values go through Int32.Parse, so a
        /// non-numeric value throws FormatException out to the caller.
        /// </summary>
        public void update(Tuple<string, string> kvLine)
        {
            String key = kvLine.Item1;
            switch(key)
            {
                //Started a device to recover
                case "=>":
                    CurrentDeviceName = kvLine.Item2;
                    CurrentDeviceInRecover++;
                    State = RunningState.Started;
                    Progress = 0;
                    ReadSectors = 0;
                    BadSectors = 0;
                    FixedSectors = 0;
                    NonFixedSectors = 0;
                    Status = TestResultType.InProgress;
                    TimeSpent = "";
                    break;
                case "Number of sectors read":
                    ReadSectors = Int32.Parse(kvLine.Item2);
                    break;
                case "Number of bad sectors found":
                    BadSectors = Int32.Parse(kvLine.Item2);
                    break;
                case "Number of fixed sectors":
                    FixedSectors = Int32.Parse(kvLine.Item2);
                    break;
                case "Number of non fixed sectors":
                    NonFixedSectors = Int32.Parse(kvLine.Item2);
                    break;
                case "Operation status":
                    State = RunningState.Ended;
                    // Any status text containing "Canceled" (case-sensitive) means action is
                    // required. Every other status text counts as a pass.
                    if (kvLine.Item2.Contains("Canceled"))
                        Status = TestResultType.ActionRequired;
                    else
                        Status = TestResultType.Pass;
                    Progress = 100;
                    break;
                case "Elapsed time":
                    // Splits on runs of non-digits, drops empty pieces, then fills metrics from
                    // the last number backwards, so metrics[0] is seconds, [1] minutes and [2]
                    // hours. For "1h 2m 3s" the pieces 1, 2, 3 give 01:02:03. For "45s" only
                    // metrics[0] is 45 and the others stay 0.
                    Regex r = new Regex(@"\D+");
                    IEnumerable<string> data = r.Split(kvLine.Item2).Where(s => s != String.Empty);
                    int[] metrics = new int[3];
                    int i = data.Count() - 1;
                    int j = 0;
                    while (i >= 0)
                    {
                        metrics[j] = Int32.Parse(data.ElementAt(i));
                        i--;
                        j++;
                    }
                    TimeSpan myTimeSpan = new TimeSpan(metrics[2], metrics[1], metrics[0]);
                    // The backslashes make the colons literal in the custom TimeSpan format
                    // string.
                    TimeSpent = myTimeSpan.ToString("hh\\:mm\\:ss");
                    break;
                case "Scanning":
                case "Started Operation":
                    break;
                default:
                    // Any key not matched above is treated as a progress number. A key that is not
                    // an integer throws here.
                    Progress = Int32.Parse(kvLine.Item1);

                    // A 100 reported in the middle of a run is reset to 0, so only the "Operation
                    // status" line sets Progress to 100. This makes 100 mean that the device has
                    // finished.
                    if (Progress == 100)
                    {
                        Progress = 0;
                        Logger.Log(Logger.LogSeverity.Info, "An unexpected 100% has been received during RBS. Ignoring it...");
                    }
                    // On progress lines the value is stored in TimeSpent exactly as received,
                    // without the hh:mm:ss reformatting.
                    TimeSpent = kvLine.Item2;
                    break;
            }
        }
    }
}
