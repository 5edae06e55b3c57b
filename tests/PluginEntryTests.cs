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
            Assert.Equal(PluginInfoUtils.GetPluginVersion(), host.Data<PluginInfo>(response).PluginVersion);
        }

        [Fact]
        public void StatusSaysNoScanIsInProgress()
        {
            var response = host.Request(Host.Modern, ContractConstants.Get.CommandNameGetStatus);

            Assert.False(host.Data<HardwareScanStatusResponse>(response).IsScanInProgress);
        }
    }
}
