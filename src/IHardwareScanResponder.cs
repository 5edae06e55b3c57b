/*
 * Declares the operations a hardware scan responder answers: listing scan items and pre-scan
 * information, running, cancelling and reporting scans, bad-sector recovery, previous results and
 * logs, and creating, editing and deleting scheduled scans. Each operation except the registry
 * change handler takes a ContractRequest, a callback that receives intermediate response text and
 * returns a bool, and a cancellation token, and asynchronously yields a BrokerResponseTask. The
 * registry change handler instead takes an EventReaction and yields an EventResponse.
 */
using Evritra.HardwareScanPlugin.LSCWrapper;
using Evritra.HardwareScanPlugin.Modules;
using Evritra.HardwareScanPlugin.Resources;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.ImController.ImClient;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Utilities.Services.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using static Evritra.Modern.Utilities.Services.Logging.Logger;
using Helper = Evritra.Modern.Utilities.Helper;

namespace Evritra.HardwareScanPlugin
{
    interface IHardwareScanResponder
    {
        string ContractName { get; }

        /// <summary>
        /// The callback lets an implementation hand partial text back while the task is still
        /// running, and the token lets the caller abandon it. Every request-based member below
        /// follows the same pattern.
        /// </summary>
        Task<BrokerResponseTask> GetItemsToScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetPreScanInformation(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetStatus(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        /// <summary>
        /// DoScan and GetFinalDoScanResponse are separate members, so a caller that needs the final
        /// scan response has to request it through its own call.
        /// </summary>
        Task<BrokerResponseTask> DoScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetFinalDoScanResponse(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetContractVersion(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> CancelScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetDevicesRecoverBadSectors(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> RegisterScheduleScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other members, this one has no callback or cancellation token, so it cannot
        /// report progress or be cancelled through this interface.
        /// </summary>
        Task<EventResponse> OnRegistryChangeEventAsync(EventReaction eventDetails);

        Task<BrokerResponseTask> DoRecoverBadSectors(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetPreviousResults(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> GetScanLog(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        /// <summary>
        /// The parameter name differs, but the type and role match the request parameters of the
        /// other members.
        /// </summary>
        Task<BrokerResponseTask> GetNextScans(ContractRequest requestGetNextScans, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> DeleteScheduleScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

        Task<BrokerResponseTask> EditScheduledScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);
    }
}
