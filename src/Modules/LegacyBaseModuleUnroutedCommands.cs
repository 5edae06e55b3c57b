/*
 * Gives LegacyBaseModule the IHardwareScanResponder members that it does not serve, each as an
 * explicit implementation that throws NotSupportedException. The bodies are expression-bodied and
 * not async, so the exception is thrown at the call itself, before any Task exists. A caller that
 * stores the Task without awaiting it still gets the exception at once, not from a faulted task.
 * None of the requests, interim-response callbacks or cancellation tokens passed in is read.
 */
namespace Evritra.HardwareScanPlugin.Modules
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Evritra.Modern.ImController.ImClient.Models;

    /// <summary>
    /// PluginEntry routes only items to scan, pre-scan information and scan to a legacy module;
    /// the other commands of the interface belong to the modern contract.
    /// </summary>
    public abstract partial class LegacyBaseModule
    {
        /// <summary>
        /// Explicit implementations can be reached only through an IHardwareScanResponder
        /// reference, not as public members of the class. A derived class cannot override them; it
        /// can only re-implement the interface.
        /// </summary>
        Task<BrokerResponseTask> IHardwareScanResponder.GetFinalDoScanResponse(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// The contract version is not answered here either, so this call cannot be used to read a
        /// version from a legacy module.
        /// </summary>
        Task<BrokerResponseTask> IHardwareScanResponder.GetContractVersion(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.CancelScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.GetDevicesRecoverBadSectors(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.RegisterScheduleScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// The registry event handler throws the same way, so it produces no EventResponse and no
        /// Task at all.
        /// </summary>
        Task<EventResponse> IHardwareScanResponder.OnRegistryChangeEventAsync(EventReaction eventDetails) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.DoRecoverBadSectors(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.GetPreviousResults(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.GetScanLog(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.GetNextScans(ContractRequest requestGetNextScans, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.DeleteScheduleScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();

        Task<BrokerResponseTask> IHardwareScanResponder.EditScheduledScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken) => throw new NotSupportedException();
    }
}
