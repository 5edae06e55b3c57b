/*
 * Parses one module chunk of the log into its header fields, properties, resources and tests, and
 * keeps a consolidated Status for the module. Parse reads properties between the UDI line and the
 * >>> marker, resources after that marker, and tests between START TESTS and STOP TESTS, then
 * reads the header from the first three lines. Each parsed test's status, and an aborted status
 * when no result code is found, is fed into Status.
 */
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser;
using Evritra.HardwareScanPlugin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    public class DiagLogModule
    {
        public DiagLogStatus Status = new DiagLogStatus(); //to store the consolidated module status result

        public DateTime ExecutionTime { get; set; }
        public string Token { get; set; }
        public string UDI { get; set; }
        public string Name { get; set; }
        public List<DiagLogProperty> Properties { get; set; }
        public List<DiagLogResource> Resources { get; set; }
        public string ResultCode { get; set; }
        public List<DiagLogModuleTest> Tests { get; set; }

        /// <summary>
        /// Gets a unique identifier for the instance.
        /// An alternative name or unique id based on the name.
        /// </summary>
        public string UniqueIdentifier
        {
            get
            {
                // Batteries are identified by display name, keyboards and Bluetooth devices by
                // their INDEX property (null when that property is absent), and all other tokens
                // by UDI.
                switch (Token)
                {
                    case "BATTERY":
                        return Name;
                    case "KEYBOARD":
                    case "BLUETOOTH":
                       return Properties.Find(p => p.Key == "INDEX")?.Value;
                    default:
                        return UDI;
                }
            }
        }

        private string LogContent { get; set; }

        public DiagLogModule(string logContent)
        {
            // Properties and Resources start as empty lists, so callers can enumerate them even
            // when Parse finds no section; Tests has no such default and stays null when no test
            // section is found.
            Properties = new List<DiagLogProperty>();
            Resources = new List<DiagLogResource>();
            this.LogContent = logContent;
        }

        /// <summary>
        /// Parses the module content.
        /// </summary>
        /// <returns>True if module was properly parsed, otherwise false.</returns>
        public bool Parse()
        {
            if (string.IsNullOrEmpty(LogContent)) { return false; }

            //Parsing the module properties and resources
            string propertiesAndResourcesStr = StringUtils.Substring(LogContent, "UDI: ", "START TESTS");

            if (!string.IsNullOrEmpty(propertiesAndResourcesStr))
            {
                string propertiesStr = StringUtils.Substring(propertiesAndResourcesStr,
                    "UDI: ",
                    ">>>");

                if (!string.IsNullOrEmpty(propertiesStr))
                {
                    this.Properties = DiagLogUtils.ParseProperties(propertiesStr);
                }

                string resourcesStr = StringUtils.Substring(propertiesAndResourcesStr, ">>>");

                if (!string.IsNullOrEmpty(resourcesStr))
                {
                    this.Resources = DiagLogUtils.ParseResources(resourcesStr);
                }
            }

            //Parsing the module tests
            string testResultsStr = StringUtils.Substring(LogContent, "START TESTS", "STOP TESTS");
            if (!string.IsNullOrEmpty(testResultsStr))
            {
                this.Tests = ParseTests(testResultsStr);
            }

            //Parsing the module header
            string[] lines = LogContent.Trim().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            // The sections above are parsed before these checks, so a false return from too few
            // lines or a one-word first line can still leave Properties, Resources and Tests
            // filled.
            if (lines.Length < 3) { return false; }
            string[] headerLine = lines[0].Split(new char[] { ' ' });
            if (headerLine.Length < 2) { return false; }
            // The first line reads "<timestamp> <TOKEN> ..."; the UTC marker is removed and the
            // rest must match LOG_DATE_FORMAT exactly, or ParseExact throws FormatException.
            this.ExecutionTime = DateTime.ParseExact(headerLine[0].Replace(LogConstants.UTC, ""), LogConstants.LOG_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            this.Token = headerLine[1];
            // Lines two and three are taken as UDI and display name by removing their labels,
            // without checking that the labels are present.
            this.UDI = lines[1].Replace("UDI: ", "");
            this.Name = lines[2].Replace("DISPLAY_NAME: ", "");

            // The result code is the third space-separated word of the first line that begins with
            // STOP TESTS, so "STOP TESTS ABC" gives ABC; a missing line or code leaves it empty
            // and marks the module aborted.
            string ResultCodeStr = lines.FirstOrDefault(line => line.StartsWith("STOP TESTS")) ?? string.Empty;
            string[] resultCodeLine = ResultCodeStr.Split(new char[] { ' ' });
            ResultCode = resultCodeLine.Length > 2 ? resultCodeLine[2] : string.Empty;

            if (string.IsNullOrEmpty(ResultCode))
            {
                Status.UpdateStatusIfMoreRelevant(DiagLogStatus.ABORTED);
            }
            return true;
        }

        private List<DiagLogModuleTest> ParseTests(string testsStr)
        {
            List<DiagLogModuleTest> testResultsList = new List<DiagLogModuleTest>();
            string[] testResultsStr = testsStr.Trim().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            List<string[]> testSuites = SplitTests(testResultsStr);
            foreach (var testArray in testSuites)
            {
                DiagLogModuleTest test = new DiagLogModuleTest(testArray);
                if (test.Parse())
                {
                    // Parse always returns true, so every buffered test is kept, and its status,
                    // lower-cased or empty, is fed into the module Status.
                    Status.UpdateStatusIfMoreRelevant(test.Status);
                    testResultsList.Add(test);
                }
            }

            return testResultsList;
        }

        private List<string[]> SplitTests(string[] testsArray)
        {
            Queue<string> queue = new Queue<string>();
            List<string[]> tests = new List<string[]>();

            foreach (string line in testsArray)
            {
                // Lines are buffered until one containing " STOP " closes a test, so the START,
                // message and STOP lines of one test form one array; lines after the last STOP
                // line are never flushed and are dropped.
                if (line.Equals("START TESTS")) { continue; }
                queue.Enqueue(line);
                if (line.Contains(" STOP "))
                {
                    var testEntries = new List<string>();
                    while (queue.Count > 0)
                    {
                        testEntries.Add(queue.Dequeue());
                    }
                    tests.Add(testEntries.ToArray());
                }
            }

            return tests;
        }
    }
}
