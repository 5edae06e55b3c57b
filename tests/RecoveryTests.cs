/*
 * Covers bad-sector recovery on the main contract: which storage drives can be recovered, the
 * progress and counts of recovering both, and cancelling a recovery midway. Drives pulls the
 * per-device list out of any broker response, interim or final, so progress and results are read
 * the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.ImController.ImClient.Models;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    public class RecoveryTests
    {
        private readonly Host host = new Host();
        private readonly RecoverBadSectorsRequest bothDrives = new RecoverBadSectorsRequest { Devices = new List<int> { 0, 1 } };

        private static List<RecoverBadSectorsResponse> Drives(BrokerResponseTask response) => Host.Data<DoRecoverBadSectorsResponse>(response).Devices;

        [Fact]
        public void TheStorageDrivesWithARandomSeekTestCanBeRecovered()
        {
            host.Items(TestType.Basic);

            var devices = host.Request<ItemsToScanResponse>(Host.Modern, ContractConstants.Get.CommandNameGetDevicesRecoverBadSectors);

            var storage = devices.CategoryInformation.Single();
            Assert.Equal("storage", storage.Id);
            // These group ids are the device numbers that bothDrives later asks to recover.
            Assert.Equal(new[] { "0", "1" }, storage.Groups.Select(g => g.Id));
            Assert.Equal(new[] { "EXAMPLE SSD A - 223.57 GBs", "EXAMPLE SSD B - 476.94 GBs" }, storage.Groups.Select(g => g.Name));
        }

        [Fact]
        public void RecoveringTwoDrivesReportsProgressThenEachDrivesCounts()
        {
            var final = host.Request(Host.Modern, ContractConstants.Get.CommandNameDoRecoverBadSectors, bothDrives);

            var interim = host.Interim.Select(Drives).ToList();
            // Drive 0 runs while drive 1 has not started, and drive 1 runs only once drive 0 has
            // reached 100, so the drives are recovered one after the other in the requested order.
            Assert.Contains(interim, drives => drives[0].Status == TestResultType.InProgress && drives[1].Status == TestResultType.Unknown);
            Assert.Contains(interim, drives => drives[0].PercentageComplete == 100 && drives[1].Status == TestResultType.InProgress);
            var result = Drives(final);
            Assert.Equal(new[] { 0, 1 }, result.Select(d => d.DeviceId));
            Assert.Equal(new[] { "EXAMPLE SSD A - 223.57 GBs", "EXAMPLE SSD B - 476.94 GBs" }, result.Select(d => d.DeviceName));
            Assert.Equal(new[] { 468862128, 1000215216 }, result.Select(d => d.NumberOfSectors));
            Assert.Equal(new[] { 3, 0 }, result.Select(d => d.NumberOfBadSectors));
            Assert.Equal(new[] { 1, 0 }, result.Select(d => d.NumberOfNonFixedSectors));
            // Drive 0 still reports Pass although one of its three bad sectors stayed unfixed.
            Assert.All(result, d => Assert.Equal(TestResultType.Pass, d.Status));
            Assert.All(result, d => Assert.Equal(100, d.PercentageComplete));
            Assert.All(result, d => Assert.Matches(@"^\d\d:\d\d:\d\d$", d.ElapsedTime));
        }

        [Fact]
        public async Task CancelScanStopsTheRecoveryAndLeavesTheDriveUnfinished()
        {
            // A 60-second recovery for the device with udi DISK0UDI keeps a recovery running long
            // enough to cancel it.
            using (Host.Machine(machine => machine.Descendants("device").First(d => (string)d.Attribute("udi") == "DISK0UDI").SetAttributeValue("recoverSeconds", "60")))
            {
                // The request blocks until recovery ends, so it runs on another task while this
                // one waits for drive 0 to be in progress.
                var recovery = Task.Run(() => host.Request(Host.Modern, ContractConstants.Get.CommandNameDoRecoverBadSectors, bothDrives));
                await host.Until<DoRecoverBadSectorsResponse>(progress => progress.Devices[0].Status == TestResultType.InProgress);

                // The scan-cancel command also stops a recovery.
                host.Request(Host.Modern, ContractConstants.Get.CommandNameCancelScan);

                // The recovery must end within 30 seconds, well short of the 60 it was set to
                // take.
                Assert.Same(recovery, await Task.WhenAny(recovery, Task.Delay(30000)));
                var result = Drives(await recovery);
                // Drive 0 stopped partway and reports fewer sectors than the full run's 468862128;
                // drive 1 was never begun.
                Assert.Equal(TestResultType.ActionRequired, result[0].Status);
                Assert.True(result[0].NumberOfSectors < 468862128);
                Assert.Equal(TestResultType.Unknown, result[1].Status);
                Assert.Equal(0, result[1].PercentageComplete);
            }
        }
    }
}
