/*
 * Turns the diagnostics command-line log into a JSON file of test results. ParseLogToJSON reads
 * the whole log and walks it with one index through repeated blocks: header lines, module data
 * lines, bracketed resource sections, then closing verdict lines. ParseEntries turns each group of
 * lines into key/value pairs, giving one TestStructure per block. The output file is written only
 * after every block parses. RenameCLILog moves the log aside and later merges it back, so a parse
 * run between its two calls sees only the lines written to the fresh log in that window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.LSCWrapper.Legacy
{
    /// <summary>
    /// One bracketed resource section of a block; it is serialized as a JSON object whose property
    /// names are these field names.
    /// </summary>
    [DataContract]
    public class ModuleResource
    {
        [DataMember]
        public string ResourceName;
        /// <summary>
        /// Pairs from the lines between the section's &gt;&gt;&gt; opener and its &lt;&lt;&lt;
        /// closer, built by ParseEntries.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> ResourceData;
    }

    /// <summary>
    /// One result per Begin Execution block; the output file holds a JSON array of these in log
    /// order.
    /// </summary>
    [DataContract]
    public class TestStructure
    {
        /// <summary>
        /// Pairs from the lines before the +++ marker, plus the two verdict pairs added after the
        /// resource sections.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Header;
        /// <summary>
        /// Pairs from the lines after the +++ marker, up to the first line containing &gt;&gt;&gt;
        /// or START.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> ModuleData;
        [DataMember]
        public List<ModuleResource> ModuleResources;
    }

    public class LegacyJSONGenerator
    {
        /// <summary>
        /// Holds an unexpanded environment variable; every use joins it with a file name and passes
        /// the result through ExpandEnvironmentVariables.
        /// </summary>
        private static string kCLILogPath = @"%LocalAppData%\Evritra\LDiag\";
        private static string kCLILogName = "ldiag.log";
        /// <summary>
        /// Name that RenameCLILog moves the current log to, in the same folder.
        /// </summary>
        private static string kCLILogTempName = "temp.log";
        /// <summary>
        /// Folder for the generated JSON files; it is created if absent before each write.
        /// </summary>
        private static string kJSONLogPath = @"%LocalAppData%\Evritra\HWScanPlugin\";
        public LegacyJSONGenerator()
        {
        }

        private string getJSONLogName()
        {
            DateTime now = DateTime.Now;
            // Uses the local clock, with hours in 24-hour form and not zero-padded, so 09:05:03
            // ends the name in _9-05-03.json; two calls within one second give the same name, and
            // the later write replaces the earlier file.
            return "log_" + now.ToString("yyyy-MM-dd_H-mm-ss")+ ".json";
        }

        /// <summary>
        /// The key is the text before the first colon, trimmed, with each space made an underscore,
        /// so "Test Name : Memory" gives key Test_Name and value Memory.
        /// </summary>
        private Dictionary<string, string> ParseEntries(List<string> logLines)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            foreach (string line in logLines)
            {
                // The value is everything after the first colon, so a line like "Time: 14:30:00"
                // stores "14:30:00". Lines without a colon are dropped.
                string[] keyvalue = line.Split(new char[] { ':' }, 2);
                if (keyvalue.Length > 1)
                {
                    // When a key repeats, the first value is kept and later ones are ignored.
                    if (!entries.ContainsKey(keyvalue[0].Trim().Replace(' ', '_')))
                        entries.Add(keyvalue[0].Trim().Replace(' ', '_'), keyvalue[1].Trim());
                }
            }
            return entries;
        }

        /// <summary>
        /// With reverse false, the current log is moved to the temp name, replacing any older temp
        /// file. With reverse true, any fresh log is appended to the temp file and the result is
        /// moved back, so the restored log holds the older lines first and the fresh lines after
        /// them.
        /// </summary>
        public bool RenameCLILog(bool reverse)
        {
            string logpath = Environment.ExpandEnvironmentVariables(kCLILogPath + kCLILogName);
            string temppath = Environment.ExpandEnvironmentVariables(kCLILogPath + kCLILogTempName);
            try
            {
                if (!reverse)
                {
                    // With no current log, the forward rename does nothing and still returns true.
                    if (File.Exists(logpath))
                    {
                        // File.Move fails when its target exists, so a stale temp file is deleted
                        // first.
                        if (File.Exists(temppath))
                        {
                            File.Delete(temppath);
                        }
                        File.Move(logpath, temppath);
                    }
                }
                else
                {
                    if (File.Exists(logpath))
                    {
                        string log_contents = File.ReadAllText(logpath);
                        File.AppendAllText(temppath, log_contents);
                        File.Delete(logpath);
                    }
                    // This runs even when no fresh log exists. A missing folder or file gives
                    // false; any other file error propagates to the caller.
                    File.Move(temppath, logpath);
                }
            }
            catch (IOException e) when (e is DirectoryNotFoundException || e is FileNotFoundException)
            {
                Logger.Log(Logger.LogSeverity.Info, "The Log Path was not found! - Exception: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false and writes nothing when the log is missing or a block breaks the expected
        /// layout; an empty log still yields a file holding an empty JSON array.
        /// </summary>
        public bool ParseLogToJSON()
        {
            string[] fullLogLines;
            string clilogpath = Environment.ExpandEnvironmentVariables(kCLILogPath + kCLILogName);
            try
            {
                // Full CLI log
                fullLogLines = File.ReadAllLines(clilogpath);
            }
            catch (IOException e) when (e is DirectoryNotFoundException || e is FileNotFoundException)
            {
                Logger.Log(Logger.LogSeverity.Info, "The Log Path was not found! - Exception: " + e.Message);
                return false;
            }
            List<string> headerLines = new List<string>();
            List<string> dataLines = new List<string>();
            // Index of the next unread line, shared by all the nested loops below; each loop
            // advances it and checks it against the length before reading.
            int head = 0;

            // Store test structures
            List<TestStructure> resultList = new List<TestStructure>();

            // Read the Log File
            while (head < fullLogLines.Length)
            {
                // Read the preheader
                {
                    // Each block must start with this exact line; anything else there, including a
                    // blank line after the last block, ends the parse with false.
                    if (fullLogLines[head] == "Begin Execution")
                        head += 1;
                    else
                        return false;
                    while (head < fullLogLines.Length && !fullLogLines[head].Contains("+++"))
                    {
                        headerLines.Add(fullLogLines[head]);
                        head += 1;
                    }
                }
                TestStructure testStructure = new TestStructure();

                testStructure.Header = ParseEntries(headerLines);

                // Steps over the +++ line itself.
                head += 1;
                // A line containing >>> or START ends the module data; a block with no resource
                // sections runs straight to its START line.
                while (head < fullLogLines.Length && !fullLogLines[head].Contains(">>>") && !fullLogLines[head].Contains("START"))
                {
                    dataLines.Add(fullLogLines[head]);
                    head += 1;
                }
                testStructure.ModuleData = ParseEntries(dataLines);

                // Next is the diagnostic data
                testStructure.ModuleResources = new List<ModuleResource>();
                // Lines outside >>> ... <<< sections are skipped one by one until a line
                // containing START.
                while (head < fullLogLines.Length && !fullLogLines[head].Contains("START"))
                {
                    // Each module may have an arbitrary number of resource descriptions and data sets
                    if (fullLogLines[head].Contains(">>>"))
                    {
                        ModuleResource resource = new ModuleResource();
                        // The name is the third space-separated token, so ">>> Resource Memory_1"
                        // gives Memory_1.
                        string[] entry = fullLogLines[head].Split(new char[] { ' ' });
                        resource.ResourceName = entry[2].Trim();
                        head += 1;
                        List<string> diagLines = new List<string>();
                        while (head < fullLogLines.Length && !fullLogLines[head].Contains("<<<"))
                        {
                            diagLines.Add(fullLogLines[head]);
                            head += 1;
                        }
                        // Steps over the <<< line.
                        head += 1;
                        resource.ResourceData = ParseEntries(diagLines);
                        testStructure.ModuleResources.Add(resource);
                    }
                    else
                    {
                        head += 1;
                    }
                }   

                // Final Execution Verdict gets added to header, stop reading lines until it's place is reached
                while (head < fullLogLines.Length && !fullLogLines[head].Contains("Final Execution"))
                {
                    head += 1;
                }
                // A block cut short, as by an aborted run, lacks the verdict lines after it.
                if (head + 3 >= fullLogLines.Length)
                    return false;

                // Increment head, read these lines and add to header
                head += 1;
                // The line after Final Execution is one key: value pair, split at its first colon
                // as in ParseEntries.
                string[] verdict = fullLogLines[head].Split(new char[] { ':' }, 2);
                testStructure.Header.Add(verdict[0].Trim().Replace(' ', '_'), verdict[1].Trim());
                head += 1;
                // The next line is a key with its last character cut off, and the line after it is
                // the value; for example "Result:" then "PASS" adds Result = PASS.
                verdict[0] = fullLogLines[head].Remove(fullLogLines[head].Length - 1);
                head += 1;
                verdict[1] = fullLogLines[head];
                testStructure.Header.Add(verdict[0].Trim().Replace(' ', '_'), verdict[1].Trim());
                resultList.Add(testStructure);
                // Moves onto the line where the next block's Begin Execution is expected.
                head += 1;
                // The line buffers are reused by the next block; the dictionaries already built
                // from them are separate objects.
                headerLines.Clear();
                dataLines.Clear();
            }
            try
            {
                // File was successfully parsed, now serialize Result List to json and store to disk
                string json = JsonConvert.SerializeObject(resultList, Newtonsoft.Json.Formatting.Indented);
                // Creates the output folder if it is missing; does nothing when it already exists.
                System.IO.Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(kJSONLogPath));
                System.IO.File.WriteAllText(Environment.ExpandEnvironmentVariables(kJSONLogPath + getJSONLogName()), json);
                Logger.Log(Logger.LogSeverity.Info, "JSON Log created");
            }
            catch (Exception e)
            {
                // Any serialization or write failure is logged as an error and reported as false.
                Logger.Log(Logger.LogSeverity.Error, "Exception: " + e.Message);
                return false;
            }
            return true;
        }
    }
}
