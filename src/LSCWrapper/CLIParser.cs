namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Evritra.Modern.Utilities.Services.Logging;

    /// <summary>
    /// Utility class containing various parse methods for the output of LSC CLI.
    /// </summary>
    public static class CLIParser
    {
        /// <summary>
        /// Marks the first line of each device or module block in the CLI output.
        /// </summary>
        private const string ID_TOKEN = "ID:::";

        /// <summary>
        /// Parses the list output for LSC Modules.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static List<string> ParseListModules(string input)
        {
            // Lines without a "key ::: value" shape give a null key and value from ParseLine and
            // are dropped, so only the module names remain.
            return
                input.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                     .Select(s => ParseLine<string>(s).Item2)
                     .Where(s => s != null)
                     .ToList();
        }

        /// <summary>
        /// Parses the list output for LSC Devices.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static List<Resources> ParseListDevices(string input)
        {
            var devices = new List<Resources>();
            if (input == null)
            {
                return devices;
            }

            var idx = 0;
            var lines =
                input.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                     .Select(s => s.Trim())
                     .Where(s => s != null && s.Length > 0)
                     .ToArray();
            // Blank lines are removed and lines are trimmed before this loop, so the StartsWith
            // check sees the token at the true start of each line.
            while (idx < lines.Count())
            {
                if (lines[idx].StartsWith(ID_TOKEN))
                {
                    // The helper returns the index of the next ID line, or the end of the input,
                    // so the loop continues without reading any line twice.
                    var result = parseDeviceAndNextDeviceIndex(idx, lines);
                    idx = result.Item1;
                    devices.Add(result.Item2);
                }
                else
                {
                    // Lines before the first ID line are skipped.
                    idx++;
                }
            }

            return devices;
        }

        /// <summary>
        /// Parses the list output for LSC Diagnostics.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static List<Diagnostic> ParseListDiagnostics(string input)
        {
            return
                input.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                     .Select(s => s.Trim())
                     .Where(s => s != null && s.Length > 0)
                     .ToArray()
                     .Select(
                         line =>
                         {
                             var kv = ParseLine<string>(line);
                             // Keys are converted to CamelCase, for example "TEST_NAME" becomes
                             // "TestName"; lines without a key, and entries that Diagnostic.Create
                             // returns as null, are dropped.
                             return kv.Item1 == null ? null : Diagnostic.Create(Tuple.Create(CamelCaseString(kv.Item1), kv.Item2));
                         })
                     .Where(d => d != null)
                     .ToList();
        }

        /// <summary>
        /// Parses the executed LSC module version.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static string ParseGetModuleVersion(string module, string input)
        {
            try
            {
                // Takes the last word of the last non-empty line, for example "module version 1.2"
                // gives "1.2".
                return input.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Last()
                            .Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)
                            .Last()
                            .Trim();
            }
            catch (Exception)
            {
                // Empty input has no last line, so Last throws and the method returns an empty
                // string.
                Logger.Log(Logger.LogSeverity.Warning, "Failed to parse LSC output: " + input);
                return "";
            }
        }

        /// <summary>
        /// Parses line with pattern "key ::: value".
        /// </summary>
        /// <typeparam name="T">The type of the converted value.</typeparam>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static Tuple<string, T> ParseLine<T>(string line)
        {
            string mline = line.Trim();
            try
            {
                // The key must be non-empty and the value must have at least one character after
                // ":::"; otherwise a null/default pair is returned.
                var delimIdx = mline.IndexOf(":::");
                if (delimIdx <= 0 || delimIdx + 3 >= mline.Length)
                {
                    throw new Exception();
                }

                var key = mline.Remove(delimIdx);
                // Convert.ChangeType can throw for types it cannot convert to; the catch turns
                // that into the same null/default pair.
                var value = (T)Convert.ChangeType(mline.Remove(0, delimIdx + 3).Trim(), typeof(T));
                return Tuple.Create(key.Trim(), value);
            }
            catch
            {
                return Tuple.Create<string, T>(null, default(T));
            }
        }

        /// <summary>
        /// Convert an under_scored_string into a CamelCasedString
        /// </summary>
        /// <param name="underscoreStr">A string in under_scored_format</param>
        /// <returns>A string converted into CamelCase format</returns>
        public static string CamelCaseString(string underscoreStr)
        {
            // "TEST_NAME" becomes "testname" split into "test" and "name", then "Test" + "Name"
            // gives "TestName"; repeated underscores produce no empty parts.
            return underscoreStr.ToLowerInvariant()
                                .Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1, s.Length - 1))
                                .Aggregate(string.Empty, (s1, s2) => s1 + s2);
        }

        /// <summary>
        /// Reads from startIdx up to the next ID line and returns that index along with the
        /// collected resources.
        /// </summary>
        private static Tuple<int, Resources> parseDeviceAndNextDeviceIndex(int startIdx, string[] lines)
        {
            var kPair = Tuple.Create<string, string>(null, null);
            var idx = startIdx;
            var resources = new Dictionary<Tuple<string, string>, string>();
            var currentIndex = "";
            // The check idx == startIdx lets the first line, which itself starts with ID:::, be
            // read without ending the loop at once.
            while (idx == startIdx || (idx < lines.Length && !lines[idx].StartsWith(ID_TOKEN)))
            {
                var kvPair = ParseLine<string>(lines[idx]);
                var kvkey = kvPair.Item1;
                var kvvalue = kvPair.Item2;

                // An INDEX line sets which sub-index the following keys are stored under; the
                // INDEX line itself is not stored.
                if (kvkey != null && kvkey.StartsWith("INDEX"))
                {
                    currentIndex = kvvalue;
                }
                else
                {
                    // Keys are paired with the current index, so the same key can appear once for
                    // each index.
                    var keyPair = Tuple.Create(kvkey, currentIndex);
                    // kPair is the null/null pair, so lines that fail to parse are skipped; for a
                    // repeated key under the same index, the first value is kept.
                    if (kvPair.Equals(kPair) || resources.ContainsKey(keyPair))
                    {
                        idx++;
                        continue;
                    }
                    resources.Add(keyPair, kvvalue);
                }

                idx++;
            }

            return Tuple.Create(idx, Resources.FromDictionary(resources));
        }

        /// <summary>
        /// Splits the output at each line that starts with ID::: and groups the blocks by the
        /// digits in their first TEST_ line.
        /// </summary>
        public static List<string> ParseSeparateModules(string CLIOutput)
        {
            var modules = new Dictionary<string, string>();

            const string pattern = "^ID:::";

            // The Multiline option makes ^ match at the start of every line; Regex.Split removes
            // the token, so it is added back below.
            foreach (var output in Regex.Split(CLIOutput, pattern, RegexOptions.Multiline).Where(s => s != string.Empty))
            {
                var lineWithOutcome =
                    output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                          .Where(line => line.StartsWith("TEST_")).FirstOrDefault();

                // Blocks without any TEST_ line are dropped.
                if (string.IsNullOrEmpty(lineWithOutcome))
                {
                    continue;
                }

                // The key is the first run of digits after ":::", for example "TEST_1 ::: 42"
                // gives "42".
                string key = Regex.Match(lineWithOutcome.Substring(lineWithOutcome.IndexOf(":::")), @"\d+").Value;
                if (modules.ContainsKey(key))
                {
                    // Blocks with the same key are joined with a newline, each one keeping its
                    // ID::: prefix.
                    modules[key] += Environment.NewLine + ID_TOKEN + output;
                }
                else
                {
                    modules[key] = ID_TOKEN + output;
                }
            }
            return modules.Values.ToList();
        }

        public static List<Tuple<string, string>> ParseGetDevicesRecoverBadSector(string cliOutput)
        {
            string deviceID = null;
            string deviceName = null;
            var output = new List<Tuple<string, string>>();

            // Lines are split only on Environment.NewLine, so input separated by bare "\n" stays
            // as one line.
            var cliOutputList = cliOutput.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var rawLine in cliOutputList)
            {
                var line = rawLine.Trim();

                if (Regex.IsMatch(line, @"\bDevice Id\b"))
                {
                    deviceID = Regex.Split(line, @"\Device Id\b")[1].Trim();
                }

                if (Regex.IsMatch(line, @"\bDisplay Name\b"))
                {
                    deviceName = Regex.Split(line, @"\Display Name\b")[1].Trim();
                }

                // A pair is emitted once both an id and a name have been seen, in either order,
                // and then both are reset for the next device.
                if (deviceID != null && deviceName != null)
                {
                    var kvPair = new Tuple<string, string>(deviceID, deviceName);
                    output.Add(kvPair);
                    deviceID = null;
                    deviceName = null;
                }
            }

            return output;
        }

        /// <summary>
        /// Parses one line of the bad sector scan output into a key and the rest of the line.
        /// </summary>
        /// <param name="CLIOutputLine">Each outputted line from the Cli</param>
        /// <returns>Mapped key to the subset of the outputted string</returns>
        public static Tuple<string, string> ParseBadSectorsLine(string CLIOutputLine)
        {
            // A colon line is split at the first ": ", and the key and the rest are both trimmed;
            // without a ": " the rest is empty.
            if (CLIOutputLine.Contains(":"))
            {
                var split = CLIOutputLine.Split(new[] { ": " }, 2, StringSplitOptions.RemoveEmptyEntries);
                return new Tuple<string, string>(split[0].Trim(), split.Length > 1 ? split[1].Trim() : string.Empty);
            }

            if (CLIOutputLine.Contains("=>"))
            {
                // A "=>" line without a colon uses its first word as the key and the rest of the
                // line as the value.
                var split = CLIOutputLine.Split(new[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
                return new Tuple<string, string>(split[0], split[1]);
            }

            // Blank lines and progress lines map to the fixed key "Scanning".
            if (CLIOutputLine.Contains("Scanning") || string.IsNullOrWhiteSpace(CLIOutputLine))
            {
                return new Tuple<string, string>("Scanning", " ");
            }

            var pattern = @"\d+";

            var matches =
                Regex.Matches(CLIOutputLine, pattern)
                     .Cast<Match>()
                     .Select(match => match.Value)
                     .ToList();

            // A line with no number carries nothing to record, as a blank line.
            if (matches.Count == 0)
            {
                return new Tuple<string, string>("Scanning", " ");
            }

            string rest = "";

            for(int i=1; i<matches.Count; i++)
            {
                rest += matches[i];
            }

            // For other lines the first number is the key and the remaining numbers are joined
            // without separators, for example "12 ab 3 4" gives ("12", "34").
            return new Tuple<string, string>(matches[0], rest);
        }
    }
}
