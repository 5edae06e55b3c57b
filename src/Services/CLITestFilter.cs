using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Services
{
    /// <summary>
    /// Utility for filtering out blacklisted tests
    /// </summary>
    public class CLITestFilter
    {
        /// <summary>
        ///  Temporary black list
        /// </summary>
        static List<string> BlackListedTests = new List<string>() { "TEST_LINEAR_READ_TEST" };

        /// <summary>
        /// Remove blacklisted tests from a multiline string object
        /// </summary>
        /// <param name="CLIResourcesListed">Formatted (multi)line string of tests</param>
        /// <returns>a multiline formatted list</returns>
        public static string RemoveBlackListedTests(string CLIResourcesListed)
        {
            Logger.Log(Logger.LogSeverity.Info, "[start] RemoveBlackListedTests");
            // Splits only on Environment.NewLine and keeps empty entries, so the join below
            // restores the remaining lines in their original order. Null input throws here.
            List<string> outputlines = CLIResourcesListed.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();
            // Removes every line that contains any listed name as a substring. For example, a line
            // holding "TEST_LINEAR_READ_TEST_2" is removed too.
            int removedCount = outputlines.RemoveAll(l => BlackListedTests.FindAll(t => l.Contains(t)).Count != 0);
            Logger.Log(Logger.LogSeverity.Info, string.Format("[info] Number of removed tests: {0}", removedCount));
            Logger.Log(Logger.LogSeverity.Info, "[end] RemoveBlackListedTests");

            return string.Join(Environment.NewLine, outputlines);
        }
    }
}
