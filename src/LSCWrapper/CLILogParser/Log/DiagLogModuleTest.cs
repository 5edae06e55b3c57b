/*
 * Parses the lines of one test, each read as timestamp, type and content, into its name, start
 * time, status, duration and messages; DiagLogModule and DiagLogConvert consume the status stored
 * here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    public class DiagLogModuleTest
    {
        private static List<string> TestMessageTypes = new List<string>() {
            LogConstants.TEST_MESSAGE_TYPE_MESSAGE,
            LogConstants.TEST_MESSAGE_TYPE_WARNING,
            LogConstants.TEST_MESSAGE_TYPE_CRITICAL,
            LogConstants.TEST_MESSAGE_TYPE_ERROR
        };

        public string Duration { get; set; }
        public DateTime ExecutionTime { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public List<string> Messages { get; set; }
        private string[] LogContent { get; set; }

        public DiagLogModuleTest(string[] testLines)
        {
            LogContent = testLines;
            Messages = new List<string>();
            Status = string.Empty;
        }

        public bool Parse()
        {
            foreach (string line in LogContent)
            {
                // Splitting into at most three parts keeps the spaces inside the content; lines
                // with fewer than three parts are ignored.
                string[] logEntryParts = line.Split(new char[] { ' ' }, 3);

                if (logEntryParts.Length == 3)
                {
                    string timestamp = logEntryParts[0];
                    string type = logEntryParts[1];

                    string content = logEntryParts[2];

                    if (TestMessageTypes.Contains(type))
                    {
                        // Colons and periods are stripped from the message text.
                        string message = content.Replace(":", "").Replace(".", "");
                       
                        Messages.Add(message);
                    }
                    else if (type == LogConstants.TEST_START)
                    {
                        ExecutionTime = DateTime.ParseExact(timestamp.Replace(LogConstants.UTC, ""), LogConstants.LOG_DATE_FORMAT, CultureInfo.InvariantCulture);
                        Name = content;
                    }
                    else if (type == LogConstants.TEST_STOP)
                    {
                        // A STOP content such as "NAME SUCCESS 5" gives status "success" and
                        // duration "5"; with fewer than three words the status stays empty.
                        string[] stopLogEntryParts = content.Split(new char[] { ' ' });
                        if (stopLogEntryParts.Length >= 3)
                        {
                            Status = stopLogEntryParts[1].ToLower();
                            Duration = stopLogEntryParts[2];
                        }
                    }
                }
            }
            // Always reports success, even when no START or STOP line was seen.
            return true;
        }
    }
}
