/*
 * Turns the text log written by an LDiag run into a LogStructure and writes it as indented JSON to
 * a file with a timestamp in its name. ParseLogToJSON moves one shared index through three parts
 * of the log in turn: a header block, module blocks and a footer. ParseEntries turns "key: value"
 * lines into dictionaries for each part. RenameCLILog(false) moves the current log aside to
 * temp.log, and RenameCLILog(true) appends any newer log onto that copy and restores it under the
 * original name. Native declares kernel32 console-control functions.
 */
using Evritra.Modern.CoreTypes;
using Evritra.Modern.ImController.ImClient;
using Evritra.Modern.Utilities.Services.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// Json.NET honors DataContract, so only DataMember members are serialized; one resource holds
    /// one "&gt;&gt;&gt;" to "&lt;&lt;&lt;" block of a module.
    /// </summary>
    [DataContract]
    public class ModuleResource
    {
        [DataMember]
        public string ResourceName;
        [DataMember]
        public Dictionary<string, string> ResourceData;
    }

    /// <summary>
    /// ModuleInfo holds the module's key/value lines plus a "Result Code" entry taken from its STOP
    /// TESTS line.
    /// </summary>
    [DataContract]
    public class ModuleData
    {
        [DataMember]
        public Dictionary<string, string> ModuleInfo;
        [DataMember]
        public List<ModuleResource> ModuleResources;
    }

    /// <summary>
    /// Header holds the lines between "Begin Execution" and the first "+++" line, plus the two
    /// footer entries added after the modules.
    /// </summary>
    [DataContract]
    public class LogStructure
    {
        [DataMember]
        public Dictionary<string, string> Header;
        [DataMember]
        public List<ModuleData> Modules;

    }

    public class JSONGenerator
    {
        /// <summary>
        /// These paths contain %LocalAppData%, so each use goes through ExpandEnvironmentVariables
        /// before touching the file system.
        /// </summary>
        static string kCLILogPath = @"%LocalAppData%\Evritra\LDiag\";
        static string kCLILogName = "ldiag.log";
        static string kCLILogTempName = "temp.log";

        static string kJSONLogPath = @"%LocalAppData%\Evritra\HWScanPlugin\";
        static string kJSONLogName = "log.json";

        public JSONGenerator() { }

        string getJSONLogName()
        {
            DateTime timestamp = System.DateTime.Now;
            // "H" gives a 24-hour hour without a leading zero, and hyphens stand in for colons,
            // which Windows file names can't hold. A run at 9:05:07 ends in "_9-05-07.json", so
            // two calls within one second get the same name and the later write overwrites.
            string timestamp_str = "log_" + timestamp.ToString("yyyy-MM-dd_H-mm-ss") + ".json";

            return timestamp_str;
        }

        Dictionary<string, string> ParseEntries(List<string> logLines)
        {
            Dictionary<string, string> parsedEntries = new Dictionary<string, string>();
            foreach (string line in logLines)
            {
                string[] message_array = line.Split(new[] { ':' }, 2);

                // The value is everything after the first colon, so a value like "10:15:30" stays
                // whole. Repeated keys keep their first value; lines without a colon are dropped.
                if ((message_array.Length > 1) && (!parsedEntries.ContainsKey(message_array[0].Trim().Replace(' ', '_'))))
                {
                    // Keys are trimmed and inner spaces become underscores, so " Total Memory : 8
                    // GB" stores Total_Memory = "8 GB".
                    parsedEntries.Add(message_array[0].Trim().Replace(' ', '_'), message_array[1].Trim());
                }
            }
            return parsedEntries;
        }

        /// <summary>
        /// Returns false when a needed file or directory is missing. With reverse true, the
        /// preserved temp.log must exist, or the final move fails.
        /// </summary>
        public bool RenameCLILog(bool reverse)
        {
            //Renaming CLI log will create a fresh log file for future LDiag tests. LDiag appends to log if it is already present.
            string kStrLogSrc = System.Environment.ExpandEnvironmentVariables(kCLILogPath + kCLILogName);
            string kStrLogDest = System.Environment.ExpandEnvironmentVariables(kCLILogPath + kCLILogTempName);

            try
            {
                if (!reverse)
                {
                    if (File.Exists(kStrLogSrc))
                    {
                        if (File.Exists(kStrLogDest))
                        {
                            // File.Move won't overwrite, so a temp.log left by an earlier call is
                            // deleted first.
                            File.Delete(kStrLogDest);
                        }
                        File.Move(kStrLogSrc, kStrLogDest);
                    }
                }
                else
                {
                    //Append the contents of the new ldiag log to the preserved log, then restore it.
                    if (File.Exists(kStrLogSrc))
                    {
                        string cli_log_buf = File.ReadAllText(kStrLogSrc);
                        File.AppendAllText(kStrLogDest, cli_log_buf);
                        // The new log is removed so the restoring move below has a free
                        // destination.
                        File.Delete(kStrLogSrc);
                    }
                    // This runs even when no new log was written; if temp.log is also absent, the
                    // move throws FileNotFoundException, which the catch turns into false.
                    File.Move(kStrLogDest, kStrLogSrc);
                }
            }
            catch (IOException e) when (e is DirectoryNotFoundException || e is FileNotFoundException)
            {
                // Only a missing directory or file is reported as false; other IO errors propagate
                // to the caller.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns null when the log is missing, doesn't start with "Begin Execution", has a module
        /// block with no STOP TESTS line, has fewer than four lines after the module loop, or can't
        /// be written as JSON.
        /// </summary>
        public LogStructure ParseLogToJSON()
        {
            string[] log_lines = null;
            string kStrLogSrc = System.Environment.ExpandEnvironmentVariables(kCLILogPath + kCLILogName);

            try
            {
                log_lines = File.ReadAllLines(kStrLogSrc);
            }
            catch(IOException e) when (e is DirectoryNotFoundException || e is FileNotFoundException)
            {
                Logger.Log(Logger.LogSeverity.Info, "The Log Path was not found!");
                return null;
            }

            List<string> message_list = new List<string>();
            List<string> module_info_list = new List<string>();
            int log_index = 0;

            LogStructure logJSONData = new LogStructure();
            logJSONData.Modules = new List<ModuleData>();

            // The log must open with a "Begin Execution" line; header lines run until the first
            // "+++" line. Any other first line, or an empty log, yields null.
            if (log_lines.Length > 0 && log_lines[log_index] == "Begin Execution")
            {
                log_index++;
                while (log_index < log_lines.Length && !log_lines[log_index].Contains("+++"))
                {
                    message_list.Add(log_lines[log_index]);
                    log_index++;
                }
                logJSONData.Header = ParseEntries(message_list);
                // Steps past the "+++" separator. If none was found, the index runs past the end,
                // and the footer check later returns null.
                log_index++;
            }
            else
            {
                return null;
            }
            

            // Each pass reads one module block; the loop ends at the "Final Execution" line or at
            // the end of the lines. A block cut short yields null.
            while ((log_index < log_lines.Length) && (!log_lines[log_index].Contains("Final Execution")))
            {
                ModuleData module = new ModuleData();
                // The first module's separator was already skipped after the header, so this only
                // matters for later blocks.
                if(log_lines[log_index].Contains("+++"))
                {
                    log_index++;
                }
                module_info_list.Clear();
                // Module info ends at the first resource line (">>>") or at the START line.
                while ((log_index < log_lines.Length) && (!log_lines[log_index].Contains(">>>")) && (!log_lines[log_index].Contains("START")))
                {
                    module_info_list.Add(log_lines[log_index]);
                    log_index++;
                }
                module.ModuleInfo = ParseEntries(module_info_list);
                module.ModuleResources = new List<ModuleResource>();

                // Lines between resources that lack ">>>" are skipped.
                while((log_index < log_lines.Length) && !log_lines[log_index].Contains("START"))
                {
                    if(log_lines[log_index].Contains(">>>"))
                    {
                        ModuleResource resource = new ModuleResource();
                        string[] parts = log_lines[log_index].Split(' ');
                        // The name is the third space-separated token, so ">>> Test CPU" gives
                        // "CPU".
                        resource.ResourceName = parts[2].Trim();
                        log_index++;
                        message_list.Clear();
                        while((log_index < log_lines.Length) && !log_lines[log_index].Contains("<<<"))
                        {
                            message_list.Add(log_lines[log_index]);
                            log_index++;
                        }
                        // Steps over the "<<<" line that closes the resource.
                        log_index++;
                        resource.ResourceData = ParseEntries(message_list);

                        module.ModuleResources.Add(resource);
                    }
                    else
                    {
                        log_index++;
                    }
                }

                // Lines from START up to the STOP TESTS line are not parsed.
                while ((log_index < log_lines.Length) && !log_lines[log_index].Contains("STOP TESTS"))
                {
                    log_index++;
                }
                if (log_index >= log_lines.Length)
                {
                    return null;
                }

                string[] result_array = log_lines[log_index].Split(' ');
                // The result code is the third token, so "STOP TESTS 0" gives "0".
                module.ModuleInfo.Add("Result Code", result_array[2]);
                logJSONData.Modules.Add(module);
                // Skips the STOP TESTS line and the one after it, so the next pass starts at the
                // next separator or at the Final Execution line.
                log_index += 2;
            }
            if (log_index + 3 >= log_lines.Length)
            {
                return null;
            }
            log_index++;

            //Final result will be marked on L-2 line of the log.
            string[] footer_parse = log_lines[log_index].Split(':');
            // Splits on every colon, so only the text before a second colon becomes the value.
            logJSONData.Header.Add(footer_parse[0].Trim().Replace(' ', '_'), footer_parse[1].Trim());
            log_index++;

            //Time Taken will be marked on L-1 line of the log.
            footer_parse[0] = log_lines[log_index].Remove((log_lines[log_index].Length - 1));
            log_index++;
            footer_parse[1] = log_lines[log_index];
            logJSONData.Header.Add(footer_parse[0].Trim().Replace(' ', '_'), footer_parse[1].Trim());
            log_index++;

            message_list.Clear();
            module_info_list.Clear();

            try
            {
                string generated_json = JsonConvert.SerializeObject(logJSONData, Formatting.Indented);
                // WriteAllText doesn't create folders, so the folder is created first; this does
                // nothing if it already exists.
                Directory.CreateDirectory(System.Environment.ExpandEnvironmentVariables(kJSONLogPath));
                File.WriteAllText(System.Environment.ExpandEnvironmentVariables(kJSONLogPath + getJSONLogName()), generated_json);
                Logger.Log(Logger.LogSeverity.Info, "JSON Log created");
            }
            catch (Exception e)
            {
                // Any serialization or write failure is logged at Info level, and the parsed data
                // is discarded by returning null.
                Logger.Log(Logger.LogSeverity.Info, e.ToString());
                return null;
            }

            return logJSONData;
        }
    }

    /// <summary>
    /// Win32 console-control entry points in kernel32.
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// Matches the handler signature SetConsoleCtrlHandler expects; a delegate passed to it
        /// must stay referenced from managed code while registered, or the garbage collector may
        /// collect it.
        /// </summary>
        public delegate bool ConsoleCtrlDelegate(uint CtrlType);
        /// <summary>
        /// Zero is the Ctrl+C event code for GenerateConsoleCtrlEvent.
        /// </summary>
        public const int CTRL_C_EVENT = 0;

        /// <summary>
        /// A process group id of 0 sends the event to every process sharing the caller's console.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why attaching failed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool FreeConsole();

        /// <summary>
        /// Passing null with Add true makes the calling process ignore Ctrl+C.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);
    }
}
