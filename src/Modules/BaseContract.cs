/*
 * Serves a broker's hardware-scan contract: it lists the items that can be scanned, runs scans and
 * bad-sector recovery through the singleton CLIRun runner, reports status and progress, cancels
 * runs, and keeps scheduled scans as XML files. Each interface method deserializes the request
 * parameter, does its work on a thread-pool task and wraps the result in a BrokerResponseTask,
 * while long runs stream intermediate responses through the caller's callback. One static
 * semaphore keeps DoScan, scheduled runs and reads of the final response from overlapping. State
 * shared across calls includes _finalResponse, _currentExecutionCTS, _lastElapsedMilliseconds,
 * SaveScanResult and the category cache. GetItemsToScan fills that cache, and scheduled scans and
 * bad-sector device listing read from it.
 */
using Evritra.HardwareScanPlugin.LSCWrapper;
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser;
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log;
using Evritra.HardwareScanPlugin.Modules.Util;
using Evritra.HardwareScanPlugin.Resources;
using Evritra.HardwareScanPlugin.Services;
using Evritra.HardwareScanPlugin.Utils;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Utilities.Services.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;



namespace Evritra.HardwareScanPlugin.Modules
{
    public class BaseContract : IHardwareScanResponder, IBaseContract
    {
        /// <summary>
        /// Minimum gap in milliseconds between throttled progress messages in RunAllTests and
        /// StartRecoverBadSector. It is also the polling interval of WaitCLIToExit and the pause
        /// RunAllTests takes after the runner returns.
        /// </summary>
        private static int MIN_TIME_BETWEEN_RESPONSES = 2000;
        /// <summary>
        /// Seven days in minutes (7 × 24 × 60 = 10080), used as KeepAliveMinutes on most responses.
        /// </summary>
        private static int DAYS_IN_MINUTES_7 = 10080;
        /// <summary>
        /// 367 days in minutes (367 × 24 × 60 = 528480), used as KeepAliveMinutes on status and
        /// DoScan responses.
        /// </summary>
        private static int DAYS_IN_MINUTES_367 = 528480;

        /// <summary>
        /// Lock object for the lazy creation in Instance.
        /// </summary>
        private static readonly object _padlock = new object();
        private static BaseContract _instance = null;
        /// <summary>
        /// Folder from which RemoveFilesFromLocalAppDataPath deletes four subfolders each time the
        /// singleton is built.
        /// </summary>
        private static readonly string kOldBasePath = @"C:\Windows\System32\config\systemprofile\AppData\Local\Evritra";
        /// <summary>
        /// Root under the common application-data folder for everything this class persists.
        /// </summary>
        private static readonly string kBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "ImController", "SystemPluginData", "ZenneTo");
        /// <summary>
        /// The trailing backslash matters because later code appends file names with + instead of
        /// Path.Combine, for example kResultPath + fileNameCategory.
        /// </summary>
        private static readonly string kResultPath = Path.Combine(kBasePath, @"ScanHistory\");
        /// <summary>
        /// Internal so other code can reach the folder that holds the slot file
        /// scheduleAvailability.xml and one scheduleScan*.xml file per schedule.
        /// </summary>
        internal static readonly string kSchedulePath = Path.Combine(kBasePath, @"ScheduleScan\");
        private static readonly string kFinalDoScanResponsePath = Path.Combine(kBasePath, @"FinalScanResponse\");
        /// <summary>
        /// XML copy of ListCategoryInformation, so that the category data survives a process
        /// restart.
        /// </summary>
        private static readonly string kHardwareResourcesCacheFile = Path.Combine(kBasePath, @"HardwareResourcesCache", "resources.xml");


        /// <summary>
        /// Lazily builds the only instance under _padlock, so concurrent first calls construct it
        /// once. That matters because the constructor touches the registry, deletes folders and
        /// recreates the semaphore.
        /// </summary>
        public static BaseContract Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                        _instance = new BaseContract();

                    return _instance;
                }
            }
        }

        public string ModuleId { get; }
        public string ModuleName { get; }
        public string ContractName { get; }
        /// <summary>
        /// Read from shared contract constants and stamped on nearly every ContractResponse built
        /// here.
        /// </summary>
        public virtual String ContractVersion
        {
            get
            {
                return ContractConstants.Get.ContractVersion;
            }
        }

        /// <summary>
        /// Returns a new empty list on every read.
        /// </summary>
        public virtual List<Message> PreScanMessages
        {
            get { return new List<Message>(); }
        }

        public string ExtendedDescription { get; }
        public string QuickDescription { get; }

        /// <summary>
        /// Holds the seven modules in a fixed order. CategoryForTestGroup returns the first module
        /// whose Key matches a test, and ApplyGetItemsToScan asks the runner for resources in this
        /// same order.
        /// </summary>
        private List<BaseModule> _availableModules { get; set; }
        public object ItemsToScanResponse { get; private set; }
        /// <summary>
        /// Count-one semaphore created in the constructor. DoScan holds it for the whole scan,
        /// GetFinalDoScanResponse holds it only while reading _finalResponse, and a scheduled run
        /// holds it from before it searches for a due schedule until the run finishes.
        /// </summary>
        private static Semaphore _semaphore;
        /// <summary>
        /// Result of the most recent RunAllTests. DoScan clears it before starting; DoScan,
        /// GetFinalDoScanResponse and the scheduled-run logging read it.
        /// </summary>
        private static DoScanResponse _finalResponse;
        private static PluginInfo _pluginInfo;
        /// <summary>
        /// Set true when a scan starts. It is set false when CancelScan cancels a run or when
        /// ApplyGetItemsToScan forcibly stops a runner that would not finish; a scheduled run
        /// writes history files only while it is still true.
        /// </summary>
        public static bool SaveScanResult { get; set; }

        /// <summary>
        /// An empty value tells the RunAllTests responder that the start date of this run has not
        /// been read yet. The first output line then reads it from the diagnostic log and stores
        /// it.
        /// </summary>
        private string _currentScanDate;
        /// <summary>
        /// Registry last-scan date captured when DoScan starts. CancelScan writes it back during a
        /// scan, so the cancelled run's date does not remain as the last one.
        /// </summary>
        private string _lastScanDate;
        private int _testsExecuted;
        private int _totalTestsExecuted;
        /// <summary>
        /// Stopwatch time of the last sent intermediate message. Every throttling lambda shares
        /// this field, and each operation resets it to 0 because its own stopwatch also starts at
        /// 0.
        /// </summary>
        private long _lastElapsedMilliseconds;
        /// <summary>
        /// True only while RunAllTests is in its closing pause and final bookkeeping, so GetStatus
        /// still reports a scan in progress after the runner has already exited.
        /// </summary>
        private bool isFinalizingScan = false;

