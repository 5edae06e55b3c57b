/*
 * Checks the plugin's answers on the main contract that need no scan: its contract version and its
 * scan status on a new Host.
 */
using Evritra.HardwareScanPlugin.Utils;
using Evritra.Modern.Contracts.HardwareScan;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    public class PluginEntryTests
    {
        private readonly Host host = new Host();

        [Fact]
        public void ContractVersionAnswersWithThePluginsOwnVersion()
        {
            var response = host.Request(Host.Modern, ContractConstants.Get.CommandNameGetContractVersion);

            Assert.Equal(ContractConstants.Get.DataTypePluginInfo, response.ContractResponse.Response.DataType);
            // The untyped request above checks only the declared data type; this typed one reads
            // the version itself.
            Assert.Equal(PluginInfoUtils.GetPluginVersion(), host.Request<PluginInfo>(Host.Modern, ContractConstants.Get.CommandNameGetContractVersion).PluginVersion);
        }

        [Fact]
        public void StatusSaysNoScanIsInProgress()
        {
            Assert.False(host.Request<HardwareScanStatusResponse>(Host.Modern, ContractConstants.Get.CommandNameGetStatus).IsScanInProgress);
        }
    }
}
