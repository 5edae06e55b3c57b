/*
 * Drives the per-module contracts, named SystemManagement.HardwareScan plus a module, with the
 * older request and response types. The theory lists a module's tests, then scans every one of
 * them and checks the results, the progress and the scan's JSON log. The facts cover a test id the
 * plugin cannot read and a repeated scan. xUnit builds a new instance for each test, so each test
 * gets a fresh Host, whose Interim list gathers the interim responses of its requests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.Modern.Contracts.HardwareScan;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    public class LegacyTests
    {
        private readonly Host host = new Host();

        [Theory]
        [InlineData("Cpu")]
        [InlineData("Memory")]
        [InlineData("Motherboard")]
        [InlineData("PciExpress")]
        [InlineData("Storage")]
        [InlineData("Wireless")]
        public void ItemsToScanThenScanEveryListedTest(string module)
        {
            var contract = "SystemManagement.HardwareScan." + module;
            var workingDirectory = Directory.GetCurrentDirectory();

            var items = host.Request<ScanAvailabilityResponse>(contract, ContractConstants.Get.CommandNameGetItemsToScan, new ScanAvaliabilityRequest { TestGroup = TestType.Full });
            var groups = items.CategoryInformation.Groups;
            Assert.NotEmpty(groups);
            Assert.Equal("4.45.0", items.CategoryInformation.Version);
            // The CLI runs in LSCDiags; the host's working directory is its own again afterwards.
            Assert.Equal(workingDirectory, Directory.GetCurrentDirectory());

            // Every test of every group is requested under the id of its own group, so the scan
            // below must return a result for each of them.
            var request = new ScanRequest { TestGroup = TestType.Full, Tests = groups.SelectMany(g => g.Tests.Select(t => new TestRequest { Id = t.Id, GroupId = g.Id })).ToList() };
            var scan = host.Request<ScanResponse>(contract, ContractConstants.Get.CommandNameDoScan, request);

            Assert.Equal(100, scan.PercentageComplete);
            // Group results must come back in the same order the groups were listed in.
            Assert.Equal(groups.Select(g => g.Id), scan.GroupResults.Select(g => g.Id));
            Assert.All(scan.GroupResults, g => Assert.Equal("GROUP_RESULT_SUCCESS", g.ResultDescription));
            Assert.All(host.Interim, r => Assert.InRange(r.PercentageComplete, 0, 100));
            var passed = scan.GroupResults.SelectMany(g => g.TestResults).Where(t => t.Result == TestResultType.Passed).Select(t => t.Id);
            // Both sides are sorted first, so a test that did not pass, or passed twice, makes the
            // two sequences differ.
            Assert.Equal(request.Tests.Select(t => t.Id).OrderBy(id => id), passed.OrderBy(id => id));
            // The scan's log is kept as JSON too, with values that hold colons whole.
            var json = new DirectoryInfo(Path.Combine(Host.Directory, "LocalAppData", "Evritra", "HWScanPlugin")).GetFiles("log_*.json").OrderBy(f => f.LastWriteTimeUtc).Last();
            Assert.Contains("\"Wired_Ethernet_Mac_Address_1\": \"00:11:22:33:44:55\"", File.ReadAllText(json.FullName));
        }

        [Fact]
        public void AScanOfOnlyUnreadableTestIdsAnswersThemNotAvailable()
        {
            // The log's folder is there, and the CLI, given no test to run, writes no log in it.
            Directory.CreateDirectory(Path.Combine(Host.Directory, "LocalAppData", "Evritra", "LDiag"));
            // The id stops after its second part, unlike the four-part ids used elsewhere in these
            // tests.
            var request = new ScanRequest { Tests = new List<TestRequest> { new TestRequest { Id = "TEST_CPU_AES_TEST:::3.1", GroupId = "0" } } };

            var scan = host.Request<ScanResponse>("SystemManagement.HardwareScan.Cpu", ContractConstants.Get.CommandNameDoScan, request);

            Assert.Equal(TestResultType.Notavailable, scan.GroupResults.Single().TestResults.Single().Result);
        }

        [Fact]
        public void ASecondScanOfAModuleCountsItsProgressAfresh()
        {
            var contract = "SystemManagement.HardwareScan.Cpu";
            var request = new ScanRequest { Tests = new[] { "TEST_CPU_AES_TEST:::3.1.7:::aes:::1", "TEST_CPU_STRESS_TEST:::3.2.12:::s:::1" }.Select(id => new TestRequest { Id = id, GroupId = "0" }).ToList() };

            host.Request<ScanResponse>(contract, ContractConstants.Get.CommandNameDoScan, request);
            // Clearing Interim leaves only the second scan's reports, so progress carried over
            // from the first run would push them past 100.
            host.Interim.Clear();
            var second = host.Request<ScanResponse>(contract, ContractConstants.Get.CommandNameDoScan, request);

            Assert.Equal(100, second.PercentageComplete);
            Assert.All(host.Interim, r => Assert.InRange(r.PercentageComplete, 0, 100));
        }
    }
}