        private static List<CategoryInformation> _listCategoryInformation = new List<CategoryInformation>();
        /// <summary>
        /// Category cache with write-through to kHardwareResourcesCacheFile. A read of an empty
        /// list retries loading the file, so after a restart the first read restores the data saved
        /// by the last GetItemsToScan. An unreadable file is logged and the empty list is returned.
        /// </summary>
        private static List<CategoryInformation> ListCategoryInformation
        {
            get
            {
                if (_listCategoryInformation.Count == 0 && File.Exists(kHardwareResourcesCacheFile))
                {
                    try
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Reading hardware resources from cache file.");
                        _listCategoryInformation = Serializer.Deserialize<List<CategoryInformation>>(File.ReadAllText(kHardwareResourcesCacheFile));
                    }
                    catch (Exception e)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Couldn't read from hardware resources cache file. Reason: " + e.Message);
                    }
                }
                return _listCategoryInformation;
            }
            set
            {
                // The setter updates memory before it writes the file, so a failed write throws to
                // the caller while the in-memory value has already changed. ApplyGetItemsToScan
                // turns that exception into exit code 1.
                _listCategoryInformation = value;
                var contentForCache = Serializer.Serialize(value);
                Directory.CreateDirectory(Path.GetDirectoryName(kHardwareResourcesCacheFile));
                File.WriteAllText(kHardwareResourcesCacheFile, contentForCache);
            }
        }

        /// <summary>
        /// Replaced at the start of every scan or recovery run, and cancelled by CancelScan. It is
        /// null until the first run, which is the only case where CancelScan answers FAIL.
        /// </summary>
        private static CancellationTokenSource _currentExecutionCTS;

        /// <summary>
        /// Carries one module's name, id and test-group description from CategoryForTestGroup into
        /// the CategoryInformation that ApplyGetItemsToScan builds.
        /// </summary>
        protected class CategoryData
        {
            public string Name { get; set; }
            public string Id { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Private so that Instance is the only way to build the object; it runs once per process
        /// under the singleton lock.
        /// </summary>
        private BaseContract()
        {

            _availableModules = new List<BaseModule>();

            _availableModules.Add(new AudioControllerModule());
            _availableModules.Add(new CPUModule());
            _availableModules.Add(new MemoryModule());
            _availableModules.Add(new MotherboardModule());
            _availableModules.Add(new PCIExpressModule());
            _availableModules.Add(new StorageModule());
            _availableModules.Add(new WirelessModule());

            // Root contract name
            ContractName = "SystemManagement.HardwareScan.General";
            // A static field assigned by the instance constructor, which works only because the
            // singleton constructor runs a single time.
            _semaphore = new Semaphore(1, 1);

            // Plugin Info Creation
            _pluginInfo = new PluginInfo
            {
                LegacyPlugin = false,
                PluginVersion = PluginInfoUtils.GetPluginVersion()
            };


            // Creates the registry values only when they are missing, so values already stored,
            // such as the last scan date, survive a restart.
            if (!RegistryUtils.ExistsHardwareScanPluginRegistry())
            {
                RegistryUtils.CreateRegistryValues();
            }
            // Clears the old data folders before the new schedule folder is ensured.
            RemoveFilesFromLocalAppDataPath();
            // Schedules and their task files are kept in the ScheduleScan folder of the data folder.
            Directory.CreateDirectory(kSchedulePath);
        }

        /// <summary>
        /// Answers synchronously through GetAndReplyStatusInformationAsync and ignores the callback
        /// and the token.
        /// </summary>
        public async Task<BrokerResponseTask> GetStatus(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await GetAndReplyStatusInformationAsync(request);
        }

        /// <summary>
        /// Builds an already-complete status reply. A scan counts as in progress while the runner
        /// reports a running diagnostic, and also during RunAllTests's closing pause when
        /// isFinalizingScan is set.
        /// </summary>
        private Task<BrokerResponseTask> GetAndReplyStatusInformationAsync(ContractRequest request)
        {
            var cliRun = CLIRun.Instance;

            Logger.Log(Logger.LogSeverity.Information, $"[start] Get-Status");

            var isScanInProgress = cliRun.IsDiagRunning || isFinalizingScan;

            var responseBrokerResponseTask = new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = ContractVersion,
                    Response = new ResponseData()
                    {
                        DataType = ContractConstants.Get.DataTypeHardwareScanStatusResponse,
                        Data = Serializer.Serialize(new HardwareScanStatusResponse()
                        {
                            IsScanInProgress = isScanInProgress
                        })
                    }
                },
                KeepAliveMinutes = DAYS_IN_MINUTES_367
            };

            Logger.Log(Logger.LogSeverity.Information, "[End] Get-Status ended with status " + $"{isScanInProgress}");
            return Task.FromResult(responseBrokerResponseTask);
        }


        /// <summary>
        /// Deserializes the request before any task starts, so a malformed parameter throws
        /// straight to the broker. Because the token is passed to Task.Run, a token cancelled
        /// before the task starts makes the await throw a cancellation exception.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetPreScanInformation(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] GetPreScanInformation");

            // The Broker appends "\r\n" to the end of the request body. Removing trailing linebreaks to prevent deserialization errors
            var sanitizedParameter = request.Command.Parameter.TrimLineBreak();

            var preScanRequest = Serializer.Deserialize<PreScanInformationRequest>(sanitizedParameter);

            var applyGetPreScanInformationTask = Task.Run(() => new BrokerResponseTask
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse
                {
                    ContractVersion = ContractVersion,
                    Response = new ResponseData
                    {
                        Data = Serializer.Serialize(ApplyGetPreScanInformation(preScanRequest)),
                        DataType = ContractConstants.Get.DataTypePreScanInformationResponse
                    }
                },
                KeepAliveMinutes = DAYS_IN_MINUTES_7
            }, cancellationToken);

            // Written before the task is awaited, so this "end" entry can appear before the work
            // finishes.
            Logger.Log(Logger.LogSeverity.Information, "[end] GetPreScanInformation");
            return await applyGetPreScanInformationTask;
        }

        /// <summary>
        /// Collects the messages the UI shows before a scan. Each module that owns at least one
        /// requested test (test ModuleName equal to module ModuleId) contributes its
        /// PreScanMessages, then the do-not-use-cpu notice is always added. Example: on battery at
        /// 15% the connect-power warning is added as well; at exactly 20% it is not.
        /// </summary>
        public PreScanInformationResponse ApplyGetPreScanInformation(PreScanInformationRequest informationRequest)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] Get-PreScanInformation");

            List<Message> preScanMessages = new List<Message>();

            foreach (var module in _availableModules)
            {
                // A separate try per module means a module that throws, or a request whose Tests
                // is null, only loses that module's messages; the fixed messages are still added.
                try
                {
                    if (informationRequest.Tests.Any(x => x.ModuleName == module.ModuleId))
                    {
                        preScanMessages.AddRange(module.PreScanMessages);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "[Exception] ApplyGetPreScanInformation - PreScanMessages for each module: " + e.Message);
                    LoggerUtils.LogStackTraceIfDebug(e);
                }
            }

            preScanMessages.Add(new Message()
            {
                Id = "do-not-use-cpu",
                Description = TranslationToken.DO_NOT_USE_CPU,
                Severity = Message.SeverityType.Information
            });

            if (PowerStatusUtils.IsRunningOnBattery && PowerStatusUtils.BatteryChargePercentage < 20)
            {
                Logger.Log(Logger.LogSeverity.Information, "The system is running on low battery!" +
                    $"The remaining battery charge is {PowerStatusUtils.BatteryChargePercentage}%.");
                preScanMessages.Add(new Message()
                {
                    Id = "connect-power",
                    Description = TranslationToken.CONNECT_POWER,
                    Severity = Message.SeverityType.Warning
                });
            }

            var preScanInformationResponse = new PreScanInformationResponse()
            {
                Messages = preScanMessages
            };

            Logger.Log(Logger.LogSeverity.Information, "[end] Get-PreScanInformation");
            return preScanInformationResponse;
        }

        /// <summary>
        /// Turns ApplyGetItemsToScan's pair of exit code and payload into one reply. A nonzero code
        /// becomes FailureData and no Response, while 0 carries the serialized ItemsToScanResponse.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetItemsToScan(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {

            Logger.Log(Logger.LogSeverity.Information, "[start] GetItemsToScan");

            // The Broker appends "\r\n" to the end of the request body. Removing trailing linebreaks to prevent deserialization errors
            var sanitizedParameter = request.Command.Parameter.TrimLineBreak();

            // ApplyGetItemsToScan got pulled out as a standalone method for 2 reasons:
            // - Easier unit testing
            // - We manually bind part of the param and option to this contract in the old world
            var applyGetItemsToScanTask = Task.Run(() =>
            {
                var contractResponse = new ContractResponse
                {
                    ContractVersion = ContractVersion,
                };

                var applyGetItemsToScanResult = ApplyGetItemsToScan(sanitizedParameter, intermediateResponseFunction, cancellationToken);

                if (applyGetItemsToScanResult.Item1 != 0)
                {
                    contractResponse.FailureData = ResponseHelper.CreateFailureDataFromExitCode(applyGetItemsToScanResult.Item1);
                }
                else
                {
                    contractResponse.Response = new ResponseData
                    {
                        // Pass the actual data, which was created during the ApplyGetItemsToScan call
                        Data = applyGetItemsToScanResult.Item2,
                        DataType = ContractConstants.Get.DataTypeItemsToScanResponse
                    };
                }

                var brokerResponseTask = new BrokerResponseTask
                {
                    IsComplete = true,
                    PercentageComplete = 100,
                    ContractResponse = contractResponse,
                    KeepAliveMinutes = DAYS_IN_MINUTES_7
                };

                return brokerResponseTask;
            }, cancellationToken);

            Logger.Log(Logger.LogSeverity.Information, "[end] GetItemsToScan");
            return await applyGetItemsToScanTask;
        }

        /// <summary>
        /// Returns a pair: 0 with the serialized ItemsToScanResponse, or a nonzero code. It waits
        /// for or stops any running diagnostic, asks the runner to list resources for every module,
        /// parses the output per module, filters tests by group and support flag, and rebuilds the
        /// category cache. Any exception yields 1 and an empty payload.
        /// </summary>
        protected Tuple<int, string> ApplyGetItemsToScan(string commandParameter, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            var response = new ItemsToScanResponse
            {
                MapContractName = new List<Evritra.Modern.Contracts.HardwareScan.KeyValuePair>(),
                CategoryInformation = new List<CategoryInformation>()
            };

            try
            {
                Logger.Log(Logger.LogSeverity.Information, "[start] Get-ItemsToScan");

                var runningDiag = new RunningDiagnostic();
                // Resets the shared throttle timestamp so the first keepalive comes 3000 ms after
                // this call's stopwatch starts.
                _lastElapsedMilliseconds = 0;
                var scanRequest = Serializer.Deserialize<ScanAvaliabilityRequest>(commandParameter);
                // Lowercased name of the requested group, used by CategoryForTestGroup as the key
                // "extended" or "quick". Any other value leaves the category description null.
                var testGroup = scanRequest.TestGroup.ToString().Trim().ToLowerInvariant();

                var cliRun = CLIRun.Instance;
                var count = 0;
                // Polls for up to 20 × 500 ms = 10 s. After that it stops the runner, marks the
                // interrupted scan's result as not to be saved, and blocks until the runner
                // reports it has finished.
                while (cliRun.IsDiagRunning)
                {
                    count++;
                    Thread.Sleep(500);
                    if (count >= 20)
                    {
                        SaveScanResult = false;
                        cliRun.StopCli();
                        cliRun.WaitDiagFinish();
                        break;
                    }
                }

                // Requests every module's resources whatever the request contains; the test group
                // only filters the parsed result afterwards.
                var resources = _availableModules.Select(x => x.ModuleId).ToList();
                var runAllListResourcesOutput = new StringBuilder();

                var watcher = Stopwatch.StartNew();

                // Called by the runner for each output line. The line is stored before any early
                // return, so parsing later sees the complete output. The callback's return value
                // is passed back to the runner.
                Func<String, bool> diagnosticListResponder = (output) =>
                {
                    runAllListResourcesOutput.AppendLine(output);

                    if (intermediateResponseFunction == null && runningDiag.State == RunningDiagnostic.RunningState.Null)
                    {
                        return true;
                    }

                    // Communication Performance - In order to save resources on the user´s machine, intermediate 
                    // replies must happen close in time. We set it 3000 ms
                    if (watcher.ElapsedMilliseconds - _lastElapsedMilliseconds >= 3000)
                    {
                        _lastElapsedMilliseconds = watcher.ElapsedMilliseconds;

                        // The keepalive carries an empty ItemsToScanResponse with IsComplete
                        // false, so the caller keeps waiting for the real list.
                        var emptyResponse = new ItemsToScanResponse()
                        {
                            MapContractName = new List<Evritra.Modern.Contracts.HardwareScan.KeyValuePair>(),
                            CategoryInformation = new List<CategoryInformation>()
                        };

                        var contractResponse = new ContractResponse()
                        {
                            ContractVersion = ContractVersion,
                            Response = new ResponseData()
                            {
                                Data = Serializer.Serialize(emptyResponse),
                                DataType = ContractConstants.Get.DataTypeItemsToScanResponse,
                            }
                        };

                        var brokerResponseTask = new BrokerResponseTask()
                        {
                            IsComplete = false,
                            PercentageComplete = 100,
                            ContractResponse = contractResponse,
                            KeepAliveMinutes = DAYS_IN_MINUTES_7
                        };

                        if (intermediateResponseFunction != null)
                        {
                            return intermediateResponseFunction.Invoke(Serializer.Serialize(brokerResponseTask));
                        }
                    }

                    return true;
                };

                // Blocks until listing ends. A nonzero code is returned at once together with
                // serialized failure data, and the category cache is left untouched.
                var runAllListResourcesResultCode = cliRun.RunAllListResources(resources, diagnosticListResponder, cancellationToken);

                if (runAllListResourcesResultCode != 0)
                {
                    return Tuple.Create(
                        runAllListResourcesResultCode,
                        Serializer.Serialize(ResponseHelper.CreateFailureDataFromExitCode(runAllListResourcesResultCode)));
                }

                // Blacklisted tests are removed from the raw text before it is split into
                // per-module chunks; each chunk then becomes one list of devices.
                var allProcessedOutputs = CLIParser.ParseSeparateModules(CLITestFilter.RemoveBlackListedTests(runAllListResourcesOutput.ToString()));

                var parsedOutputs = new List<List<LSCWrapper.Resources>>();

                foreach (var deviceOutput in allProcessedOutputs)
                {
                    parsedOutputs.Add(CLIParser.ParseListDevices(deviceOutput));
                }

                // For each model + processed output, set test status and populate 
                // category for resources
                foreach (var devices in parsedOutputs)
                {
                    // Chooses the category from the unfiltered test lists, before the group filter
                    // below replaces them.
                    var category = CategoryForTestGroup(devices, testGroup);

                    // For each device, replaces its TestList in place with tests that match the
                    // requested group and have Supported equal to "1". It then maps the property
                    // keys (name, index) and values to InfoSummary rows and appends a UDI row with
                    // an empty index.
                    var groups = devices.Select(d =>
                    {
                        d.TestList = d.TestList
                            .Where(t => CheckTestGroup(scanRequest.TestGroup, t))
                            .Where(t => t.Supported == "1")
                            .ToList();

                        var metaInformation = d.Properties
                            .Select(kv => new InfoSummary()
                            {
                                Name = kv.Key.Item1,
                                Index = kv.Key.Item2,
                                Value = kv.Value
                            }).ToList();

                        metaInformation.Add(new InfoSummary()
                        {
                            Name = "UDI",
                            Index = "",
                            Value = d.Udi
                        });

                        var tests = d.TestList.Select(t => new TestInformationSummary()
                        {
                            Id = t.OriginalValue,
                            Name = t.Name,
                            Description = t.Description,
                            groupID = t.DiagnosticId
                        }).ToList();

                        return new Group()
                        {
                            Id = d.Id,
                            Name = d.DisplayName,
                            Udi = d.Udi,
                            MetaInformation = metaInformation,
                            Tests = tests
                        };
                    }).ToList();

                    // A module chunk whose tests match no module Key gives a null category, and
                    // its devices are left out of the response.
                    if (category != null)
                    {
                        var data = new CategoryInformation()
                        {
                            Name = category.Item1.Name,
                            Id = category.Item1.Id,
                            Description = category.Item1.Description,
                            Version = "Version",
                            ImageData = "TDB",
                            Groups = groups
                        };

                        // Pairs the category id with the owning module's ContractName, so the
                        // caller can route later requests for that category.
                        response.MapContractName.Add(new Evritra.Modern.Contracts.HardwareScan.KeyValuePair(category.Item1.Id, category.Item2));
                        response.CategoryInformation.Add(data);
                    }
                }
                // Replaces the cache, and its file, with a copy of this result even when it is
                // empty.
                ListCategoryInformation = new List<CategoryInformation>( response.CategoryInformation);
                Logger.Log(Logger.LogSeverity.Information, "[end] Get-ItemsToScan");

                var serializedResponse = Serializer.Serialize(response);
                return Tuple.Create(0, serializedResponse);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, $"ApplyGetItemsToScan - Exception: {e.Message}");
                // The payload is empty in this case; GetItemsToScan builds failure data from code
                // 1 itself.
                return Tuple.Create(1, string.Empty);
            }
        }

        /// <summary>
        /// Order matters: it stops the runner, waits for it to exit while sending keepalives, marks
        /// the diagnostic type, takes the semaphore, clears the old final response and only then
        /// allows results to be saved. The semaphore is released after the scan task has been
        /// awaited, whatever its outcome.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.DoScan(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            CLIRun.Instance.StopCli();
            // WaitCLIToExit calls the callback without a null check, so a running diagnostic at
            // this point requires a non-null intermediateResponseFunction.
            WaitCLIToExit(intermediateResponseFunction, typeof(DoScanResponse));
            CLIRun.Instance.CurrentDiagnosticType = DiagnosticType.Scan;
            _semaphore.WaitOne();
            ClearFinalResponse();
            SaveScanResult = true;

            Logger.Log(Logger.LogSeverity.Information, "[start] DoScan");

            var sanitizedParameter = request.Command.Parameter.TrimLineBreak();

            var doScanRequest = Serializer.Deserialize<DoScanRequest>(sanitizedParameter);

            // Wraps each DoScanResponse as an incomplete BrokerResponseTask that takes its
            // percentage from the response. It returns false once the request token is cancelled,
            // and true when no callback was given.
            Func<DoScanResponse, bool> responseFunctionWrapper = (doScanResponse) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                var contractResponse = new ContractResponse()
                {
                    ContractVersion = ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = Serializer.Serialize(doScanResponse)
                    }
                };

                var brokerResponseTask = new BrokerResponseTask()
                {
                    IsComplete = false,
                    PercentageComplete = doScanResponse.percentageComplete,
                    ContractResponse = contractResponse,
                    KeepAliveMinutes = DAYS_IN_MINUTES_367
                };

                return intermediateResponseFunction == null || intermediateResponseFunction.Invoke(Serializer.Serialize(brokerResponseTask));
            };


            var applyDoScanTask = Task.Run(() =>
            {
                try
                {
                    // Snapshot that CancelScan restores into the registry.
                    _lastScanDate = RegistryUtils.GetLastScanDate();
                    // Emptied so the first output line of this run records a new start date.
                    _currentScanDate = string.Empty;
                    // Must happen before RunAllTests, which passes this source's token to the
                    // runner and checks it before each intermediate message.
                    CreateCurrentCancellationTokenSource();
                    _lastElapsedMilliseconds = 0;
                    RunAllTests(doScanRequest, responseFunctionWrapper, cancellationToken);

                    // After a run that was not cancelled and recorded a date, the ScanHistory
                    // folder is removed. Both buildPreviousResults and BuildScanLog read that
                    // folder only when no last scan date is stored.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        if (!string.IsNullOrEmpty(RegistryUtils.GetLastScanDate())
                        && Directory.Exists(kResultPath))
                        {
                            Directory.Delete(kResultPath, true);
                        }
                    }

                    var contractResponse = new ContractResponse() { ContractVersion = ContractVersion };
                    // Carries _finalResponse, which RunAllTests set just before returning.
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(_finalResponse), DataType = ContractConstants.Get.DataTypeDoScanResponse };
                    return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_367 };
                }
                catch (TaskCanceledException)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Do-Scan cancelled");
                    var contractResponse = new ContractResponse()
                    {
                        ContractVersion = ContractVersion,
                        Response = new ResponseData() { Data = Serializer.Serialize(new DoScanResponse()), DataType = ContractConstants.Get.DataTypeDoScanResponse }
                    };
                    return new BrokerResponseTask()
                    {
                        IsComplete = false,
                        PercentageComplete = 100,
                        ContractResponse = contractResponse,
                        KeepAliveMinutes = DAYS_IN_MINUTES_367
                    };
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "[Exception] Do-Scan: " + e.Message);
                    LoggerUtils.LogStackTraceIfDebug(e);
                    var contractResponse = new ContractResponse()
                    {
                        ContractVersion = ContractVersion,
                        Response = new ResponseData()
                        {
                            Data = Serializer.Serialize(_finalResponse == null ? new DoScanResponse() : _finalResponse),
                            DataType = ContractConstants.Get.DataTypeDoScanResponse
                        }
                    };
                    return new BrokerResponseTask()
                    {
                        IsComplete = false,
                        PercentageComplete = 100,
                        ContractResponse = contractResponse,
                        KeepAliveMinutes = DAYS_IN_MINUTES_367
                    };
                }
            });

            Logger.Log(Logger.LogSeverity.Information, "[end] DoScan");

            BrokerResponseTask returnValue = null;

            try
            {
                // An exception thrown by the awaited task is logged here and leaves returnValue
                // null, so the semaphore release below still runs.
                returnValue = await applyDoScanTask;
                Logger.Log(Logger.LogSeverity.Information, "[Final Response] Do-Scan: " + Serializer.Serialize(returnValue));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "[Exception] DoScan - Task: " + e.Message);
            }

            _semaphore.Release();
            CLIRun.Instance.CurrentDiagnosticType = DiagnosticType.None;

            Logger.Log(Logger.LogSeverity.Information, "[Final Response] Do-Scan: " + Serializer.Serialize(returnValue));

            return returnValue;
        }

        public static void ClearFinalResponse()
        {
            _finalResponse = null;
        }

        public static void CreateCurrentCancellationTokenSource()
        {
            _currentExecutionCTS = new CancellationTokenSource();
        }

        /// <summary>
        /// Sends keepalives while an earlier diagnostic is still running. The payload is a default
        /// instance of responseMessageType, serialized by closing the generic Serializer.Serialize
        /// over that type through reflection. This requires the type to have a parameterless
        /// constructor and Serializer to have a single public method named Serialize.
        /// </summary>
        public void WaitCLIToExit(Func<String, bool> intermediateResponseFunction, Type responseMessageType)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] WaitCLIToExit");

            var serializeMethodInfo = typeof(Serializer).GetMethod("Serialize")
                .MakeGenericMethod(new[] { responseMessageType });

            var keepAliveResponse = new ContractResponse()
            {
                ContractVersion = ContractVersion,
                Response = new ResponseData()
                {
                    Data = (string)serializeMethodInfo.Invoke(null, new object[] { Activator.CreateInstance(responseMessageType) }),
                }
            };

            var keepAliveBrokerTask = new BrokerResponseTask()
            {
                IsComplete = false,
                PercentageComplete = 0,
                ContractResponse = keepAliveResponse,
                KeepAliveMinutes = DAYS_IN_MINUTES_7
            };
            // There is no time limit: a keepalive goes out every MIN_TIME_BETWEEN_RESPONSES (2000
            // ms) until the runner reports idle.
            while (CLIRun.Instance.IsDiagRunning)
            {
                intermediateResponseFunction.Invoke(Serializer.Serialize(keepAliveBrokerTask));
                Thread.Sleep(MIN_TIME_BETWEEN_RESPONSES);
            }

            Logger.Log(Logger.LogSeverity.Information, "[end] WaitCLIToExit");
        }

        /// <summary>
        /// Runs every requested test and returns the filled DoScanResponse. BuildResultList makes
        /// the result skeleton and BuildTestInfoList the list of runnable tests. The runner's
        /// output lines drive a responder that updates suite and test state, edits the matching
        /// TestResult in place and sends throttled progress. After the runner returns, the method
        /// pauses, sends one last update, settles the overall description and stores the result in
        /// _finalResponse.
        /// </summary>
        public DoScanResponse RunAllTests(DoScanRequest doScanRequest, Func<DoScanResponse, bool> partialResponseFunction, CancellationToken cancellationToken)
        {

            // Progress values 0 and 100 count as worth sending even when nothing changed, but they
            // still have to wait for the time window.
            var kPercentagesToSendIntermediateMessage = new int[] { 0, 100 };

            Logger.Log(Logger.LogSeverity.Information, "[start] RunAllTests");

            var cliRun = CLIRun.Instance;
            var runningDiag = new RunningDiagnostic();
            var runningDiagnosticSuite = new DiagnosticSuite();

            var doScanResponse = new DoScanResponse();

            try
            {
                // Rethrown so that DoScan's handlers build the failure reply.
                doScanResponse.Responses = BuildResultList(doScanRequest, cancellationToken);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Error building result list: {e.Message}");
                throw;
            }
            var testInfos = BuildTestInfoList(doScanResponse);

            var watcher = Stopwatch.StartNew();
            // Group of the most recent matched test. When the suite ends, this group receives the
            // suite's result code.
            GroupResult lastExecutedGroup = null;
            TestResult testResult = new TestResult();

            // Lambda function to be call when diagnostic reports its output
            // Parse it and updates the corresponding progress status
            // Sends the current response through intermediateResponseFunction
            Func<String, bool> diagnosticResponder = (line) =>
            {
                // Runs on the first output line of each run: it parses the latest diagnostic log
                // once for its start date, stores that as the registry last-scan date and copies
                // the UTC start into the response.
                if (string.IsNullOrEmpty(_currentScanDate))
                {
                    var log = new DiagLog();
                    log.ParseLastExecution(false);
                    _currentScanDate = log.RegistryStartDateFormat;
                    RegistryUtils.SetLastScanDate(_currentScanDate);
                    doScanResponse.startDate = log.UtcStartDateAndTime;
                }

                // Each line feeds both trackers: the suite tracker gives module progress and
                // result codes, the test tracker gives the current test id, progress and state.
                runningDiagnosticSuite.update(CLIParser.ParseLine<string>(line));
                runningDiag.update(CLIParser.ParseLine<string>(line));
                doScanResponse.finalResultCode = runningDiagnosticSuite.FinalResultCode;

                // With no callback and no running test, the suite state above is still updated,
                // but matching and result editing are skipped.
                if (partialResponseFunction == null && runningDiag.State == RunningDiagnostic.RunningState.Null)
                {
                    return true;
                }

                var currentTest = runningDiag.TestId;

                // A new suite starts with an empty result code, and forcing "-1" stops this line
                // from being matched to a test of the previous suite.
                if (line.Contains("BeginDiagSuite"))
                {
                    runningDiagnosticSuite.ResultCode = "";
                    currentTest = "-1";
                }

                // Matches by test id and by the suite name lowercased against ModuleName. Ended
                // tests are removed from testInfos, so a repeated id is not matched again.
                var testInfo = testInfos.FirstOrDefault(x => x.Id == currentTest
                                            && x.ModuleName == runningDiagnosticSuite.Name.ToLowerInvariant());
                TestInformation testInfoCopy = new TestInformation();

                if (testInfo != null)
                {
                    testInfoCopy = testInfo.ShallowCopy();
                }
                else
                {
                    // "-1" is the marker for "no test", checked below before any result is edited.
                    testInfoCopy.Id = "-1";
                }

                try
                {
                    // Assigns a group's result code only once: the suite must have ended with a
                    // code, and the last group must not have one yet. AnyFailedTest "001" marks
                    // the group as passed. Any other value marks both the group and the whole scan
                    // as failed, and an earlier failure is never overwritten, because success is
                    // only written into an empty overall description.
                    if (runningDiagnosticSuite.State == DiagnosticSuite.RunningState.Ended &&
                        lastExecutedGroup != null &&
                        String.IsNullOrEmpty(lastExecutedGroup.ResultCode) &&
                        !string.IsNullOrEmpty(runningDiagnosticSuite.ResultCode))
                    {
                        lastExecutedGroup.ResultCode = runningDiagnosticSuite.ResultCode;

                        if (runningDiagnosticSuite.AnyFailedTest != null && runningDiagnosticSuite.AnyFailedTest.Equals("001"))
                        {
                            lastExecutedGroup.ResultDescription = TranslationToken.GROUP_RESULT_SUCCESS;

                            if (doScanResponse.resultDescription == null && doScanResponse.resultDescription != TranslationToken.FINAL_RESULT_CODE_FAIL)
                            {
                                doScanResponse.resultDescription = TranslationToken.FINAL_RESULT_CODE_SUCCESS;
                            }
                        }
                        else
                        {
                            doScanResponse.resultDescription = TranslationToken.FINAL_RESULT_CODE_FAIL;
                            lastExecutedGroup.ResultDescription = TranslationToken.GROUP_RESULT_FAIL;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "[Exception] Result Description: " + ex.Message);
                }

                // Finds the module's ScanResponse through its first group's ModuleName, so each
                // ScanResponse needs at least one group. Module progress follows the suite's
                // progress.
                var moduleResult = doScanResponse.Responses.FirstOrDefault(x => x.GroupResults.ElementAt(0).ModuleName == runningDiagnosticSuite.Name.ToLowerInvariant());
                if (moduleResult != null)
                {
                    moduleResult.PercentageComplete = runningDiagnosticSuite.Progress;
                }

                // Only if testId is not -1, that means test happened
                if (testInfoCopy.Id != "-1" && moduleResult != null)
                {
                    // Takes the test's percentage and state from the test tracker, and the elapsed
                    // time from the scan-wide stopwatch.
                    testResult = CreateTestResult(testInfoCopy, runningDiag, watcher);

                    var groupResult = moduleResult.GroupResults.FirstOrDefault(x => x.Id == testInfoCopy.GroupId);
                    // Stored result ids are full original values; GetIdByOrginalValue takes their
                    // fourth field to compare with the parsed test id, and throws if an id does
                    // not split into six parts.
                    var testResultEdit = groupResult.TestResults.FirstOrDefault(x => GetIdByOrginalValue(x.Id) == testInfoCopy.Id);

                    // We cand compare the whole class objects, these properties will never change
                    var isPercentageChanged = !(testResultEdit.PercentageComplete == testResult.PercentageComplete);
                    var isResultChanged = !(testResultEdit.Result == testResult.Result);

                    // Change the reference contents with the contents of the of the new testResult
                    testResultEdit.Description = testResult.Description;
                    testResultEdit.EllappsedMilliseconds = testResult.EllappsedMilliseconds;
                    testResultEdit.Id = testResult.Id;
                    testResultEdit.ModuleName = testResult.ModuleName;
                    testResultEdit.PercentageComplete = testResult.PercentageComplete;
                    testResultEdit.Result = testResult.Result;

                    lastExecutedGroup = groupResult;

                    // Test has ended
                    if (runningDiag.State == RunningDiagnostic.RunningState.Ended)
                    {
                        var testToDelete = testInfos.FirstOrDefault(x => x.Id == testInfo.Id);
                        testInfos.Remove(testToDelete);
                        runningDiag.TestId = "-1";

                        _totalTestsExecuted++;
                        _testsExecuted = _totalTestsExecuted;
                    }


                    // Communication Performance - In order to save resources on the user´s machine, intermediate 
                    // replies must happen close in time.
                    var isNewTimeFrame = watcher.ElapsedMilliseconds - _lastElapsedMilliseconds >= MIN_TIME_BETWEEN_RESPONSES;

                    // But we dont want to miss some extreme cases
                    // - Maybe the contract is waiting for 0% (initial status of test)\
                    // - Maybe the contracts is waiting for 100% (a test has just end)
                    var isKeyPercentageMessage = kPercentagesToSendIntermediateMessage.Contains(testResult.PercentageComplete);

                    if ((isPercentageChanged || isResultChanged || isKeyPercentageMessage) && isNewTimeFrame)
                    {
                        _lastElapsedMilliseconds = watcher.ElapsedMilliseconds;
                        {
                            // After CancelScan has cancelled the execution source, no further
                            // progress is sent, although output lines are still processed.
                            if (!_currentExecutionCTS.Token.IsCancellationRequested)
                            {
                                partialResponseFunction?.Invoke(doScanResponse);
                            }
                        }
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Information, $"[RunAllTests.diagnosticResponder] Intermediate message skipped! " +
                        $@"isPercentageChanged: {isPercentageChanged}, isResultChanged: {isResultChanged}, isNewTimeFrame: {isNewTimeFrame}, " +
                        $"isKeyPercentageMessage: {isKeyPercentageMessage}\ndoScanResponse: {Serializer.Serialize(doScanResponse)}");
                    }
                    _testsExecuted = _totalTestsExecuted;
                }
                return true;
            };

            // One argument set per test still in testInfos, in list order, with the group id
            // passed as the resource. Tests that BuildTestInfoList marked as not run are not
            // included.
            var listDependenciesArguments = new List<Arguments>();

            foreach (var info in testInfos)
            {
                Arguments arguments = new Arguments()
                {
                    ModuleName = info.ModuleName,
                    Resource = info.GroupId,
                    DiagnosticId = info.DiagnosticId,
                    ShortName = info.ShortParameter
                };
                listDependenciesArguments.Add(arguments);
            }

            // Blocks until all diagnostics finish or either token is cancelled.
            cliRun.RunAllDiagnostics(listDependenciesArguments, diagnosticResponder, cancellationToken, _currentExecutionCTS.Token);

            // Wait for RunningDiagnostic to update the last diagLog
            isFinalizingScan = true;
            try
            {
                Thread.Sleep(MIN_TIME_BETWEEN_RESPONSES);

                // Get final response with date and with OverrallResultCode
                partialResponseFunction?.Invoke(doScanResponse);
                _testsExecuted++;

                watcher.Stop();

                // Fallback for when no suite end set a description: any Failed test anywhere makes
                // the scan FAIL, otherwise it is SUCCESS.
                if (doScanResponse.resultDescription == null)
                {
                    // Loops into after do action method to know whether the output should be pass or failed
                    if (doScanResponse.Responses
                                          .Exists(x => x.GroupResults
                                              .Exists(y => y.TestResults
                                                  .Exists(t => t.Result == TestResultType.Failed))))
                    {
                        doScanResponse.resultDescription = TranslationToken.FINAL_RESULT_CODE_FAIL;
                    }
                    else
                    {
                        doScanResponse.resultDescription = TranslationToken.FINAL_RESULT_CODE_SUCCESS;
                    }
                }

                doScanResponse.percentageComplete = 100;
                // Published for DoScan, GetFinalDoScanResponse and the scheduled-run logging.
                _finalResponse = doScanResponse;

                Logger.Log(Logger.LogSeverity.Information, "[Final Response] RunAllTests: " + Serializer.Serialize(doScanResponse));
                Logger.Log(Logger.LogSeverity.Information, "[end] RunAllTests");
                return doScanResponse;
            }
            finally
            {
                isFinalizingScan = false;
            }
        }

        /// <summary>
        /// Builds the list of runnable tests from groups that do not yet have a ResultCode; groups
        /// filled in as N/A by BuildResultList already have one. A test whose id FromLSCOutputLine
        /// cannot parse is marked NotRun at 100% with 0 ms and is left out. Each returned entry
        /// gets its GroupId and ModuleName from the result it came from.
        /// </summary>
        private List<TestInformation> BuildTestInfoList(DoScanResponse doScanResponse)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] BuildTestInfoList");

            // List of tests and their corresponding groupIds
            var testsInfos = new List<Tuple<String, TestResult>>();

            // For each group in the Do Scan request
            foreach (GroupResult groupResult in doScanResponse.Responses
                                                              .SelectMany(x => x.GroupResults)
                                                              .Where(y => y.ResultCode == null)
                                                              )
            {
                foreach (TestResult test in groupResult.TestResults)
                {
                    //when an incorrect Id of a diagnostic is sent, skip the execution of all the tests for that diagnostic:
                    if (TestInformation.FromLSCOutputLine(test.Id) == null)
                    {
                        test.PercentageComplete = 100;
                        test.EllappsedMilliseconds = 0;
                        test.Result = TestResultType.NotRun;
                        _testsExecuted++;
                    }
                    else
                    {
                        // Keeps the group id with the test, because TestResult itself does not
                        // carry it.
                        testsInfos.Add(new Tuple<String, TestResult>(groupResult.Id, test));
                    }
                }
            }

            var testInfos = new List<TestInformation>();
            foreach (var testInfo in testsInfos)
            {
                // Parsed a second time here; the first pass above only decided whether the id was
                // valid.
                TestInformation info = TestInformation.FromLSCOutputLine(testInfo.Item2.Id);
                if (info != null)
                {
                    info.GroupId = testInfo.Item1;
                    info.ModuleName = testInfo.Item2.ModuleName;
                    testInfos.Add(info);
                }
            }
            Logger.Log(Logger.LogSeverity.Information, "[end] BuildTestInfoList");
            return testInfos;
        }

        /// <summary>
        /// Makes one ScanResponse per ScanRequest, grouping tests by GroupId. Example: a group
        /// "disk_0" gets empty results that the run later fills, while "disk 0" contains a space,
        /// fails the pattern and gets N/A results at 100%. Any exception, including the up-front
        /// cancellation check, is logged and replaced by a new plain Exception.
        /// </summary>
        private List<ScanResponse> BuildResultList(DoScanRequest doScanRequest, CancellationToken cancellationToken)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] BuildResultList");

            List<ScanResponse> finalList = new List<ScanResponse>();

            List<GroupResult> groupResults = new List<GroupResult>();
            List<TestResult> testResults = new List<TestResult>();

            try
            {
                if (cancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();

                // For each request in Do Scan
                foreach (ScanRequest scanRequest in doScanRequest.Requests)
                {
                    // The two buffer lists are reused and cleared for each request and group;
                    // every result is given its own copy through new List, so clearing does not
                    // affect results already built.
                    groupResults.Clear();
                    foreach (var group in scanRequest.Tests.GroupBy(t => t.GroupId).Where(l => l.Count() > 0))
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(group.ElementAt(0).GroupId, @"^[a-zA-Z0-9_-]+$"))
                        {
                            testResults.Clear();

                            foreach (var test in group)
                            {
                                testResults.Add(new TestResult()
                                {
                                    Result = TestResultType.NotRun,
                                    Description = TranslationToken.TEST_RESULT_NA,
                                    EllappsedMilliseconds = 0,
                                    Id = test.Id,
                                    PercentageComplete = 100,
                                });
                                _testsExecuted++;
                            }

                            groupResults.Add(new GroupResult
                            {
                                Id = group.ElementAt(0).GroupId,
                                ResultCode = TranslationToken.TEST_RESULT_NA,
                                ResultDescription = TranslationToken.TEST_RESULT_NA,
                                TestResults = new List<TestResult>(testResults)
                            });
                        }
                        else
                        {
                            testResults.Clear();
                            foreach (TestRequest idTest in group)
                            {
                                testResults.Add(new TestResult
                                {
                                    Id = idTest.Id,
                                    ModuleName = idTest.ModuleName,
                                });
                                _testsExecuted++;
                            }

                            groupResults.Add(new GroupResult
                            {
                                Id = group.ElementAt(0).GroupId,
                                TestResults = new List<TestResult>(testResults),
                                ModuleName = testResults.ElementAt(0).ModuleName
                            });
                        }
                    }

                    ScanResponse scanResponse = new ScanResponse()
                    {
                        CurrentLoop = 1,
                        GroupResults = new List<GroupResult>(groupResults)
                    };
                    finalList.Add(scanResponse);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "[Exception] Error building ScanResponse list: " + ex.Message);
                throw new Exception();
            }

            Logger.Log(Logger.LogSeverity.Information, "[end] BuildResultList");
            return finalList;
        }

        /// <summary>
        /// Sends a recovery update only when at least 20000 ms have passed since
        /// lastSentElapsedMilliseconds, and records the time in the shared field. Example: elapsed
        /// 45000 with last 24000 gives 21000, so the update is sent.
        /// </summary>
        private void HandlerTimer(Func<DoRecoverBadSectorsResponse, bool> partialResponseFunction, DoRecoverBadSectorsResponse doRecoverBadSectorsResponse, long elapsedMilliseconds, long lastSentElapsedMilliseconds)
        {
            if (elapsedMilliseconds - lastSentElapsedMilliseconds >= 20000)
            {
                _lastElapsedMilliseconds = elapsedMilliseconds;
                if (partialResponseFunction != null)
                {
                    partialResponseFunction.Invoke(doRecoverBadSectorsResponse);
                }
            }
        }

        /// <summary>
        /// Same 20-second gate as the overload above, for scan responses.
        /// </summary>
        private void HandlerTimer(Func<DoScanResponse, bool> partialResponseFunction, DoScanResponse doScanResponse, long elapsedMilliseconds, long lastSentElapsedMilliseconds)
        {
            if (elapsedMilliseconds - lastSentElapsedMilliseconds >= 20000)
            {
                _lastElapsedMilliseconds = elapsedMilliseconds;
                if (partialResponseFunction != null)
                {
                    partialResponseFunction.Invoke(doScanResponse);
                }
            }
        }

        /// <summary>
        /// Sends "." keepalives every 500 ms while a diagnostic runs, then reads _finalResponse
        /// under the semaphore, so it waits for a DoScan that is still holding it. The callback
        /// must be non-null while the runner is busy. If no scan has finished since the last clear,
        /// the payload is a serialized null.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetFinalDoScanResponse(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] GetFinalDoScanResponse");

            var applyGetFinalDoScanTask = Task.Run(() =>
            {
                while (CLIRun.Instance.IsDiagRunning)
                {
                    var doScanResponse = new ContractResponse()
                    {
                        ContractVersion = ContractVersion,
                        Response = new ResponseData()
                        {
                            Data = Serializer.Serialize("."),
                            DataType = ContractConstants.Get.DataTypeFinalDoScanResponse
                        }
                    };

                    var doScanBrokerTask = new BrokerResponseTask()
                    {
                        IsComplete = false,
                        PercentageComplete = 0,
                        ContractResponse = doScanResponse,
                        KeepAliveMinutes = DAYS_IN_MINUTES_7
                    };
                    intermediateResponseFunction.Invoke(Serializer.Serialize(doScanBrokerTask));
                    Thread.Sleep(500);
                }

                _semaphore.WaitOne();
                var contractResponse = new ContractResponse() { ContractVersion = ContractVersion };
                contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(_finalResponse), DataType = ContractConstants.Get.DataTypeDoScanResponse };
                _semaphore.Release();
                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            });
            Logger.Log(Logger.LogSeverity.Information, "[end] GetFinalDoScanResponse");
            return await applyGetFinalDoScanTask;
        }

        /// <summary>
        /// Despite its name, the payload is the plugin info built in the constructor, not the
        /// contract version string.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetContractVersion(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var contractResponse = new ContractResponse { ContractVersion = ContractVersion };
                contractResponse.Response = new ResponseData { Data = Serializer.Serialize(_pluginInfo), DataType = ContractConstants.Get.DataTypePluginInfo };
                return new BrokerResponseTask { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            }, cancellationToken);
        }

        /// <summary>
        /// Restores the pre-scan registry date only when a scan is the current diagnostic type,
        /// then stops the runner. The reply is "OK" whenever any execution source exists (none is
        /// ever reset to null), and "FAIL" only before the first run.
        /// </summary>
        public async Task<BrokerResponseTask> CancelScan(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                // Set again in case that a new user has changed it
                if (CLIRun.Instance.CurrentDiagnosticType == DiagnosticType.Scan)
                {
                    RegistryUtils.SetLastScanDate(_lastScanDate);
                }
                var exitCode = CLIRun.Instance.StopCli();
                Logger.Log(Logger.LogSeverity.Information, @"BaseContract.cs: finished Stop for " + CLIRun.Instance.CurrentDiagnosticType.ToString() + " with code " + exitCode);
                var contractResponse = new ContractResponse() { ContractVersion = ContractVersion };
                var cancelScan = new CancelScanResponse();

                if (_currentExecutionCTS != null)
                {
                    cancelScan.CancelStatus = "OK";
                    SaveScanResult = false;
                    // Cancelling this source stops RunAllTests from sending progress; the token
                    // has also been passed to the runner.
                    _currentExecutionCTS.Cancel();
                }
                else
                {
                    cancelScan.CancelStatus = "FAIL";
                }
                contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(cancelScan), DataType = ContractConstants.Get.DataTypeCancelScanResponse };

                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            }, cancellationToken);
        }

        /// <summary>
        /// Wraps ApplyGetDevicesRecoverBadSectors in the same way GetItemsToScan wraps its helper:
        /// a nonzero code becomes FailureData, otherwise the payload is returned.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetDevicesRecoverBadSectors(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var contractResponse = new ContractResponse() { ContractVersion = ContractVersion };

                var brokerResponseTask = new BrokerResponseTask()
                {
                    IsComplete = true,
                    PercentageComplete = 100,
                    KeepAliveMinutes = DAYS_IN_MINUTES_7
                };

                var applyGetDevicesRecoverBadSectorsResult = ApplyGetDevicesRecoverBadSectors(intermediateResponseFunction, cancellationToken);

                if (applyGetDevicesRecoverBadSectorsResult.Item1 != 0)
                {
                    contractResponse.FailureData = ResponseHelper.CreateFailureDataFromExitCode(applyGetDevicesRecoverBadSectorsResult.Item1);
                }
                else
                {
                    contractResponse.Response = new ResponseData()
                    {
                        // Pass the actual data, which was created during the ApplyGetDevicesRecoverBadSectors call
                        Data = applyGetDevicesRecoverBadSectorsResult.Item2,
                        DataType = ContractConstants.Get.DataTypeItemsToScanResponse
                    };
                }

                brokerResponseTask.ContractResponse = contractResponse;

                return brokerResponseTask;
            }, cancellationToken);
        }

        //========================= SCHEDULE SCAN ==================================

        async Task<BrokerResponseTask> IHardwareScanResponder.RegisterScheduleScan(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var scheduleScan = Serializer.Deserialize<ScheduleScanRequest>(request.Command.Parameter.TrimLineBreak());
                // A false result is reported as COLLISION, and that also covers scheduler
                // registration failures and exceptions, not only time clashes.
                if (ScheduleNewScan(scheduleScan))
                {
                    ContractResponse contractResponse = new ContractResponse();
                    ScheduleScanResponse scheduleScanResponse = new ScheduleScanResponse() { Status = "OK" };
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(scheduleScanResponse), DataType = ContractConstants.Get.DataTypeScanScheduleResponse };
                    // for the html version, the dataType is string since a special case with litejson.js
                    contractResponse.Response.DataType = "string";
                    return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
                }
                else
                {
                    ContractResponse contractResponse = new ContractResponse();
                    ScheduleScanResponse scheduleScanResponse = new ScheduleScanResponse() { Status = "COLLISION" };
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(scheduleScanResponse), DataType = ContractConstants.Get.DataTypeScanScheduleResponse };
                    // for the html version, the dataType is string since a special case with litejson.js
                    contractResponse.Response.DataType = "string";
                    return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
                }
            });
        }

        /// <summary>
        /// Stores a new schedule, or replaces the one with taskID when editing. A clash with
        /// another schedule returns false. Otherwise it picks the first free slot, registers the
        /// scheduler task under that slot number, marks the slot taken and writes the request to a
        /// new scheduleScan*.xml file. Any exception is logged and returns false.
        /// </summary>
        private bool ScheduleNewScan(ScheduleScanRequest scheduleScan, int? taskID = null)
        {
            if (CheckScanCollision(scheduleScan, taskID))
            {
                return false;
            }

            try
            {
                // The old schedule is removed before a slot is chosen, so an edit can reuse its
                // own slot. CheckScanCollision has already skipped that task id.
                if (taskID != null)
                {
                    // Performing an edit operation
                    // Remove the existing schedule and
                    // create a new schedule
                    ScheduleScanDelete scheduleScanDelete = new ScheduleScanDelete();
                    scheduleScanDelete.TaskID = taskID.Value;
                    DeleteScheduleScanFiles(scheduleScanDelete);
                }
                string scheduleAvailabilityFile = "scheduleAvailability.xml";

                XmlSerializer x = new XmlSerializer(typeof(ScheduleScanSlots));

                // Create the schedule slot file
                if (!File.Exists(kSchedulePath + scheduleAvailabilityFile))
                {
                    ScheduleScanSlots sss = new ScheduleScanSlots();
                    sss.slotAvailability = new bool[sss.numberOfSlots];
                    using (StreamWriter writer = new StreamWriter(kSchedulePath + scheduleAvailabilityFile))
                    {
                        x.Serialize(writer, sss);
                    }
                }

                // Read schedule slots and create new schedule
                ScheduleScanSlots sssRead = new ScheduleScanSlots();
                // TaskID is one more than the index of the first free slot. Example: [true, true,
                // false, …] gives TaskID 3. When every slot is taken it ends at numberOfSlots + 1,
                // and the slot write below throws and leads to false.
                int TaskID = 1;
                using (StreamReader reader = new StreamReader(kSchedulePath + scheduleAvailabilityFile))
                {
                    sssRead = (ScheduleScanSlots)x.Deserialize(reader);
                    foreach (var f in sssRead.slotAvailability)
                    {
                        if (f == false)
                        {
                            break;
                        }
                        else
                        {
                            TaskID++;
                        }
                    }
                }
                // The scheduler task is registered before the slot file is rewritten, so the slot
                // is only marked as taken once registration has succeeded.
                if (CLIRun.Instance.RunTaskSchedulerFromXML(scheduleScan, TaskID).Item1 != 0)
                {
                    return false;
                }

                sssRead.slotAvailability[TaskID - 1] = true;
                using (StreamWriter writer = new StreamWriter(kSchedulePath + scheduleAvailabilityFile))
                {
                    x.Serialize(writer, sssRead);
                }

                // Save the schedule
                XmlSerializer xSchedule = new XmlSerializer(typeof(ScheduleScanRequest));
                DateTime localDate = DateTime.Now;
                string format = "yyyy-MM-dd_hh-mm-ss";
                // Every schedule file name starts with "scheduleScan", which is the pattern that
                // the collision, due-run, listing and delete code all search for.
                String fileName = "scheduleScan" + localDate.ToString(format) + ".xml";
                scheduleScan.TaskID = TaskID;
                // The current category cache is embedded in the saved request.
                scheduleScan.ScanRequest.CategoryInformation = ListCategoryInformation;
                using (StreamWriter writer = new StreamWriter(kSchedulePath + fileName))
                {
                    xSchedule.Serialize(writer, scheduleScan);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "[Exception] ScheduleNewScan: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads two "HH:mm" strings and tells whether they lie at most interval minutes apart on
        /// the same clock day. Example: "10:05" and "10:14" differ by 9, so true; "23:58" and
        /// "00:03" differ by 1435, so false. Malformed input throws.
        /// </summary>
        private bool TimeDifferenceCalculator(string schTime1, string schTime2, int interval)
        {
            string[] timeParams1 = schTime1.Split(':');
            string[] timeParams2 = schTime2.Split(':');

            TimeSpan ts1 = new TimeSpan(Int32.Parse(timeParams1[0]), Int32.Parse(timeParams1[1]), 0);
            TimeSpan ts2 = new TimeSpan(Int32.Parse(timeParams2[0]), Int32.Parse(timeParams2[1]), 0);


            if (Math.Abs((ts1 - ts2).TotalMinutes) <= interval)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the request would fire within 10 minutes of a saved schedule, the
        /// schedule being edited excepted. A Daily schedule on either side always collides. Other
        /// pairs are ordered by the enum's numeric value, and the nested cases handle the smaller
        /// one being None with None, Weekly or Monthly, and Weekly with Weekly or Monthly. Dates
        /// are "MM/dd/yyyy": field 2 is the year, 0 the month, 1 the day.
        /// </summary>
        private bool CheckScanCollision(ScheduleScanRequest request, int? taskID = null)
        {
            DirectoryInfo d = new DirectoryInfo(kSchedulePath);
            FileInfo[] Files = d.GetFiles("scheduleScan*");

            XmlSerializer x = new XmlSerializer(typeof(ScheduleScanRequest));
            ScheduleScanRequest tempSched = null;
            foreach (FileInfo file in Files)
            {
                using (StreamReader reader = new StreamReader(kSchedulePath + file.Name))
                {
                    tempSched = (ScheduleScanRequest)x.Deserialize(reader);
                    if (taskID != null && taskID == tempSched.TaskID)
                    {
                        continue;
                    }

                    if (TimeDifferenceCalculator(tempSched.ScheduleTime, request.ScheduleTime, 10))
                    {
                        if (tempSched.ScheduleFrequency == Modern.Contracts.HardwareScan.ScanFrequency.Daily || request.ScheduleFrequency == Modern.Contracts.HardwareScan.ScanFrequency.Daily)
                        {
                            return true;
                        }

                        ScheduleScanRequest tmpScanReqSmaller = null;
                        ScheduleScanRequest tmpScanReqLarger = null;
                        if (tempSched.ScheduleFrequency < request.ScheduleFrequency)
                        {
                            tmpScanReqSmaller = tempSched;
                            tmpScanReqLarger = request;
                        }
                        else
                        {
                            tmpScanReqSmaller = request;
                            tmpScanReqLarger = tempSched;
                        }


                        switch (tmpScanReqSmaller.ScheduleFrequency)
                        {
                            case ScanFrequency.None:
                                switch (tmpScanReqLarger.ScheduleFrequency)
                                {
                                    case ScanFrequency.None:
                                        // Two one-off schedules collide only when their date
                                        // strings are identical.
                                        if (tmpScanReqSmaller.ScheduleDate[0] == tmpScanReqLarger.ScheduleDate[0])
                                        {
                                            return true;
                                        }
                                        break;
                                    case ScanFrequency.Weekly:
                                        string[] dateSmaller = tmpScanReqSmaller.ScheduleDate[0].Split('/');
                                        DateTime dateSchedSmaller = new DateTime(Int32.Parse(dateSmaller[2]), Int32.Parse(dateSmaller[0]), Int32.Parse(dateSmaller[1]));
                                        string[] dateLarger = tmpScanReqLarger.ScheduleDate[0].Split('/');
                                        DateTime dateSchedLarger = new DateTime(Int32.Parse(dateLarger[2]), Int32.Parse(dateLarger[0]), Int32.Parse(dateLarger[1]));

                                        // A one-off date collides with a weekly schedule when it
                                        // falls on or after that schedule's start date and on the
                                        // same weekday.
                                        if ((dateSchedSmaller >= dateSchedLarger) && (dateSchedSmaller.DayOfWeek == dateSchedLarger.DayOfWeek))
                                        {
                                            return true;
                                        }
                                        break;
                                    case ScanFrequency.Monthly:
                                        // Only the day-of-month fields are compared. Example:
                                        // "05/17/yyyy" and "08/17/yyyy" give "17" and "17", so
                                        // they collide.
                                        if (tmpScanReqSmaller.ScheduleDate[0].Split('/')[1] == tmpScanReqLarger.ScheduleDate[0].Split('/')[1])
                                        {
                                            return true;
                                        }
                                        break;
                                }
                                break;
                            case ScanFrequency.Weekly:
                                switch (tmpScanReqLarger.ScheduleFrequency)
                                {
                                    case ScanFrequency.Weekly:
                                        string[] dateSmaller1 = tmpScanReqSmaller.ScheduleDate[0].Split('/');
                                        DateTime dateSchedSmaller1 = new DateTime(Int32.Parse(dateSmaller1[2]), Int32.Parse(dateSmaller1[0]), Int32.Parse(dateSmaller1[1]));
                                        string[] dateLarger1 = tmpScanReqLarger.ScheduleDate[0].Split('/');
                                        DateTime dateSchedLarger1 = new DateTime(Int32.Parse(dateLarger1[2]), Int32.Parse(dateLarger1[0]), Int32.Parse(dateLarger1[1]));
                                        // Two weekly schedules conflict on the same weekday once
                                        // the later start date is reached, whichever that is.
                                        if (dateSchedSmaller1.DayOfWeek == dateSchedLarger1.DayOfWeek)
                                        {
                                            return true;
                                        }
                                        break;
                                    case ScanFrequency.Monthly:
                                        if (tmpScanReqSmaller.ScheduleDate[0].Split('/')[1] == tmpScanReqLarger.ScheduleDate[0].Split('/')[1])
                                        {
                                            return true;
                                        }
                                        break;
                                }
                                break;
                            case ScanFrequency.Monthly:
                                if (tmpScanReqSmaller.ScheduleDate[0].Split('/')[1] == tmpScanReqLarger.ScheduleDate[0].Split('/')[1])
                                {
                                    return true;
                                }
                                break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a saved schedule is due at the given "HH:mm" time and "MM/dd/yyyy" date.
        /// The time must be within 10 minutes. Then a one-off needs the same date string, a Daily
        /// schedule always matches, a Weekly one needs the same weekday, and a Monthly one needs
        /// the same day field. Example: a monthly schedule whose day field is 17 matches any date
        /// with 17 in the middle.
        /// </summary>
        private bool CheckScanRequest(ScheduleScanRequest request, string time, string date)
        {
            if (!(TimeDifferenceCalculator(request.ScheduleTime, time, 10)))
            {
                return false;
            }

            switch (request.ScheduleFrequency)
            {
                case ScanFrequency.None:
                    if (request.ScheduleDate[0] == date)
                    {
                        return true;
                    }
                    break;
                case ScanFrequency.Daily:
                    return true;
                case ScanFrequency.Weekly:
                    string[] dateScan = request.ScheduleDate[0].Split('/');
                    string[] dateSys = date.Split('/');
                    DateTime scanDate = new DateTime(Int32.Parse(dateScan[2]), Int32.Parse(dateScan[0]), Int32.Parse(dateScan[1]));
                    DateTime sysDate = new DateTime(Int32.Parse(dateSys[2]), Int32.Parse(dateSys[0]), Int32.Parse(dateSys[1]));
                    if (scanDate.DayOfWeek == sysDate.DayOfWeek)
                    {
                        return true;
                    }
                    break;
                case ScanFrequency.Monthly:
                    string dayScan = request.ScheduleDate[0].Split('/')[1];
                    string daySys = date.Split('/')[1];
                    if (dayScan == daySys)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Runs a due scheduled scan when the registry event arrives. If the runner is busy it
        /// replies at once. Otherwise it takes the semaphore, waiting if a DoScan holds it, and
        /// then searches on a task for the first schedule file due now, runs it through RunAllTests
        /// and writes history files. The reply says "Scan was Executed" even when no schedule was
        /// due.
        /// </summary>
        async Task<EventResponse> IHardwareScanResponder.OnRegistryChangeEventAsync(EventReaction eventDetails)
        {
            if (!CLIRun.Instance.IsDiagRunning)
            {
                _semaphore.WaitOne();

                await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Set before the search, so a CancelScan during the run can still turn
                        // history writing off.
                        SaveScanResult = true;

                        DirectoryInfo d = new DirectoryInfo(kSchedulePath);
                        FileInfo[] Files = d.GetFiles("scheduleScan*");

                        XmlSerializer x = new XmlSerializer(typeof(ScheduleScanRequest));
                        ScheduleScanRequest tempSched = null;

                        DoScanRequest doScanReqLocal = null;

                        DateTime localDate = DateTime.Now;
                        // Invariant culture with a 24-hour clock and month-first date, which are
                        // the formats CheckScanRequest splits on.
                        string localTime = localDate.ToString("HH:mm", CultureInfo.InvariantCulture);
                        string localDateOnly = localDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                        string schedScanFile = "";

                        // Stops at the first due file; tempSched then still refers to that
                        // schedule for the code below.
                        foreach (FileInfo file in Files)
                        {
                            using (StreamReader reader = new StreamReader(kSchedulePath + file.Name))
                            {
                                tempSched = (ScheduleScanRequest)x.Deserialize(reader);
                                if (CheckScanRequest(tempSched, localTime, localDateOnly))
                                {
                                    schedScanFile = file.Name;
                                    doScanReqLocal = tempSched.ScanRequest;
                                    break;
                                }
                            }
                        }

                        if (doScanReqLocal != null)
                        {
                            // Like DoScan, the run gets a new execution token source, which CancelScan
                            // cancels, and starts without a scan date.
                            CreateCurrentCancellationTokenSource();
                            _currentScanDate = string.Empty;
                            {
                                var cancellationToken = _currentExecutionCTS.Token;

                                // Progress callback for the scheduled run; it returns false once
                                // the execution token is cancelled and true otherwise.
                                Func<DoScanResponse, bool> responseFunctionWrapper = (doScanResponse) =>
                                {
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        return false;
                                    }
                                    var contractResponse = new ContractResponse()
                                    {
                                        ContractVersion = ContractVersion,
                                        Response = new ResponseData()
                                        {
                                            Data = Serializer.Serialize(doScanResponse)
                                        }
                                    };

                                    var brokerResponseTask = new BrokerResponseTask()
                                    {
                                        IsComplete = false,
                                        PercentageComplete = doScanResponse.percentageComplete,
                                        ContractResponse = contractResponse,
                                        KeepAliveMinutes = DAYS_IN_MINUTES_7,
                                    };

                                    return true;

                                };

                                // One-off schedules free their slot and delete their file before
                                // the run, so they do not fire again even if the run throws.
                                if (tempSched.ScheduleFrequency == ScanFrequency.None)
                                {
                                    // remove the file from scheduleAvailability file
                                    string scheduleAvailabilityFile = "scheduleAvailability.xml";
                                    XmlSerializer xSSS = new XmlSerializer(typeof(ScheduleScanSlots));
                                    ScheduleScanSlots sssRead = new ScheduleScanSlots();
                                    using (StreamReader reader = new StreamReader(kSchedulePath + scheduleAvailabilityFile))
                                    {
                                        sssRead = (ScheduleScanSlots)xSSS.Deserialize(reader);
                                    }
                                    // Slot index is TaskID - 1, the same mapping ScheduleNewScan
                                    // uses.
                                    sssRead.slotAvailability[tempSched.TaskID - 1] = false;
                                    using (StreamWriter writer = new StreamWriter(kSchedulePath + scheduleAvailabilityFile))
                                    {
                                        xSSS.Serialize(writer, sssRead);
                                    }

                                    try
                                    {
                                        // delete the file containing the scan schedule
                                        File.Delete(kSchedulePath + schedScanFile);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Log(Logger.LogSeverity.Error, "Exception while deleting ScheduleScanRequest: " + e.Message);
                                    }
                                }

                                // Uses the execution token for both the request token and the
                                // progress gate, so CancelScan stops this run completely.
                                RunAllTests(doScanReqLocal, responseFunctionWrapper, cancellationToken);
                            }

                            // False after CancelScan, in which case no history is written for this
                            // run.
                            if (SaveScanResult == true)
                            {
                                // Save Schedule scan Logs
                                string finalResultCode = _finalResponse.finalResultCode;
                                string finalResultCodeDescription = _finalResponse.resultDescription;

                                // Counts any Failed test as an error and any Cancelled test as a
                                // cancellation. The header is empty, so the summary's ScanDate
                                // stays at its default value.
                                ScanLogSummary overallResult = CalculateSummary(_finalResponse.Responses, _finalResponse.Responses.Any(r => r.GroupResults.Any(g => g.TestResults.Any(t => t.Result == TestResultType.Failed))),
                                        _finalResponse.Responses.Any(r => r.GroupResults.Any(g => g.TestResults.Any(t => t.Result == TestResultType.Cancelled))), finalResultCode, finalResultCodeDescription, new ScanLogSummaryHeader());

                                // SaveSummary empties the ScanHistory folder first, so the
                                // category files must be written after it, as they are here.
                                SaveSummary(overallResult);

                                int i = 1;
                                foreach (var item in _finalResponse.Responses)
                                {
                                    // The category comes from the first group's ModuleName. First
                                    // throws if the cache has no category with that id; the
                                    // exception leaves the task, while the finally still releases
                                    // the semaphore.
                                    var category = item.GroupResults.Select(gr => gr.ModuleName).First();
                                    var categoryInformation = ListCategoryInformation.Where(c => c.Id == category).First();
                                    var scanLogResponse = new ScanLogResponse(item);
                                    var scanLogStorableCategory = new ScanLogStorableCategory(categoryInformation.Id, scanLogResponse, categoryInformation);
                                    scanLogStorableCategory.LocalizedItems = tempSched.ScanRequest.LocalizedItems.ToArray();

                                    string serializedStorableCategory = Serializer.Serialize(scanLogStorableCategory);

                                    // The name is the running index, then CategoryNamePrefix, then
                                    // "." with the category id and ".xml". Example: index 2 and id
                                    // "cpu" give "2", the prefix, and ".cpu.xml".
                                    string fileNameCategory = i.ToString() + ScanScheduleHistory.CategoryNamePrefix + "." + categoryInformation.Id + ".xml";
                                    File.WriteAllText(kResultPath + fileNameCategory, serializedStorableCategory, Encoding.UTF8);
                                    i++;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // This release pairs with the WaitOne above and runs whether or not a
                        // schedule matched, and when the run throws.
                        _semaphore.Release();
                    }
                });

                return new EventResponse() { Data = "Scan was Executed", DataType = "string", KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            }
            else
            {
                return new EventResponse() { Data = "Another Scan was already running", DataType = "string", KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            }
        }

        /// <summary>
        /// Compares a diagnostic log test name with a stored test id: it takes the part before the
        /// first ":::", requires a "TEST_" start and drops it. Example: "TEST_RANDOM_SEEK:::…"
        /// gives "RANDOM_SEEK", which is compared with StringUtils.Equals; an id without the prefix
        /// never matches.
        /// </summary>
        private bool IsSameTest(string testNameFromLog, string testId)
        {
            string[] temp = testId.Split(new string[] { ":::" }, StringSplitOptions.None);

            if (temp.Count() == 0)
            {
                return false;
            }

            string name = "";
            if (temp[0].StartsWith("TEST_"))
            {
                name = temp[0].Remove(0, "TEST_".Length);
            }
            else
            {
                return false;
            }

            return StringUtils.Equals(testNameFromLog, name);
        }

        /// <summary>
        /// Copies messages, start time and duration from the parsed diagnostic log into matching
        /// test results. A group is enriched only when metadata with the same id and module exists
        /// and a log module carries its CLILogIdentifier; tests are matched by IsSameTest. Anything
        /// unmatched is left as it was.
        /// </summary>
        private void AddTestInformationFromDiagLog(string moduleToken, List<Group> groupMetadata, List<ScanLogGroupResult> groupResults, List<DiagLogModule> logModules)
        {
            foreach (ScanLogGroupResult groupResult in groupResults)
            {
                Group desiredGroup = groupMetadata.FirstOrDefault(g => g.Id == groupResult.Id && StringUtils.Equals(groupResult.ModuleName, moduleToken));
                if (desiredGroup == null)
                {
                    continue;
                }

                DiagLogModule currentLogModule = logModules.FirstOrDefault(m => m.UniqueIdentifier == desiredGroup.CLILogIdentifier);
                if (currentLogModule == null)
                {
                    continue;
                }

                groupResult.TestResults.ForEach(testResult =>
                {
                    DiagLogModuleTest currentTestLog = currentLogModule.Tests.FirstOrDefault(logTest => IsSameTest(logTest.Name, testResult.Id));
                    if (currentTestLog != null)
                    {
                        testResult.Messages = currentTestLog.Messages;
                        testResult.StartDate = currentTestLog.ExecutionTime;
                        testResult.Duration = currentTestLog.Duration;
                    }
                });
            }
        }

        /// <summary>
        /// Works out the next run of a schedule from its "MM/dd/yyyy" date and "HH:mm" time. A
        /// one-off returns that moment unchanged. Daily steps forward a day at a time until it is
        /// not before now; Weekly and Monthly step daily until it is not before now and the weekday
        /// or day of month matches the start. Example: a daily 08:00 schedule checked at 09:30
        /// gives tomorrow 08:00; a monthly schedule on day 31 skips months that have no 31st.
        /// </summary>
        private DateTime nextExecutionTime(ScheduleScanRequest request)
        {
            string[] dateScan = request.ScheduleDate[0].Split('/');
            string[] timeScan = request.ScheduleTime.Split(':');
            DateTime scanSchedule = new DateTime(Int32.Parse(dateScan[2]), Int32.Parse(dateScan[0]), Int32.Parse(dateScan[1]), Int32.Parse(timeScan[0]), Int32.Parse(timeScan[1]), 0);
            DateTime currentDate = DateTime.Now;
            switch (request.ScheduleFrequency)
            {
                case ScanFrequency.None:
                    return scanSchedule;

                case ScanFrequency.Daily:
                    // The display should be the next execution of the task
                    // So the time has been checked before
                    while (currentDate > scanSchedule)
                        scanSchedule = scanSchedule.AddDays(1);
                    break;

                case ScanFrequency.Weekly:
                    var dayOfWeek = scanSchedule.DayOfWeek;
                    while (currentDate > scanSchedule || scanSchedule.DayOfWeek != dayOfWeek)
                        scanSchedule = scanSchedule.AddDays(1);
                    break;

                case ScanFrequency.Monthly:
                    var dayOfMonth = scanSchedule.Day;
                    while (currentDate > scanSchedule || scanSchedule.Day != dayOfMonth)
                        scanSchedule = scanSchedule.AddDays(1);
                    break;
            }
            return scanSchedule;
        }

        /// <summary>
        /// Lists schedules sorted by their next run and deletes files whose next run is already
        /// past. Recurring schedules always compute a time that is not before now, so only one-off
        /// files can be deleted. One whose clock time is within 10 minutes of now is kept, which
        /// matches the window in which CheckScanRequest can still fire it.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetNextScans(ContractRequest requestGetNextScans, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Factory.StartNew(() =>
            {
                DirectoryInfo d = new DirectoryInfo(kSchedulePath);
                FileInfo[] Files = d.GetFiles("scheduleScan*");

                List<FileInfo> filesToDelete = new List<FileInfo>();
                XmlSerializer x = new XmlSerializer(typeof(ScheduleScanRequest));
                ScheduleScanRequest tempSched = null;
                List<Tuple<DateTime, String>> scanScheduleList = new List<Tuple<DateTime, String>>();
                DateTime currentDate = DateTime.Now;
                foreach (FileInfo file in Files)
                {
                    using (StreamReader reader = new StreamReader(kSchedulePath + file.Name))
                    {
                        tempSched = (ScheduleScanRequest)x.Deserialize(reader);
                        DateTime nextExecTime = nextExecutionTime(tempSched);
                        if (nextExecTime < currentDate && !TimeDifferenceCalculator(nextExecTime.ToString("HH:mm", CultureInfo.InvariantCulture), currentDate.ToString("HH:mm", CultureInfo.InvariantCulture), 10))
                        {
                            filesToDelete.Add(file);
                            continue;
                        }
                        scanScheduleList.Add(new Tuple<DateTime, String>(nextExecTime, file.Name));
                    }
                }

                foreach (FileInfo file in filesToDelete)
                    file.Delete();

                // Sorts ascending, so the soonest run comes first.
                scanScheduleList.Sort((first, second) => DateTime.Compare(first.Item1, second.Item1));

                String format = "yyyy/MM/dd";
                NextScans scansResponse = new NextScans();
                scansResponse.ScheduleRequests = new List<ScheduleScanRequest>();
                for (int i = 0; i < scanScheduleList.Count; i++)
                {
                    // Each file is read again to return a fresh request object carrying
                    // NextExecutionDate in "yyyy/MM/dd" form.
                    FileInfo file = Files.Where(X => X.Name == scanScheduleList[i].Item2).First();
                    using (StreamReader reader = new StreamReader(kSchedulePath + file.Name))
                    {
                        tempSched = (ScheduleScanRequest)x.Deserialize(reader);
                        tempSched.NextExecutionDate = scanScheduleList[i].Item1.ToString(format, CultureInfo.InvariantCulture);
                        scansResponse.ScheduleRequests.Add(tempSched);
                    }
                }

                ContractResponse contractResponse = new ContractResponse();
                contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(scansResponse), DataType = ContractConstants.Get.DataTypeNextScans };
                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            });
        }

        async Task<BrokerResponseTask> IHardwareScanResponder.EditScheduledScan(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var scheduleScanEdit = Serializer.Deserialize<ScheduleScanEdit>(request.Command.Parameter.TrimLineBreak());
                ContractResponse contractResponse = new ContractResponse();
                // The old task id is passed to ScheduleNewScan as the schedule to replace. Unlike
                // RegisterScheduleScan, the reply keeps the contract's schedule-response data
                // type.
                if (ScheduleNewScan(scheduleScanEdit.newScan, scheduleScanEdit.oldScan))
                {
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(new ScheduleScanResponse() { Status = "OK" }), DataType = ContractConstants.Get.DataTypeScanScheduleResponse };
                }
                else
                {
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(new ScheduleScanResponse() { Status = "COLLISION" }), DataType = ContractConstants.Get.DataTypeScanScheduleResponse };
                }
                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            });
        }

        async Task<BrokerResponseTask> IHardwareScanResponder.DeleteScheduleScan(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Factory.StartNew(() =>
            {
                var scheduleScanDelete = Serializer.Deserialize<ScheduleScanDelete>(request.Command.Parameter.TrimLineBreak());
                DeleteScheduleScanFiles(scheduleScanDelete);
                ContractResponse contractResponse = new ContractResponse();
                contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(new ScheduleScanResponse() { Status = "OK" }), DataType = ContractConstants.Get.DataTypeScanScheduleResponse };
                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            });
        }

        /// <summary>
        /// Deletes the scheduler task and the file of the schedule with the given TaskID, then
        /// marks its slot free. When no file matches, the slot index becomes -1, the indexer
        /// throws, and the catch only logs it, leaving the slot file unchanged.
        /// </summary>
        private void DeleteScheduleScanFiles(ScheduleScanDelete scheduleScanDelete)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(kSchedulePath);
                FileInfo[] Files = d.GetFiles("scheduleScan*");

                XmlSerializer x = new XmlSerializer(typeof(ScheduleScanRequest));
                ScheduleScanRequest tempSched = null;

                FileInfo fileToDelete = null;
                int TaskOfTheScanToBeDeleted = 0;

                foreach (FileInfo file in Files)
                {
                    using (StreamReader reader = new StreamReader(kSchedulePath + file.Name))
                    {
                        tempSched = (ScheduleScanRequest)x.Deserialize(reader);
                        if (tempSched.TaskID == scheduleScanDelete.TaskID)
                        {
                            // The scheduler task is removed before the file, using the id from the
                            // request.
                            CLIRun.Instance.DeleteTask(scheduleScanDelete.TaskID);
                            fileToDelete = file;
                            TaskOfTheScanToBeDeleted = tempSched.TaskID;
                            break;
                        }
                    }
                }

                if (fileToDelete != null)
                {
                    fileToDelete.Delete();
                }

                // modify the scheduleSlot file
                string scheduleAvailabilityFile = "scheduleAvailability.xml";
                ScheduleScanSlots sssRead = new ScheduleScanSlots();
                XmlSerializer xSSS = new XmlSerializer(typeof(ScheduleScanSlots));
                using (StreamReader reader = new StreamReader(kSchedulePath + scheduleAvailabilityFile))
                {
                    sssRead = (ScheduleScanSlots)xSSS.Deserialize(reader);
                    // Slot index is TaskID - 1, the same mapping used in ScheduleNewScan.
                    sssRead.slotAvailability[TaskOfTheScanToBeDeleted - 1] = false;
                }

                using (StreamWriter writer = new StreamWriter(kSchedulePath + scheduleAvailabilityFile))
                {
                    xSSS.Serialize(writer, sssRead);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "[Exception] DeleteScheduleScanFiles: " + e.Message);
            }
        }

        /// <summary>
        /// Derives the overall result from every test result, skipping null responses and groups.
        /// Priority is Failed, then Warning, then InProgress or Unknown (reported as Unknown), then
        /// Passed. The error flag and then the cancel flag override that choice. Example: one
        /// Warning test and didCancel true gives Cancelled.
        /// </summary>
        private static ScanLogSummary CalculateSummary(List<ScanResponse> resultList, bool didErrorOccur, bool didCancel, string finalResultCode, string finalResultCodeDescription, ScanLogSummaryHeader summaryHeader)
        {
            ScanLogSummary overallResult = new ScanLogSummary
            {
                FinalResultCode = finalResultCode,
                FinalResultCodeDescription = finalResultCodeDescription,
                SummaryHeader = summaryHeader,
                ScanDate = summaryHeader.StartDate
            };

            var allTestResults = resultList
                .Where(response => response != null && response.GroupResults != null)
                .SelectMany(response => response.GroupResults)
                .Where(device => device != null && device.TestResults != null)
                .SelectMany(device => device.TestResults);

            int failed = allTestResults.Count(tr => tr.Result == TestResultType.Failed);
            int warning = allTestResults.Count(tr => tr.Result == TestResultType.Warning);
            int inProgress = allTestResults.Count(tr => tr.Result == TestResultType.InProgress || tr.Result == TestResultType.Unknown);

            // Translate TestResultType to OverallResultType
            if (failed > 0)
            {
                overallResult.Result = OverallResultType.Failed;
            }
            else if (warning > 0)
            {
                overallResult.Result = OverallResultType.Warning;
            }
            else if (inProgress > 0)
            {
                overallResult.Result = OverallResultType.Unknown;
            }
            else
            {
                overallResult.Result = OverallResultType.Passed;
            }

            if (didErrorOccur)
            {
                overallResult.Result = OverallResultType.Error;
            }

            if (didCancel)
            {
                overallResult.Result = OverallResultType.Cancelled;
            }

            return overallResult;
        }

        /// <summary>
        /// Rejects null with ArgumentException. It creates ScanHistory if needed, deletes every
        /// file in it and writes the summary, so any earlier category files are gone afterwards.
        /// </summary>
        public void SaveSummary(ScanLogSummary summary)
        {
            if (summary == null)
            {
                throw new ArgumentException("ScanHistoryRepository: Invalid args for SaveOVerallResult");
            }

            var serializedOverAll = Serializer.Serialize(summary);
            var fileNameForOverAll = ScanScheduleHistory.ScanSummaryFilename ?? "";

            Directory.CreateDirectory(kResultPath);

            DirectoryInfo d = new DirectoryInfo(kResultPath);
            foreach (FileInfo file in d.GetFiles())
            {
                file.Delete();
            }

            File.WriteAllText(Environment.ExpandEnvironmentVariables(kResultPath + fileNameForOverAll), serializedOverAll, Encoding.UTF8);
        }
        /// <summary>
        /// Creates the folder if it is missing, then deletes every file in it.
        /// </summary>
        public void deleteFinalDoScanResponse()
        {
            Directory.CreateDirectory(kFinalDoScanResponsePath);
            DirectoryInfo d = new DirectoryInfo(kFinalDoScanResponsePath);
            foreach (FileInfo file in d.GetFiles())
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Rejects null and overwrites the single fixed file FinalDoScanResponse.xml in the
        /// final-response folder.
        /// </summary>
        public void SaveFinalDoScanResponse(DoScanResponse finalScanResponse)
        {
            if (finalScanResponse == null)
            {
                throw new ArgumentException("FinalScanResponse: Invalid args for SaveFinalDoScanResponse");
            }

            var serializedFinalScanResponse = Serializer.Serialize(finalScanResponse);
            var fileNameForFinalResponse = "FinalDoScanResponse.xml";

            var filePathForFinalResponse = Environment.ExpandEnvironmentVariables(kFinalDoScanResponsePath + fileNameForFinalResponse);
            Directory.CreateDirectory(kFinalDoScanResponsePath);
            File.WriteAllText(filePathForFinalResponse, serializedFinalScanResponse, Encoding.UTF8);
        }

        /// <summary>
        /// Waits up to 10 s for a running diagnostic and then interrupts it with Ctrl+C. It
        /// collects the runner's device listing, sending the same 3000 ms keepalives as
        /// ApplyGetItemsToScan, and keeps those groups of the cached "storage" category whose Name
        /// matches a listed device and which own a test id containing "RANDOM_SEEK". It always
        /// returns code 0; without a cached storage category, the category list is empty.
        /// </summary>
        private Tuple<int, string> ApplyGetDevicesRecoverBadSectors(Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] ApplyGetDevicesRecoverBadSectors");

            CLIRun cliRun = CLIRun.Instance;
            RunningDiagnostic runningDiag = new RunningDiagnostic();

            int count = 0;
            while (cliRun.IsDiagRunning)
            {
                count++;
                Thread.Sleep(500);
                if (count >= 20)
                {
                    cliRun.KillProcessWithCtrlC();
                    cliRun.WaitDiagFinish();
                    break;
                }
            }

            string getDevicesRecoverBadSectorsOutput = "";
            var watcher = Stopwatch.StartNew();

            Func<String, bool> diagnosticListResponder = (output) =>
            {
                getDevicesRecoverBadSectorsOutput += output + Environment.NewLine;

                if (intermediateResponseFunction == null && runningDiag.State == RunningDiagnostic.RunningState.Null)
                {
                    return true;
                }

                if (watcher.ElapsedMilliseconds - _lastElapsedMilliseconds >= 3000)
                {
                    _lastElapsedMilliseconds = watcher.ElapsedMilliseconds;
                    var emptyResponse = new ItemsToScanResponse()
                    {
                        MapContractName = new List<Evritra.Modern.Contracts.HardwareScan.KeyValuePair>(),
                        CategoryInformation = new List<CategoryInformation>()
                    };

                    var contractResponse = new ContractResponse()
                    {
                        ContractVersion = ContractVersion,
                        Response = new ResponseData()
                        {
                            Data = Serializer.Serialize(emptyResponse),
                            DataType = ContractConstants.Get.DataTypeItemsToScanResponse,
                        }
                    };

                    var brokerResponseTask = new BrokerResponseTask()
                    {
                        IsComplete = false,
                        PercentageComplete = 100,
                        ContractResponse = contractResponse,
                        KeepAliveMinutes = DAYS_IN_MINUTES_7
                    };

                    if (intermediateResponseFunction != null)
                    {
                        return intermediateResponseFunction.Invoke(Serializer.Serialize(brokerResponseTask));
                    }
                }
                return true;
            };

            // Blocks until the listing ends; all output has then been added to
            // getDevicesRecoverBadSectorsOutput for parsing.
            cliRun.RunGetDevicesRecoverBadSector(diagnosticListResponder, cancellationToken);

            var getDevicesRecoverBadSectorsResult = CLIParser.ParseGetDevicesRecoverBadSector(getDevicesRecoverBadSectorsOutput);

            var response = new ItemsToScanResponse
            {
                MapContractName = new List<Evritra.Modern.Contracts.HardwareScan.KeyValuePair>(),
                CategoryInformation = new List<CategoryInformation>()
            };

            var category = ListCategoryInformation.FirstOrDefault(x => x.Id == "storage");
            if (category != null)
            {
                var data = new CategoryInformation()
                {
                    Name = category.Name,
                    Id = category.Id,
                    Module = category.Module,
                    Description = category.Description,
                    Version = "Version",
                    ImageData = "TDB",
                    Groups = new List<Group>()
                };

                foreach (Tuple<string, string> device in getDevicesRecoverBadSectorsResult)
                {
                    // Groups are taken by reference from the cache, with all their tests, rather
                    // than copied.
                    var group = category.Groups.FirstOrDefault(x => x.Name == device.Item2);
                    if (group != null)
                    {
                        if (group.Tests.Exists(x => x.Id.Contains("RANDOM_SEEK")))
                        {
                            data.Groups.Add(group);
                        }
                    }
                }

                response.CategoryInformation.Add(data);
            }

            var serializedResponse = Serializer.Serialize(response);

            Logger.Log(Logger.LogSeverity.Information, "[end] ApplyGetDevicesRecoverBadSectors");

            return Tuple.Create(0, serializedResponse);
        }

        /// <summary>
        /// Stops any running diagnostic and waits for it as DoScan does, but takes no semaphore.
        /// Devices still InProgress when recovery returns are reported as Passed at 100%. Any
        /// exception yields a null reply, and the diagnostic type is reset to None afterwards.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.DoRecoverBadSectors(ContractRequest request, Func<String, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            CLIRun.Instance.StopCli();
            WaitCLIToExit(intermediateResponseFunction, typeof(DoRecoverBadSectorsResponse));
            CLIRun.Instance.CurrentDiagnosticType = DiagnosticType.RecoverBadSector;

            Logger.Log(Logger.LogSeverity.Information, "[start] Do-RecoverBadSectors");

            var sanitizedParameter = request.Command.Parameter.TrimLineBreak();

            var recoverBadSectorsRequest = Serializer.Deserialize<RecoverBadSectorsRequest>(sanitizedParameter);

            // Unlike the scan wrapper, this one always reports 100% to the broker; per-device
            // progress lives inside the payload.
            Func<DoRecoverBadSectorsResponse, bool> responseFunctionWrapper = (doRecoverBadSectorsResponse) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                var contractResponse = new ContractResponse()
                {
                    ContractVersion = ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = Serializer.Serialize(doRecoverBadSectorsResponse),
                        DataType = ContractConstants.Get.DataTypeDoRecoverBadSectorsResponse
                    }
                };

                var brokerResponseTask = new BrokerResponseTask()
                {
                    IsComplete = false,
                    PercentageComplete = 100,
                    ContractResponse = contractResponse,
                    KeepAliveMinutes = DAYS_IN_MINUTES_7
                };

                Logger.Log(Logger.LogSeverity.Information, "[DoRecoverBadSectors] responseFunctionWrapper: " + Serializer.Serialize(brokerResponseTask));

                return intermediateResponseFunction == null || intermediateResponseFunction.Invoke(Serializer.Serialize(brokerResponseTask));
            };

            var recoverBadSectorsTask = await Task.Run(() =>
            {
                try
                {
                    var doRecoverBadResponse = StartRecoverBadSector(recoverBadSectorsRequest, responseFunctionWrapper, cancellationToken);

                    foreach (RecoverBadSectorsResponse device in doRecoverBadResponse.Devices)
                    {
                        if (device.Status == TestResultType.InProgress)
                        {
                            device.Status = TestResultType.Passed;
                            device.PercentageComplete = 100;
                        }
                    }
                    var contractResponse = new ContractResponse() { ContractVersion = ContractVersion };
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(doRecoverBadResponse), DataType = ContractConstants.Get.DataTypeDoRecoverBadSectorsResponse };

                    return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
                }
                catch (TaskCanceledException e)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Do-RecoverBadSectors cancelled: " + e.Message);
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Do-RecoverBadSectors: there was an exception " + e.Message);
                }
                return null;
            });

            Logger.Log(Logger.LogSeverity.Information, "[end] Do-RecoverBadSectors");
            CLIRun.Instance.CurrentDiagnosticType = DiagnosticType.None;
            return recoverBadSectorsTask;
        }

        /// <summary>
        /// Runs bad-sector recovery on the requested devices. It makes a new execution source so
        /// CancelScan can stop it, and creates one entry per device in request order, starting as
        /// Unknown at 0%. Each parsed output line updates the entry at the parser's current-device
        /// index, so that index must follow the request order. Exceptions are logged and the partly
        /// filled response is returned.
        /// </summary>
        public DoRecoverBadSectorsResponse StartRecoverBadSector(RecoverBadSectorsRequest recoverBadSectorsRequest, Func<DoRecoverBadSectorsResponse, bool> partialResponseFunction, CancellationToken cancellationToken)
        {
            var doRecoverBadSectorsResponse = new DoRecoverBadSectorsResponse { Devices = new List<RecoverBadSectorsResponse>() };

            try
            {
                CreateCurrentCancellationTokenSource();

                var runningBadSectorsTool = new BadSectorsSuite();
                var watcher = Stopwatch.StartNew();

                // -1 guarantees that the first real percentage counts as a change.
                int lastPercentageSent = -1;
                BadSectorsSuite.RunningState lastBadSectorsSuiteState = BadSectorsSuite.RunningState.Null;
                // The user can manually select which device to recover from
                // Set the array to collect results from each device´s Do-RecoverBadSector
                _lastElapsedMilliseconds = 0;

                foreach (var device in recoverBadSectorsRequest.Devices)
                {
                    var recoverBadSectorsResponse = new RecoverBadSectorsResponse { DeviceId = device, Status = TestResultType.Unknown, PercentageComplete = 0 };
                    doRecoverBadSectorsResponse.Devices.Add(recoverBadSectorsResponse);
                }

                Func<String, bool> recoverBadSectorsResponder = (line) =>
                {
                    Logger.Log(Logger.LogSeverity.Information, "[DoRecoverBadSectors] recoverBadSectorsResponder: " + line);

                    // Skips banner rules, blank lines, header text and prompts before parsing, and
                    // skips every line when there is no callback and the tool is idle.
                    if ((partialResponseFunction == null && runningBadSectorsTool.State == BadSectorsSuite.RunningState.Null) ||
                        line.Contains("======") ||
                        string.IsNullOrWhiteSpace(line) ||
                         line.Contains("Evritra Solution Center") ||
                        line.Contains("Press"))
                    {
                        return true;
                    }

                    runningBadSectorsTool.update(CLIParser.ParseBadSectorsLine(line));

                    int currentDevice = runningBadSectorsTool.CurrentDeviceInRecover;
                    Logger.Log(Logger.LogSeverity.Information, "[DoRecoverBadSectors] currentDevice: " + currentDevice);

                    // -1 means no device is being recovered yet, so the line changes no entry.
                    if (currentDevice == -1)
                    {
                        return true;
                    }

                    var elapsedSinceLastResponse = watcher.ElapsedMilliseconds - _lastElapsedMilliseconds;
                    Logger.Log(Logger.LogSeverity.Information, "[DoRecoverBadSectors] watcher.ElapsedMilliseconds - _lastElapsedMilliseconds: " + elapsedSinceLastResponse);

                    var isPercentageChanged = !(lastPercentageSent == runningBadSectorsTool.Progress);
                    var isNewTimeFrame = elapsedSinceLastResponse >= MIN_TIME_BETWEEN_RESPONSES;
                    var isStateChanged = !(lastBadSectorsSuiteState == runningBadSectorsTool.State);
                    // A state change is sent at once, while a percentage change also needs the
                    // 2000 ms window. Example: 40% to 41% only 1500 ms after the last message is
                    // held back, but a state change 300 ms after it is sent.
                    var shouldSendIntermediateMessage = (isPercentageChanged && isNewTimeFrame) || isStateChanged;

                    doRecoverBadSectorsResponse.Devices[currentDevice].DeviceName = runningBadSectorsTool.CurrentDeviceName;
                    doRecoverBadSectorsResponse.Devices[currentDevice].ElapsedTime = runningBadSectorsTool.TimeSpent;
                    doRecoverBadSectorsResponse.Devices[currentDevice].NumberOfSectors = runningBadSectorsTool.ReadSectors;
                    doRecoverBadSectorsResponse.Devices[currentDevice].NumberOfBadSectors = runningBadSectorsTool.BadSectors;
                    doRecoverBadSectorsResponse.Devices[currentDevice].NumberOfNonFixedSectors = runningBadSectorsTool.NonFixedSectors;
                    doRecoverBadSectorsResponse.Devices[currentDevice].PercentageComplete = runningBadSectorsTool.Progress;
                    doRecoverBadSectorsResponse.Devices[currentDevice].Status = runningBadSectorsTool.Status;

                    if (shouldSendIntermediateMessage)
                    {
                        _lastElapsedMilliseconds = watcher.ElapsedMilliseconds;

                        lastPercentageSent = runningBadSectorsTool.Progress;
                        lastBadSectorsSuiteState = runningBadSectorsTool.State;

                        partialResponseFunction?.Invoke(doRecoverBadSectorsResponse);
                    }

                    return true;
                };


                // Blocks until every device is done or either token is cancelled.
                CLIRun.Instance.RunDevicesRecoverBadSector(recoverBadSectorsRequest.Devices, recoverBadSectorsResponder, cancellationToken, _currentExecutionCTS.Token);

                return doRecoverBadSectorsResponse;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "StartRecoverBadSector: there was an exception " + e.Message);
            }
            return doRecoverBadSectorsResponse;
        }

        /// <summary>
        /// Finds the first device and module pair where one of the device's test values contains
        /// the module Key. It returns that module's name, id and contract name, with the quick or
        /// extended description picked by testGroup; any other group leaves Description null. With
        /// no match anywhere it returns null.
        /// </summary>
        private Tuple<CategoryData, string> CategoryForTestGroup(List<LSCWrapper.Resources> devices, string testGroup)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] CategoryForTestGroup");

            foreach (var device in devices)
            {
                foreach (var module in _availableModules)
                {
                    var count = device.TestList.Where(x => x.OriginalValue.Contains(module.Key)).Count();
                    if (count > 0)
                    {
                        Dictionary<string, string> descriptions
                            = new Dictionary<string, string>
                        {
                                { "extended", module.ExtendedDescription },
                                { "quick", module.QuickDescription }
                        };

                        descriptions.TryGetValue(testGroup.Trim().ToLowerInvariant(), out String description);

                        return new Tuple<CategoryData, string>(
                            new CategoryData()
                            {
                                Name = module.ModuleName,
                                Id = module.ModuleId,
                                Description = description
                            },
                            module.ContractName);
                    }
                }
            }
            Logger.Log(Logger.LogSeverity.Information, "[end] CategoryForTestGroup");
            return null;
        }

        /// <summary>
        /// Basic keeps tests whose DiagnosticId is "1", Extended keeps "2", and Universal keeps
        /// every test. Any other value throws, which ApplyGetItemsToScan reports as exit code 1.
        /// </summary>
        protected static bool CheckTestGroup(TestType type, TestInformation testInfo)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] CheckTestGroup");

            switch (type)
            {
                case TestType.Basic:
                    return testInfo.DiagnosticId == "1";
                case TestType.Extended:
                    return testInfo.DiagnosticId == "2";
                case TestType.Universal:
                    return true;
                default:
                    throw new Exception($"Invalid Test Group {type}");
            }
        }

        /// <summary>
        /// Builds a result for the current test. Its elapsed time comes from the scan-wide
        /// stopwatch, not from when this test started. A result value is set only when the test
        /// tracker shows 100% and Ended; otherwise the test is InProgress. The result text is
        /// title-cased and parsed into the enum, so "failed" becomes "Failed".
        /// </summary>
        private static TestResult CreateTestResult(TestInformation testInfo, RunningDiagnostic runningDiag, Stopwatch watcher)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] CreateTestResult");

            TestResult testResult = new TestResult
            {
                Id = testInfo.OriginalValue,
                PercentageComplete = runningDiag.Progress,
                EllappsedMilliseconds = watcher.ElapsedMilliseconds
            };

            if (runningDiag.Progress == 100 &&
                runningDiag.State == RunningDiagnostic.RunningState.Ended)
            {
                TestResultType resultValue = TestResultType.NotRun;
                Enum.TryParse(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(runningDiag.ResultString), out resultValue);
                testResult.Result = resultValue;
            }
            else
            {
                testResult.Result = TestResultType.InProgress;
            }

            Logger.Log(Logger.LogSeverity.Information, "[end] CreateTestResult");
            return testResult;
        }

        /// <summary>
        /// True as soon as one requested test id parses and has a DiagnosticId other than "1"; ids
        /// that do not parse are ignored.
        /// </summary>
        private static bool IsRunningAnyExtended(PreScanInformationRequest informationRequest)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] IsRunningAnyExtended");

            bool isRunningAnyExtended = false;
            foreach (var test in informationRequest.Tests)
            {
                TestInformation testInfo = TestInformation.FromLSCOutputLine(test.Id);
                if (testInfo != null && testInfo.DiagnosticId != "1")
                {
                    isRunningAnyExtended = true;
                    break;
                }
            }

            Logger.Log(Logger.LogSeverity.Information, "[end] IsRunningAnyExtended");
            return isRunningAnyExtended;
        }

        /// <summary>
        /// Splits on ":::" and on ".", dropping empty parts, and requires exactly six parts.
        /// Example: "a:::b:::c:::d.e.f" gives a, b, c, d, e, f and returns "d"; any other count
        /// throws.
        /// </summary>
        private String GetIdByOrginalValue(String line)
        {
            Logger.Log(Logger.LogSeverity.Information, "[start] GetIdByOrginalValue");

            var splittedLines = line.Trim().Split(new[]
            {
                ":::",
                "."
            }
            , StringSplitOptions.RemoveEmptyEntries);

            if (splittedLines.Length != 6) //It should have 6 parameters
                throw new Exception($"Unable to parse line: {line}");

            return splittedLines[3];
        }

        /// <summary>
        /// Blocks until the runner is idle, then builds the previous results. On failure the reply
        /// still succeeds, with hasPreviousResults false.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetPreviousResults(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var contractResponse = new ContractResponse { ContractVersion = ContractVersion };
                try
                {
                    CLIRun.Instance.WaitDiagFinish();

                    var previousResults = buildPreviousResults();
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(previousResults), DataType = ContractConstants.Get.DataTypePreviousResults };

                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "[GetPreviousResults]: " + e.Message);
                    contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(new PreviousResults() { hasPreviousResults = false }), DataType = ContractConstants.Get.DataTypePreviousResults };
                }
                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            }, cancellationToken);
        }

        /// <summary>
        /// Blocks until the runner is idle. BuildScanLog catches its own errors and returns an
        /// empty log, so this reply is built even after a parse failure.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetScanLog(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var contractResponse = new ContractResponse { ContractVersion = ContractVersion };

                CLIRun.Instance.WaitDiagFinish();
                var scanLog = BuildScanLog();
                contractResponse.Response = new ResponseData() { Data = Serializer.Serialize(scanLog), DataType = ContractConstants.Get.DataTypePreviousResults };

                return new BrokerResponseTask() { IsComplete = true, PercentageComplete = 100, ContractResponse = contractResponse, KeepAliveMinutes = DAYS_IN_MINUTES_7 };
            }, cancellationToken);
        }
        /// <summary>
        /// Fills a summary header from a parsed diagnostic log. Network keys are split at their
        /// last space into a name and a type, and known names are replaced through
        /// NETWORK_INTERFACE_DICTIONARY. Example: "A B" gives name "A" and type "B"; a key with no
        /// space gives an entry with all fields empty. An exception is logged and leaves the header
        /// with only the fields set before it.
        /// </summary>
        private static ScanLogSummaryHeader GetHeaderInformation(DiagLog log)
        {
            ScanLogSummaryHeader summaryHeader = new ScanLogSummaryHeader();

            try
            {
                summaryHeader.StartDate = DateTimeOffset.Parse(log.StartDateAndTime);
                summaryHeader.EndDate = DateTimeOffset.Parse(log.EndDateAndTime);
                summaryHeader.NetworkInterfaces = log.NetworkInterfaces.Select(
                x =>
                {
                    String keyWithoutPadding = x.Key.Trim();
                    int lastPosKey = keyWithoutPadding.LastIndexOf(' ');

                    if (lastPosKey > 0)
                    {
                        keyWithoutPadding = x.Key.Substring(0, lastPosKey);
                        String typeNetworkInterface = x.Key.Substring(lastPosKey + 1);
                        if (TranslationToken.NETWORK_INTERFACE_DICTIONARY.ContainsKey(keyWithoutPadding))
                        {
                            keyWithoutPadding = TranslationToken.NETWORK_INTERFACE_DICTIONARY[keyWithoutPadding];
                        }
                        return new NetworkInterfaceEntry(typeNetworkInterface, keyWithoutPadding, x.Value);
                    }

                    return new NetworkInterfaceEntry("", "", "");

                }).ToList();
                summaryHeader.MachineModel = log.MachineModel;
                summaryHeader.ProductName = log.ProductName;
                summaryHeader.BiosVersion = log.BIOSVersion;
                summaryHeader.SerialNumber = log.SerialNumber;
                summaryHeader.CliVersion = log.ApplicationVersion;
                summaryHeader.PluginVersion = _pluginInfo.PluginVersion;

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "[Exception] Parsing Log Json: " + e.Message);
            }
            return summaryHeader;
        }

        /// <summary>
        /// With a stored last-scan date, results come from the diagnostic log converter. Without
        /// one, it reads the ScanHistory files: a name containing "ScanSummary.xml" becomes the
        /// summary and names containing "Components" become module results. If the folder is
        /// missing, the exception is logged and the module list stays empty.
        /// </summary>
        public PreviousResults buildPreviousResults()
        {
            PreviousResults previousResults = new PreviousResults();
            try
            {
                if (!string.IsNullOrEmpty(RegistryUtils.GetLastScanDate()))
                {
                    var previousResultsParser = new DiagLogConvert();
                    previousResults = previousResultsParser.PreviousResultObject();
                }
                else //workaround for the scheduled scan, since the scheduled scan can't know the last date of the scanning function
                {
                    previousResults.modulesResults = new List<StorableCategory>();
                    foreach (var str in Directory.EnumerateFiles(kResultPath, "*.xml"))
                    {
                        string file = Path.GetFileName(str);
                        if (file.Contains("ScanSummary.xml"))
                        {
                            ScanSummary overAll = Serializer.Deserialize<ScanSummary>(File.ReadAllText(str));
                            previousResults.scanSummary = overAll;
                        }
                        else if (file.Contains("Components"))
                        {
                            StorableCategory category = Serializer.Deserialize<StorableCategory>(File.ReadAllText(str));
                            previousResults.modulesResults.Add(category);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "[buildPreviousResults]: " + e.Message);
            }
            finally
            {
                // Persist summary to enable ShowScanLogDetail results button.
                if (string.IsNullOrEmpty(RegistryUtils.GetLastScanDate()))
                {
                    // Applies only in the no-date case, where modulesResults was created before
                    // any read could fail, so it is never null here.
                    previousResults.hasPreviousResults = previousResults.modulesResults.Count > 0;
                }
            }
            return previousResults;
        }

        /// <summary>
        /// Same two sources as buildPreviousResults, read as the newer scan-log types. A summary
        /// without SummaryHeader, or any other error, discards everything and returns an empty
        /// ScanLog.
        /// </summary>
        private ScanLog BuildScanLog()
        {
            var scanLog = new ScanLog();

            try
            {
                if (!string.IsNullOrEmpty(RegistryUtils.GetLastScanDate()))
                {
                    var scanLogParser = new DiagLogConvertScanLog();
                    scanLog = scanLogParser.ScanLogObject();
                }
                else //workaround for the scheduled scan, since the scheduled scan can't know the last date of the scanning function
                {
                    scanLog.modulesResults = new List<Evritra.Modern.Contracts.HardwareScan.ScanLogStorableCategory>();

                    // Parse Scan History, which includes Scan On Demand and Scan Schedule
                    foreach (var responseFile in Directory.EnumerateFiles(kResultPath, "*.xml"))
                    {
                        string file = Path.GetFileName(responseFile);

                        if (file.Contains("ScanSummary.xml"))
                        {
                            ScanLogSummary overAll = Serializer.Deserialize<ScanLogSummary>(File.ReadAllText(responseFile));
                            if (overAll.SummaryHeader == null)
                            {
                                throw new Exception("null SummaryHeader, which means old PreviousResults file that doesn't contain the new data for ScanLog");
                            }
                            scanLog.scanSummary = overAll;
                        }
                        else if (file.Contains("Components"))
                        {
                            ScanLogStorableCategory category = Serializer.Deserialize<ScanLogStorableCategory>(File.ReadAllText(responseFile));
                            scanLog.modulesResults.Add(category);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "[buildScanLog]: " + e.Message);
                scanLog = new ScanLog();
            }
            return scanLog;
        }
        /// <summary>
        /// Goes through the property setter, so the cache file is rewritten as well.
        /// </summary>
        public static void SetListCategoryInformation(List<CategoryInformation> listCategoryInformation)
        {
            ListCategoryInformation = listCategoryInformation;
        }

        /// <summary>
        /// Deletes the four data folders under the old base path, recursively, when they exist; the
        /// constructor calls it every time the singleton is built.
        /// </summary>
        public static void RemoveFilesFromLocalAppDataPath()
        {
            var foldersToBeDeleted = new List<string>
            {
                "ScanHistory",
                "ScheduleScan",
                "FinalScanResponse",
                "HardwareResourcesCache",
            };

            foldersToBeDeleted.ForEach(folder =>
            {
                var path = Path.Combine(kOldBasePath, folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            });
        }
    }
}
