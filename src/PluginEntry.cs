/*
 * Hosts the hardware-scan plugin. The constructor configures logging, binds each legacy scan
 * module and the modern contract to command names in a CommandMapper, and then hands that mapper
 * to a PluginEntryWrapper. Incoming app requests and events go straight to the wrapper.
 * HandleAppRequest also logs the raw request and the result, and turns any exception into a null
 * reply. ResponseHelper builds serialized BrokerResponseTask replies that report completion at 100
 * percent and carry a failure code and description taken from a fixed exit-code table.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evritra.HardwareScanPlugin.Modules;
using Evritra.HardwareScanPlugin.Modules.Legacy;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.CoreTypes.Events.Registry;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.ImController.ImClient.Plugin;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin
{
    public class PluginEntry : IPlugin
    {
        /// <summary>
        /// Assigned only at the end of the constructor, after every registration has succeeded; if
        /// any earlier step throws, it stays null for the object's lifetime.
        /// </summary>
        private readonly PluginEntryWrapper _pluginWrapper;
        /// <summary>
        /// Collects handlers keyed by contract name plus command name, and one event handler keyed
        /// by monitor and trigger name, before it is given to the wrapper.
        /// </summary>
        private readonly CommandMapper _commandMapper = new CommandMapper();

        public PluginEntry()
        {
            try
            {
                // Set up first so that the module start messages and any constructor failure are
                // written to the plugin's own log.
                Logger.Setup(new Logger.Configuration
                {
                    LogIdentifier = "Plugin.HardwareScanPlugin",
                    IsEnabled = true,
                    FileSizeRollOverKb = 4096
                });

                #region Legacy

                // Each legacy module answers only three commands: items to scan, pre-scan
                // information and scan.
                var legacyModules = new List<IHardwareScanResponder>
                {
                    new LegacyCPUModule(),
                    new LegacyMemoryModule(),
                    new LegacyMotherboardModule(),
                    new LegacyPCIExpressModule(),
                    new LegacyStorageModule(),
                    new LegacyWirelessModule()
                };

                foreach (var legacyModule in legacyModules)
                {
                    // The cast needs each legacy module to derive from LegacyBaseModule to read
                    // its ModuleId; otherwise it throws, the catch below logs the error, and
                    // neither the remaining modules nor the wrapper get set up.
                    Logger.Log(Logger.LogSeverity.Debug, "Starting Module " + ((LegacyBaseModule)legacyModule).ModuleId + " " + legacyModule.ContractName);
                    _commandMapper.RegisterRequestCommandHandler(legacyModule.ContractName, ContractConstants.Get.CommandNameGetItemsToScan, legacyModule.GetItemsToScan);
                    _commandMapper.RegisterRequestCommandHandler(legacyModule.ContractName, ContractConstants.Get.CommandNameGetPreScanInformation, legacyModule.GetPreScanInformation);
                    _commandMapper.RegisterRequestCommandHandler(legacyModule.ContractName, ContractConstants.Get.CommandNameDoScan, legacyModule.DoScan);

                }
                #endregion Legacy
                #region Modern

                // The modern contract is one shared instance; all fifteen request commands and the
                // registry event below are bound to its methods under its single ContractName.
                IHardwareScanResponder modernModule = BaseContract.Instance;

                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetStatus, modernModule.GetStatus);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetPreScanInformation, modernModule.GetPreScanInformation);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetItemsToScan, modernModule.GetItemsToScan);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameDoScan, modernModule.DoScan);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetFinalDoScanResponse, modernModule.GetFinalDoScanResponse);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetContractVersion, modernModule.GetContractVersion);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameRegisterScheduleScan, modernModule.RegisterScheduleScan);

                // Unlike the request commands, this binds a handler for a registry change
                // notification, keyed by monitor and trigger names rather than by contract name.
                _commandMapper.RegisterEventHandler(
                    RegistryEventConstants.Get.RegistryEventMonitorName,
                    RegistryEventConstants.Get.RegistryEventTriggerName,
                    modernModule.OnRegistryChangeEventAsync);

                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameCancelScan, modernModule.CancelScan);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetDevicesRecoverBadSectors, modernModule.GetDevicesRecoverBadSectors);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameDoRecoverBadSectors, modernModule.DoRecoverBadSectors);

                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetPreviousResults, modernModule.GetPreviousResults);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetScanLog, modernModule.GetScanLog);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameGetNextScans, modernModule.GetNextScans);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameDeleteScheduleScan, modernModule.DeleteScheduleScan);
                _commandMapper.RegisterRequestCommandHandler(modernModule.ContractName, ContractConstants.Get.CommandNameEditScheduledScan, modernModule.EditScheduledScan);

                // Created last, so the wrapper receives a mapper with every handler already
                // registered.
                _pluginWrapper = new PluginEntryWrapper(_commandMapper);
                #endregion Modern
            }
            catch (Exception ex)
            {
                // Logged at Debug severity and swallowed, so construction never fails outward,
                // even when registration stopped partway.
                Logger.Log(Logger.LogSeverity.Debug, "Plugin entry error exception: " + ex.Message);
            }
        }

        public string HandleEvent(string eventReaction)
        {
            // There is no exception handling here, so anything the wrapper throws, or a null
            // wrapper left by a failed constructor, reaches the caller.
            return _pluginWrapper.HandleEvent(eventReaction);
        }

        public string HandleAppRequest(string contractRequestXml, Func<string, bool> responseFunction, WaitHandle cancelEvent)
        {
            // The full request text is logged before dispatch, so every request appears in the log
            // even when handling fails.
            Logger.Log(Logger.LogSeverity.Debug, "Received " + contractRequestXml);
            try
            {
                var response = _pluginWrapper.HandleAppRequest(contractRequestXml, responseFunction, cancelEvent);
                Logger.Log(Logger.LogSeverity.Debug, "[HANDLE_APP_REQUEST] Result: " + response);
                return response;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the exception is swallowed and control
                // falls through to the null return below.
                Logger.Log(Logger.LogSeverity.Error, "Unexpected crash in plugin - Exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Error, "[HANDLE_APP_REQUEST] Plugin is returning a null response");
            return null;
        }
    }

    /// <summary>
    /// Static helpers that build replies; each serialized reply is a BrokerResponseTask marked
    /// complete at 100 percent, so the caller receives it as a finished task.
    /// </summary>
    internal class ResponseHelper
    {

        /// <summary>
        /// Keyed by the integer value of each HardwareScanExitCode member; two members sharing a
        /// value would make this initializer throw when the type is first used. Codes missing from
        /// the table are mapped to Fail by CreateFailureDataFromExitCode.
        /// </summary>
        public static Dictionary<int, string> ExitCodeDictionaryDescription = new Dictionary<int, string>
        {
                { (int)HardwareScanExitCode.Success, "Executed with success" },
                { (int)HardwareScanExitCode.Fail, "Execution failed" },
                { (int)HardwareScanExitCode.NotSupportedMachineModel, "Machine is not a Evritra one" },
                { (int)HardwareScanExitCode.NoSufficientPrivileges, "User has no administrator privileges" },
                { (int)HardwareScanExitCode.AnotherInstanceIsRunning, "Another instance of Evritra Solution Center application is under execution" },
                { (int)HardwareScanExitCode.InvalidParameters, "Invalid parameters" },
                { (int)HardwareScanExitCode.FailedToSaveOutput, "Unable to save output in the specified file" },
                { (int)HardwareScanExitCode.TestExecutionSuccess, "Test execution – Success" },
                { (int)HardwareScanExitCode.TestExecutionFailed, "Test execution – Failed" },
                { (int)HardwareScanExitCode.TestExecutionAlert, "Test execution – Warning" },
                { (int)HardwareScanExitCode.TestExecutionNotSupported, "Test execution – Not Supported" },
                { (int)HardwareScanExitCode.TestExecutionIinvalid, "Test execution – Invalid" },
                { (int)HardwareScanExitCode.TestExecutionAborted, "Test execution – Aborted" },
                { (int)HardwareScanExitCode.SpecifiedModulesNotFound, "Specified modules were not found" },
                { (int)HardwareScanExitCode.SpecifiedDevicesNotFound, "Specified devices were not found" },
                { (int)HardwareScanExitCode.SpecifiedDiagnosticsNotFound, "Specified diagnostics were not found" },
                { (int)HardwareScanExitCode.SpecifiedTestsNotFound, "Specified tests were not found" },
                { (int)HardwareScanExitCode.SpecifiedToolsNotFound, "Specified tools were not found" },
        };

        public static string InvalidContractNameResponse()
        {
            // This reply puts the failure in the task's Error field, while the other builders put
            // it in ContractResponse.FailureData.
            return Serializer.Serialize(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                Error = new FailureData()
                {
                    ResultCode = (int)HardwareScanExitCode.Fail,
                    ResultDescription = "Unable to handle this contract."
                }
            });
        }

        public static string InternalErrorResponse()
        {
            var failureData = new FailureData()
            {
                ResultCode = (int)HardwareScanExitCode.Fail,
                ResultDescription = "Internal error happend on plugin."
            };

            var contractResponse = new ContractResponse
            {
                FailureData = failureData
            };

            return Serializer.Serialize(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = contractResponse
            });
        }

        public static string InternalExceptionResponse(Exception ex)
        {
            // ResultCode is not assigned, so it keeps FailureData's default value; the exception
            // message is wrapped in a message element with newline and carriage-return characters
            // on each side.
            var failureData = new FailureData()
            {
                ResultDescription = string.Format("\n\r<message>{0}</message>\n\r",
                    ex.Message)
            };

            var contractResponse = new ContractResponse
            {
                FailureData = failureData
            };

            return Serializer.Serialize(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = contractResponse
            });
        }

        public static FailureData CreateFailureDataFromExitCode(int exitCode)
        {
            // Unknown codes fall back to Fail, so the lookup below cannot miss; for example, a
            // code with no table entry yields ResultCode equal to Fail and the description
            // "Execution failed".
            exitCode = ExitCodeDictionaryDescription.ContainsKey(exitCode) ? exitCode :
                         (int)HardwareScanExitCode.Fail;
            return new FailureData
            {
                ResultCode = exitCode,
                ResultDescription = ExitCodeDictionaryDescription[exitCode]
            };
        }

        public static string CreateResponseWithExitCode(int exitCode)
        {
            // Wraps the exit-code FailureData in a ContractResponse, so known codes keep their own
            // description and unknown ones become Fail.
            var contractResponse = new ContractResponse()
            {
                FailureData = CreateFailureDataFromExitCode(exitCode)
            };

            return Serializer.Serialize(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = contractResponse
            });
        }
    }
}
