using System;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// Follows the test the CLI is running from the key and value pairs of its output:
    /// TEST_ID starts a test, STATE:::CallingCLIInterface and STATE:::FinishExecutionBlock mark its
    /// start and end, PROGRESS gives its percentage and RESULT its outcome. A suite's start
    /// (STATE:::BeginDiagSuite) is calling the CLI interface too, until its first test reports.
    /// </summary>
    public class RunningDiagnostic
    {
        public enum RunningState
        {
            Null = 0,
            CallingCLIInterface,
            Running,
            Ended
        };

        public RunningState State { get; set; }
        public int Progress { get; set; }
        public string TestId { get; set; }
        public string ResultString { get; set; } = string.Empty;

        public void update(Tuple<string, string> kvLine)
        {
            switch (kvLine.Item1)
            {
                case "TEST_ID":
                    TestId = kvLine.Item2;
                    State = RunningState.Running;
                    Progress = 0;
                    ResultString = string.Empty;
                    break;
                case "STATE":
                    if (kvLine.Item2 == "CallingCLIInterface" || kvLine.Item2 == "BeginDiagSuite")
                        State = RunningState.CallingCLIInterface;
                    else if (kvLine.Item2 == "FinishExecutionBlock")
                        State = RunningState.Ended;
                    break;
                case "PROGRESS":
                    Progress = Int32.Parse(kvLine.Item2);
                    if (State == RunningState.CallingCLIInterface)
                        State = RunningState.Running;
                    break;
                case "RESULT":
                    ResultString = kvLine.Item2;
                    break;
            }
        }
    }
}
