/*
 * Keeps the latest state of one module suite from the CLI's key and value lines. Each call to
 * update takes one line, already split into key and value, and overwrites the matching property,
 * so between calls the properties hold the values last reported. FinalResultCode belongs to the
 * whole run rather than to one suite.
 */
using System;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// Follows the module suite the CLI is running: STATE:::BeginDiagSuite and STATE:::EndDiagSuite
    /// mark its start and end, MODULE names it, SUITE_PROGRESS, ANY_FAILED_TEST and RESULT_CODE
    /// describe it, and FINAL_RESULT_CODE closes the whole run.
    /// </summary>
    public class DiagnosticSuite
    {
        public enum RunningState
        {
            Null = 0,
            Started,
            Ended
        };

        public RunningState State { get; set; }
        /// <summary>
        /// Starts empty rather than null. Only a MODULE line changes it, and a new suite start
        /// leaves it as it was.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public int Progress { get; set; }
        public string ResultCode { get; set; }
        public string FinalResultCode { get; set; }
        public string AnyFailedTest { get; set; }

        public void update(Tuple<string, string> kvLine)
        {
            // Keys not listed below are ignored. A null value is stored as it is, except for
            // SUITE_PROGRESS, where Int32.Parse throws ArgumentNullException.
            switch (kvLine.Item1)
            {
                case "MODULE":
                    Name = kvLine.Item2;
                    break;
                case "STATE":
                    if (kvLine.Item2 == "BeginDiagSuite")
                    {
                        State = RunningState.Started;
                        // A new suite clears the progress, result code and failed-test value of
                        // the previous one, but keeps Name and FinalResultCode.
                        Progress = 0;
                        ResultCode = string.Empty;
                        AnyFailedTest = null;
                    }
                    else if (kvLine.Item2 == "EndDiagSuite")
                        State = RunningState.Ended;
                    break;
                case "SUITE_PROGRESS":
                    // Int32.Parse throws FormatException for a value that is not a number and
                    // OverflowException for one outside the Int32 range; nothing in update catches
                    // either.
                    Progress = Int32.Parse(kvLine.Item2);
                    break;
                case "ANY_FAILED_TEST":
                    AnyFailedTest = kvLine.Item2;
                    break;
                case "RESULT_CODE":
                    ResultCode = kvLine.Item2;
                    break;
                case "FINAL_RESULT_CODE":
                    FinalResultCode = kvLine.Item2;
                    break;
            }
        }
    }
}
