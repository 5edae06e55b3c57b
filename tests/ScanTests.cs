/*
 * Runs one basic scan in a class fixture and lets several tests read it. They check the items of
 * every test group, the scan's progress and results, the status and final response afterwards, and
 * the previous results and scan log the scan left. xUnit builds the fixture once for the class and
 * hands the same instance, with its Host, to each test. The tests therefore share that host's
 * state and only read what the scan produced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.ImController.ImClient.Models;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    /// <summary>One scan of every quick test, which the tests below look at from each job.</summary>
    public class ScanFixture
    {
        public readonly Host Host = new Host();
        public readonly ItemsToScanResponse Items;
        public readonly BrokerResponseTask Final;
        public readonly List<BrokerResponseTask> Interim;

        public ScanFixture()
        {
            // The items are listed first because ScanOf builds the scan request from them.
            Items = Host.Items(TestType.Basic);
            Final = Host.Request(Host.Modern, ContractConstants.Get.CommandNameDoScan, Host.ScanOf(Items));
            // ToList copies the interim responses as they stand after the scan, so requests made
            // later by the tests leave this list unchanged.
            Interim = Host.Interim.ToList();
        }
    }

    public class ScanTests : IClassFixture<ScanFixture>
    {
        private readonly ScanFixture scan;
        /// <summary>
        /// Requests go through the fixture's host, the one that ran the scan.
        /// </summary>
        private Host host => scan.Host;

        public ScanTests(ScanFixture scan)
        {
            this.scan = scan;
        }

        [Fact]
        public void ItemsToScanListEveryModuleWithTheTestsOfTheGroup()
        {
            var modules = new[] { "audio_controller", "cpu", "memory", "motherboard", "pci_express", "storage", "wireless" };
            foreach (var group in new[] { TestType.Basic, TestType.Extended, TestType.Universal })
            {
                // The basic listing is reused from the fixture; the other two groups are requested
                // here.
                var items = group == TestType.Basic ? scan.Items : host.Items(group);
                Assert.Equal(modules, items.CategoryInformation.Select(c => c.Id).OrderBy(id => id));
                Assert.Equal(modules, items.MapContractName.Select(m => m.Key).OrderBy(id => id));
                var diagnostics = items.CategoryInformation.SelectMany(c => c.Groups).SelectMany(g => g.Tests).Select(t => t.groupID).Distinct().OrderBy(d => d);
                // Basic tests carry groupID 1 and extended tests carry 2; the universal group
                // holds both.
                Assert.Equal(group == TestType.Basic ? new[] { "1" } : group == TestType.Extended ? new[] { "2" } : new[] { "1", "2" }, diagnostics);
            }
            // The storage device lists its linear read test, which is never offered.
            Assert.DoesNotContain(scan.Items.CategoryInformation.SelectMany(c => c.Groups).SelectMany(g => g.Tests), t => t.Id.Contains("LINEAR_READ"));
        }

        [Fact]
        public void DoScanReportsProgressAndEveryTestPassed()
        {
            Assert.NotEmpty(scan.Interim);
            Assert.All(scan.Interim, r => Assert.False(r.IsComplete));
            var result = Host.Data<DoScanResponse>(scan.Final);
            var tests = result.Responses.SelectMany(r => r.GroupResults).SelectMany(g => g.TestResults).ToList();
            Assert.Equal(8, tests.Count);
            Assert.All(tests, t => Assert.Equal(TestResultType.Passed, t.Result));
            Assert.Equal("FINAL_RESULT_CODE_SUCCESS", result.resultDescription);
            Assert.Equal(100, result.percentageComplete);
            // The final code is twelve capital letters or digits, then a dash, then six more.
            Assert.Matches("^[A-Z0-9]{12}-[A-Z0-9]{6}$", result.finalResultCode);
        }

        [Fact]
        public void AfterTheScanNoneIsInProgressAndTheFinalResponseIsTheScans()
        {
            Assert.False(host.Request<HardwareScanStatusResponse>(Host.Modern, ContractConstants.Get.CommandNameGetStatus).IsScanInProgress);
            var final = host.Request(Host.Modern, ContractConstants.Get.CommandNameGetFinalDoScanResponse);
            // The stored final response must match the scan's final data exactly, not merely in
            // outcome.
            Assert.Equal(scan.Final.ContractResponse.Response.Data, final.ContractResponse.Response.Data);
        }

        [Fact]
        public void PreviousResultsAndScanLogShowTheScan()
        {
            var previous = host.Request<PreviousResults>(Host.Modern, ContractConstants.Get.CommandNameGetPreviousResults);
            Assert.True(previous.hasPreviousResults);
            Assert.Equal(8, previous.modulesResults.SelectMany(c => c.Response.GroupResults).Count());
            Assert.All(previous.modulesResults.SelectMany(c => c.Response.GroupResults).SelectMany(g => g.TestResults), t => Assert.Equal(TestResultType.TEST_PASS, t.Result));
            Assert.Equal(OverallResultType.RESULT_PASS, previous.scanSummary.Result);

            var log = host.Request<ScanLog>(Host.Modern, ContractConstants.Get.CommandNameGetScanLog);
            Assert.Equal(previous.scanSummary.FinalResultCode, log.scanSummary.FinalResultCode);
            Assert.Equal("EV14", log.scanSummary.SummaryHeader.MachineModel);
            // The scan log names the same passes PASS where the previous results said TEST_PASS.
            Assert.All(log.modulesResults.SelectMany(c => c.Response.GroupResults).SelectMany(g => g.TestResults), t => Assert.Equal(TestResultType.PASS, t.Result));
        }
    }
}
