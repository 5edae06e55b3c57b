/*
 * Checks how scans end in each of their views: the DoScan response, the previous results and the
 * scan log. Each test sets up one case and reads it back through the main contract. The cases are
 * a failing test set in the machine description, a log holding only a run's header and final
 * result, unreadable test and group ids, and a cancel during a long test. The three views name the
 * same outcome with different enum members, such as Failed, TEST_FAIL and FAIL.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log;
using Evritra.HardwareScanPlugin.Utils;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.CoreTypes.Utilities;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    public class ScanOutcomeTests
    {
        private readonly Host host = new Host();

        [Fact]
        public void AFailingTestShowsInTheScanThePreviousResultsAndTheScanLog()
        {
            // Inside the using block, the machine describes CPU_AES_TEST as failing.
            using (Host.Machine(machine => Host.Test(machine, "CPU_AES_TEST").SetAttributeValue("result", "failed")))
            {
                var scan = host.Request<DoScanResponse>(Host.Modern, ContractConstants.Get.CommandNameDoScan, Host.ScanOf(host.Items(TestType.Basic)));
                var cpu = scan.Responses.SelectMany(r => r.GroupResults).Single(g => g.ModuleName == "cpu");
                Assert.Equal(TestResultType.Failed, cpu.TestResults.Single().Result);
                Assert.Equal("GROUP_RESULT_FAIL", cpu.ResultDescription);
                // One failing test is enough to make its group, and the whole scan, fail.
                Assert.Equal("FINAL_RESULT_CODE_FAIL", scan.resultDescription);
            }

            // These reads, after the using block, come from what the failed scan stored.
            var previous = host.Request<PreviousResults>(Host.Modern, ContractConstants.Get.CommandNameGetPreviousResults);
            var previousCpu = previous.modulesResults.Single(c => c.Information.Id == "cpu").Response.GroupResults.Single();
            Assert.Equal(TestResultType.TEST_FAIL, previousCpu.TestResults.Single().Result);
            Assert.Equal("GROUP_RESULT_FAIL", previousCpu.ResultDescription);
            Assert.Equal("FINAL_RESULT_CODE_FAIL", previous.scanSummary.FinalResultCodeDescription);
            // Previous results and the scan log use different members for the same failure:
            // TEST_FAIL and RESULT_FAIL here, FAIL below.
            Assert.Equal(OverallResultType.RESULT_FAIL, previous.scanSummary.Result);

            var log = host.Request<ScanLog>(Host.Modern, ContractConstants.Get.CommandNameGetScanLog);
            var logCpu = log.modulesResults.Single(c => c.Information.Id == "cpu").Response.GroupResults.Single();
            Assert.Equal(TestResultType.FAIL, logCpu.TestResults.Single().Result);
            Assert.Equal("GROUP_RESULT_FAIL", logCpu.ResultDescription);
            Assert.Equal(OverallResultType.FAIL, log.scanSummary.Result);
        }

        [Fact]
        public void ARunThatLoggedNoModuleStillShowsItsSummary()
        {
            // A run that ended before its first module: the log holds its header and final result.
            File.AppendAllText(Path.Combine(LogConstants.LOG_DIRECTORY, "ldiag.log"), string.Join("\r\n", "Begin Execution", "Start Date and Time: 20200102T030405",
                "End Date and Time: 20200102T030406", "Final Execution", "Final Result Code: WFINAL000000-PASSED", "Time Taken:", "00:00:01", ""));
            // The registry's last scan date begins with the same stamp as the log's start line,
            // then gives it again in ISO form after the semicolon.
            RegistryUtils.SetLastScanDate("20200102T030405;2020-01-02T03:04:05Z");

            var previous = host.Request<PreviousResults>(Host.Modern, ContractConstants.Get.CommandNameGetPreviousResults);
            // With no module in the log, no module results are listed, yet the summary still
            // carries the final result code.
            Assert.Empty(previous.modulesResults);
            Assert.Equal("WFINAL000000-PASSED", previous.scanSummary.FinalResultCode);
            Assert.Equal("WFINAL000000-PASSED", host.Request<ScanLog>(Host.Modern, ContractConstants.Get.CommandNameGetScanLog).scanSummary.FinalResultCode);
        }

        [Fact]
        public void TestsWithAnUnreadableIdOrDeviceAreNotRunAndTheOthersAre()
        {
            var scan = new DoScanRequest
            {
                Requests = new List<ScanRequest>
                {
                    new ScanRequest
                    {
                        Tests = new List<TestRequest>
                        {
                            new TestRequest { Id = "TEST_CPU_AES_TEST:::3.1.7:::aes:::1", GroupId = "0", ModuleName = "cpu" },
                            new TestRequest { Id = "TEST_CPU_STRESS_TEST:::3.2", GroupId = "0", ModuleName = "cpu" },
                            new TestRequest { Id = "TEST_CPU_STRESS_TEST:::3.2.12:::s:::1", GroupId = "0; rm", ModuleName = "cpu" }
                        }
                    }
                }
            };

            var tests = host.Request<DoScanResponse>(Host.Modern, ContractConstants.Get.CommandNameDoScan, scan).Responses.Single().GroupResults.SelectMany(g => g.TestResults).ToList();

            // Results come back in request order, so the third one is the test with the odd group
            // id.
            Assert.Equal(new[] { TestResultType.Passed, TestResultType.NotRun, TestResultType.NotRun }, tests.Select(t => t.Result).ToArray());
            Assert.Equal("TEST_RESULT_NA", tests[2].Description);
        }

        [Fact]
        public async Task CancelScanStopsTheRunningTestAndTheRest()
        {
            // A 20-second CPU_STRESS_TEST keeps a test in progress long enough to cancel it.
            using (Host.Machine(machine => Host.Test(machine, "CPU_STRESS_TEST").SetAttributeValue("seconds", "20")))
            {
                // The request blocks until the scan ends, so it runs on another task while Until
                // waits for an interim response that shows the stress test in progress.
                var scan = Task.Run(() => host.Request<DoScanResponse>(Host.Modern, ContractConstants.Get.CommandNameDoScan, Host.ScanOf(host.Items(TestType.Universal))));
                await host.Until<DoScanResponse>(progress => progress.Responses.SelectMany(r => r.GroupResults).SelectMany(g => g.TestResults)
                    .Any(t => t.Id.Contains("CPU_STRESS_TEST") && t.Result == TestResultType.InProgress));

                var cancel = host.Request<CancelScanResponse>(Host.Modern, ContractConstants.Get.CommandNameCancelScan);

                Assert.Equal("OK", cancel.CancelStatus);
                Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(30000)));
                var groups = (await scan).Responses.SelectMany(r => r.GroupResults).ToList();
                Assert.Equal(TestResultType.Cancelled, groups.SelectMany(g => g.TestResults).Single(t => t.Id.Contains("CPU_STRESS_TEST")).Result);
                var later = groups.Where(g => g.ModuleName == "memory" || g.ModuleName == "storage").SelectMany(g => g.TestResults).ToList();
                // The memory and storage tests of the universal group, six here, are all left
                // Unknown after the cancel.
                Assert.Equal(6, later.Count);
                Assert.All(later, t => Assert.Equal(TestResultType.Unknown, t.Result));
            }
        }
    }
}
