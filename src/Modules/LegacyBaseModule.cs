/*
 * Answers hardware-scan contract requests for one module by driving a command-line diagnostic
 * runner: it lists the devices and tests that can be scanned, gives pre-scan warnings, reports
 * whether a diagnostic is running, and runs a scan. Each interface entry point trims and
 * deserializes the command parameter, does its work inside Task.Run, wraps the result in a
 * BrokerResponseTask and then calls CLIRun.Instance.Stop. A scan goes from DoScan to ApplyDoScan,
 * which groups tests by group id and hands each group to RunGroupTest and RunAllTests. Those turn
 * CLI output lines into partial TestResults and pass them back up through nested callbacks. The
 * counters and last-sent markers below are shared by the scan methods, the per-line output
 * callback and the timer handler, and ApplyDoScan resets the counters before each scan.
 */
namespace Evritra.HardwareScanPlugin.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Forms;

    using Evritra.HardwareScanPlugin.LSCWrapper;
    using Evritra.HardwareScanPlugin.LSCWrapper.Legacy;
    using Evritra.HardwareScanPlugin.Modules.Util;
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.HardwareScanPlugin.Utils;
    using Evritra.Modern.ImController.ImClient;
    using Evritra.Modern.ImController.ImClient.Models;
    using Evritra.Modern.Contracts.HardwareScan;
    using Evritra.Modern.CoreTypes.Utilities;
    using Evritra.Modern.Utilities.Services.Logging;

    using Message = Evritra.Modern.Contracts.HardwareScan.Message;
    using Group = Evritra.Modern.Contracts.HardwareScan.Group;

    public abstract partial class LegacyBaseModule : IHardwareScanResponder
    {
        /// <summary>
        /// Number of tests requested in the current scan (loops times request count), set by
        /// ApplyDoScan and used as the denominator in calculateScanProgress.
        /// </summary>
        private int _testCount = 0;
        /// <summary>
        /// Tests counted as done so far. It is raised for each unavailable test and after each CLI
        /// run, and it is recomputed on each output line as _totalTestsExecuted plus the index of
        /// the test the CLI is reporting.
        /// </summary>
        private int _testsExecuted = 0;
        /// <summary>
        /// Value of _testsExecuted taken after each group run by RunGroupTest. The next group's
        /// per-line recount starts from it, so progress does not fall back to the start of the
        /// scan.
        /// </summary>
        private int _totalTestsExecuted = 0;
        /// <summary>
        /// Count of partial messages sent, raised at each send point; it appears only in the
        /// throttling log lines.
        /// </summary>
        private int _messagesPerContractRequestSent = 0;
        /// <summary>
        /// Stopwatch time of the last partial that went out. IsBlockedMessage measures its 20000 ms
        /// rule and HandleTimer its 50000 ms heartbeat gap from this value.
        /// </summary>
        private long _lastSentElappsedMilliseconds = 0;
        /// <summary>
        /// Percentage of the last partial that went out. IsBlockedMessage needs a rise of at least
        /// 10 points over it, and the second check in RunAllTests forces a send on a larger jump.
        /// </summary>
        private int _lastSentPercentageCompleted = 0;
        /// <summary>
        /// Set by HandleTimer when it sends a heartbeat, so the next output line skips
        /// IsBlockedMessage throttling. Every output callback clears it again before returning.
        /// </summary>
        private bool _requestFromHandleTimer = false;

        #region IHardwareScanResponder implementation

        /// <summary>
        /// Supplied by each concrete module. ModuleId is the id passed to the CLI calls, the
        /// ModuleName in each Arguments, and the module label in every log line.
        /// </summary>
        public abstract string ModuleId { get; }

        public abstract string ModuleName { get; }

        public abstract string ContractName { get; }

        /// <summary>
        /// CategoryForTestGroup picks ExtendedDescription or QuickDescription according to the
        /// requested test group.
        /// </summary>
        public abstract string ExtendedDescription { get; }

        public abstract string QuickDescription { get; }


        /// <summary>
        /// Builds the category for this module. The group name is trimmed and lowercased first, so
        /// " Extended" matches "extended". A name with no entry, such as "full", leaves Description
        /// null instead of throwing. A new CategoryData is returned on every call.
        /// </summary>
        private CategoryData CategoryForTestGroup(string testGroup)
        {
            string description;
            var descriptions = new Dictionary<string, string>
                                {
                                    {"extended", ExtendedDescription},
                                    {"quick", QuickDescription}
                                };
            descriptions.TryGetValue(testGroup.Trim().ToLowerInvariant(), out description);
            return new CategoryData
                       {
                           Name = ModuleName,
                           Id = ModuleId,
                           Description = description
                       };
        }

        /// <summary>
        /// Copied into every ContractResponse built here; modules may override it, and by default
        /// it comes from the shared contract constants.
        /// </summary>
        public virtual string ContractVersion
        {
            get { return ContractConstants.Get.ContractVersion; }
        }

        /// <summary>
        /// ApplyGetPreScanInformation appends to the list this returns, so an override that returns
        /// a stored list would have entries added to it on each request. The base returns a new
        /// empty list on each read.
        /// </summary>
        public virtual List<Message> PreScanMessages
        {
            get
            {
                return new List<Message>();
            }
        }

        /// <summary>
        /// Decides whether a test belongs to the requested group. Quick keeps tests whose
        /// DiagnosticId is "1", Extended keeps "2", and Full keeps every test. Any other TestType
        /// value reaches the throw.
        /// </summary>
        protected static bool CheckTestGroup(TestType type, TestInformation testInfo)
        {
            switch (type)
            {
                case TestType.Quick: // '1'
                    return testInfo.DiagnosticId == "1";
                case TestType.Extended: // '2'
                    return testInfo.DiagnosticId == "2";
                case TestType.Full: // '3'
                    return true;
            }

            throw new Exception(String.Format("Invalid Test Group {0}", type));
        }

        /// <summary>
        /// Runs two CLI calls for the module id, listing resources and getting the module version,
        /// and returns (0, serialized ScanAvailabilityResponse). Both calls run before either exit
        /// code is checked. The resource listing's code is checked first, so when both fail the
        /// result is (listing code, serialized failure data built from that code).
        /// </summary>
        protected Tuple<int, string> ApplyGetItemsToScan(string commandParameter)
        {
            Logger.Log(Logger.LogSeverity.Info, "[start] Get-ItemsToScan " + ModuleId);

            var scanRequest = Serializer.Deserialize<ScanAvaliabilityRequest>(commandParameter);

            var testGroup = scanRequest.TestGroup.ToString().Trim().ToLowerInvariant();

            var categoryData = this.CategoryForTestGroup(scanRequest.TestGroup.ToString());
            if (categoryData == null)
            {
                throw new Exception("CategoryData not instantiated for this module");
            }

            var cliRun = CLIRun.Instance;

            // ListResources
            var listResourcesResult = cliRun.RunListResources(categoryData.Id);
            // The output is rebuilt line by line without any line containing LINEAR_READ_TEST, so
            // the parser never sees those resources. For example, three lines where the second
            // names it leave two lines, each ending in Environment.NewLine.
            var filteredUpdatedResources = "";
            using (StringReader readerUpdatedResources = new StringReader(listResourcesResult.Item2))
            {
                string lineRemoveUpdatedResources = "";

                while ((lineRemoveUpdatedResources = readerUpdatedResources.ReadLine()) != null)
                {
                    if (!lineRemoveUpdatedResources.Contains("LINEAR_READ_TEST"))
                        filteredUpdatedResources += lineRemoveUpdatedResources + Environment.NewLine;
                }

            }
            var filteredResourcesResult = new Tuple<int, string>(listResourcesResult.Item1, filteredUpdatedResources);

            // GetModuleVersion
            var moduleVersionResult = cliRun.RunGetModuleVersion(categoryData.Id);

            // return the exit code if any LSC call failed
            if (filteredResourcesResult.Item1 != 0)
            {
                return Tuple.Create(filteredResourcesResult.Item1, Serializer.Serialize(ResponseHelper.CreateFailureDataFromExitCode(filteredResourcesResult.Item1)));
            }
            if (moduleVersionResult.Item1 != 0)
            {
                return Tuple.Create(moduleVersionResult.Item1, Serializer.Serialize(ResponseHelper.CreateFailureDataFromExitCode(moduleVersionResult.Item1)));
            }

            // The filtered text and the version output are parsed only after both exit codes are
            // zero.
            var lscResources = CLIParser.ParseListDevices(filteredResourcesResult.Item2);
            var lscModuleVersion = CLIParser.ParseGetModuleVersion(categoryData.Id, moduleVersionResult.Item2);
            // Each parsed device has its TestList replaced in place by the tests in the requested
            // group whose Supported flag is "1". A device left with no tests still becomes a Group
            // with an empty Tests list.
            var groups = lscResources.Select(d =>
                                        {
                                            d.TestList = d.TestList
                                                .Where(t => CheckTestGroup(scanRequest.TestGroup, t))
                                                .Where(t => t.Supported == "1").ToList();
                                            // Device properties are keyed by a (name, index) pair,
                                            // which is split into the InfoSummary Name and Index.
                                            var infoSummaries = d.Properties.Select(kv => new InfoSummary { Name = kv.Key.Item1, Index = kv.Key.Item2, Value = kv.Value }).ToList();
                                            // The test id sent out is OriginalValue. Later
                                            // pre-scan and scan requests parse their ids back with
                                            // TestInformation.FromLSCOutputLine, so this value is
                                            // what ties a request to a CLI test.
                                            var testSummaries = d.TestList.Select(t => new TestInformationSummary { Id = t.OriginalValue, Name = t.Name, Description = t.Description}).ToList();
                                            return new Group
                                                {
                                                    Id = d.Id,
                                                    Name = d.DisplayName,
                                                    Udi = d.Udi,
                                                    MetaInformation = infoSummaries,
                                                    Tests = testSummaries
                                                };
                                        }).ToList();

            ScanAvailabilityResponse scanAvailabilityResponse = new ScanAvailabilityResponse
                                                                    {
                                                                        CategoryInformation = new CategoryInformation
                                                                                                {
                                                                                                    Name = categoryData.Name,
                                                                                                    Id = categoryData.Id,
                                                                                                    Description = categoryData.Description,
                                                                                                    Version = lscModuleVersion,
                                                                                                    ImageData = "TDB",
                                                                                                    Groups = groups
                                                                                                }
                                                                    };

            var stringSerializedScanAvaliabilityResponse = Serializer.Serialize(scanAvailabilityResponse);
            Logger.Log(Logger.LogSeverity.Info, String.Format("[end] Get-ItemsToScan {0}; Name {1}; Tests {2}", ModuleId, scanAvailabilityResponse.CategoryInformation.Name,
                                                              scanAvailabilityResponse.CategoryInformation.Groups.Count));
            return Tuple.Create(0, stringSerializedScanAvaliabilityResponse);
        }

        /// <summary>
        /// Always adds the high-severity "do-not-use-cpu" message. It adds a critical
        /// "connect-power" message only when a battery is present, it is not charging, and either
        /// the charge lacks the High flag with any non-quick test requested, or the charge is Low
        /// or Critical with only quick tests requested.
        /// </summary>
        public PreScanInformationResponse ApplyGetPreScanInformation(PreScanInformationRequest informationRequest)
        {
            Logger.Log(Logger.LogSeverity.Info, "[start] Get-PreScanInformation " + ModuleId);
            if (PreScanMessages == null)
            {
                throw new Exception("PreScanMessages not instantiated for this module");
            }
            // PreScanMessages is read a second time here. The base property builds a new list on
            // each read, so the list checked for null above is not the one that is returned.
            var messages = PreScanMessages;
            messages.Add(new Message {Id = "do-not-use-cpu", Description = TranslationToken.DO_NOT_USE_CPU, Severity = Message.SeverityType.High});

            // && binds tighter than ||. Example: on battery, not charging, with the Low flag, an
            // extended request gives "not High", so the popup is added. A quick-only request at
            // the same charge gives Low, so it is added too. A quick-only request with the High
            // flag gets no popup.
            if (IsBatteryPresent() && IsPowerDisconnected() && 
                (IsRunningAnyExtended(informationRequest) && IsBatteryChargeNotHigh() || //Extended test and battery not high - do trigger the popup
                 !IsRunningAnyExtended(informationRequest) && IsBatteryChargeLowOrCritical())) //Quick test battery low/critical - do trigger the popup
            {
                messages.Add(new Message { Id = "connect-power", Description = TranslationToken.CONNECT_POWER, Severity = Message.SeverityType.Critical });
            }

            var informationResponse = new PreScanInformationResponse {Messages = messages};
            var messagesCount = informationResponse.Messages.Count;
            Logger.Log(Logger.LogSeverity.Info, String.Format("[end] Get-PreScanInformation {0} returned {1} messages", ModuleId, messagesCount));

            return informationResponse;
        }

        /// <summary>
        /// Reads the live WinForms power status. Any status without the High flag, including Low,
        /// Critical or none of these, counts as not high.
        /// </summary>
        private static bool IsBatteryChargeNotHigh()
        {
            if (!SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.High))
                return true;

            return false;
        }

        /// <summary>
        /// True when either the Low or the Critical flag of the live power status is set.
        /// </summary>
        private static bool IsBatteryChargeLowOrCritical()
        {
            if (SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.Low) ||
                SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.Critical))
                return true;

            return false;
        }

        /// <summary>
        /// Only the Charging flag is tested, so a battery that is on mains power but not charging,
        /// with only the High flag set, also counts as disconnected here.
        /// </summary>
        private static bool IsPowerDisconnected()
        {
            if (!SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.Charging))
                return true;

            return false;
        }

        /// <summary>
        /// A NoSystemBattery or Unknown flag means no battery. Any other combination, including 255
        /// decoded into flags, is taken as present.
        /// </summary>
        private static bool IsBatteryPresent()
        {
            if (SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.NoSystemBattery) ||
                SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.Unknown))
                return false;

            return true;
        }

        /// <summary>
        /// Any requested test whose id parses and whose DiagnosticId is not "1" counts as extended,
        /// so Full-group tests with other ids count as well. Ids that do not parse are ignored, and
        /// an empty list gives false.
        /// </summary>
        private static bool IsRunningAnyExtended(PreScanInformationRequest informationRequest)
        {
            foreach (var testRequest in informationRequest.Tests)
            {
                var testInformation = TestInformation.FromLSCOutputLine(testRequest.Id);
                if (testInformation != null && testInformation.DiagnosticId != "1")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs every requested group in the order of first appearance and sends a cumulative
        /// response after each group. A false return from responseFunction, or a cancelled token,
        /// is turned into TaskCanceledException. The catch then completes the last response with
        /// AppendCancelledTests, so the caller still gets a result for every requested test.
        /// </summary>
        public ScanResponse ApplyDoScan(ScanRequest scanRequest, Func<ScanResponse, bool> responseFunction, CancellationToken cancellationToken)
        {
            Logger.Log(Logger.LogSeverity.Info, String.Format("[start] Do-Scan for module: {0}; groupID: {1}", ModuleId, scanRequest.TestGroup));
            var intermediateLoopGroupResults = new List<GroupResult>();
            ScanResponse scanResponse = null;
            Dictionary<string, string> metaData = null;
            if (scanRequest.MetaData != null)
                metaData = scanRequest.MetaData.ToDictionary(data => data.Key, data => data.Value);

            // One loop only, so 5 requested tests give _testCount = 5. The counters are reset here
            // so the progress of an earlier scan does not carry over.
            const int loops = 1;
            _messagesPerContractRequestSent = 0;
            _testsExecuted = 0;
            _totalTestsExecuted = 0;
            _testCount = loops * scanRequest.Tests.Count;
            // The grouping is deferred. Count() and ElementAt re-run it on every pass and
            // AppendCancelledTests runs it again, so scanRequest.Tests must stay unchanged during
            // the scan.
            var testsGroupedByGroupId = scanRequest.Tests.GroupBy(t => t.GroupId).Where(l => l.Count() > 0);

            int i = 0, currentLoop = 0;

            try
            {
                for (currentLoop = 1; currentLoop <= loops; currentLoop++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    for (i = 0; i < testsGroupedByGroupId.Count(); i++)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            throw new TaskCanceledException();
                        }

                        var group = testsGroupedByGroupId.ElementAt(i);

                        // Callback to ICC send partial results per group
                        Action<GroupResult> partialResponseFunction = (partialGroupResult) =>
                        {
                            scanResponse = CreateIntermediateResponse(partialGroupResult, currentLoop);

                            if (responseFunction != null && !responseFunction.Invoke(scanResponse))
                            {
                                throw new TaskCanceledException();
                            }
                        };

                        // Group Result response from LSC
                        GroupResult groupResult = null;

                        // Check for valid groupID
                        if (!Regex.IsMatch(group.ElementAt(0).GroupId, @"^[a-zA-Z0-9_-]+$"))
                        {
                            var unknownResponses = new List<TestResult>();
                            foreach (var testRequest in group)
                            {
                                unknownResponses.Add(new TestResult { Result = TestResultType.Notavailable, Description = TranslationToken.TEST_RESULT_NA, EllappsedMilliseconds = 0, Id = testRequest.Id, PercentageComplete = 100 });
                                _testsExecuted++;
                            }
                            
                            groupResult = new GroupResult { Id = group.ElementAt(0).GroupId, ResultCode = TranslationToken.TEST_RESULT_NA, ResultDescription = TranslationToken.TEST_RESULT_NA, TestResults = unknownResponses };
                        }
                        else
                        {
                            // Only groups with a valid id reach the CLI. The snapshot afterwards
                            // gives the next group's per-line recount its base.
                            groupResult = RunGroupTest(group.ToList(), metaData, partialResponseFunction, cancellationToken);
                            _totalTestsExecuted = _testsExecuted;
                        }

                        intermediateLoopGroupResults.Add(groupResult);
                        // Every group finished so far is sent each time, unlike the per-partial
                        // response, which holds one group.
                        scanResponse = CreateLastResponse(intermediateLoopGroupResults, currentLoop);

                        if (!responseFunction.Invoke(scanResponse))
                        {
                            throw new TaskCanceledException();
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // A cancellation before any response existed still returns a ScanResponse with the
                // loop number. AppendCancelledTests then fills it with every requested group and
                // test.
                if (scanResponse == null)
                {
                    scanResponse = new ScanResponse { CurrentLoop = currentLoop };
                }
                AppendCancelledTests(testsGroupedByGroupId, ref scanResponse);
            }

            Logger.Log(Logger.LogSeverity.Info, String.Format("[end] Do-Scan for module: {0}; groupID: {1}", ModuleId, scanRequest.TestGroup));
            return scanResponse;
        }

        /// <summary>
        /// Delegates to the synchronous status reply; the callback and token are not used.
        /// </summary>
        public async Task<BrokerResponseTask> GetStatus(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await GetAndReplyStatusInformationAsync(request);
        }

        /// <summary>
        /// Flag values so the outcomes of several runs can be combined with |, which
        /// groupResultAnalyzer then ranks.
        /// </summary>
        [Flags]
        private enum GroupResultDescription
        {
            None    = 0,
            NA      = 1,
            Success = 2,
            Fail    = 4,
        }

        /// <summary>
        /// Fail outranks everything. NA without Success gives the NA token, any Success without
        /// Fail gives success, and None gives NA. Example: NA|Success gives success, and NA|Fail
        /// gives fail.
        /// </summary>
        private string groupResultAnalyzer(GroupResultDescription _sumGroupResultDescription)
        {
            if (_sumGroupResultDescription.HasFlag(GroupResultDescription.Fail)) 
                return TranslationToken.GROUP_RESULT_FAIL;
            else
            if (_sumGroupResultDescription.HasFlag(GroupResultDescription.NA) &&
                        !_sumGroupResultDescription.HasFlag(GroupResultDescription.Success))
                return TranslationToken.TEST_RESULT_NA;
            else
            if (_sumGroupResultDescription.HasFlag(GroupResultDescription.Success))
                return TranslationToken.GROUP_RESULT_SUCCESS;
            else
                return TranslationToken.TEST_RESULT_NA;
        }

        /// <summary>
        /// Runs one group through RunAllTests and builds its GroupResult. ResultCode is the suite's
        /// raw result code, and ResultDescription is the analyzer's token for the run outcome. Each
        /// per-test partial updates the group and is forwarded to ApplyDoScan's callback.
        /// </summary>
        private GroupResult RunGroupTest(List<TestRequest> testGroup, Dictionary<string, string> metaData, Action<GroupResult> partialResponseFunction, CancellationToken cancellationToken)
        {
            var groupResult = new GroupResult
            {
                Id = testGroup.ElementAt(0).GroupId,
                TestResults = new List<TestResult>(),
                ModuleName = ModuleName
            };

            string lscResult = null;
            var _sumGroupResultDescription = GroupResultDescription.None;
            GroupResultDescription tmpRetCode = GroupResultDescription.None;

            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // Callback to SendPartialResponse to set TestResults
            //        test_result -> single test result to sent.
            Action<TestResult> partialMethodTestResults = (TestResult test_result) =>
            {
                // The list is rebuilt without any earlier result carrying the same Id before the
                // new one is added. Each test therefore has one entry, and the one updated last
                // moves to the end.
                groupResult.TestResults = groupResult.TestResults.Where(t => t.Id != test_result.Id).ToList();
                groupResult.TestResults.Add(test_result);

                partialResponseFunction?.Invoke(groupResult);
            };

            // tmpRetCode is OR-ed into None, so the group outcome is exactly the value returned by
            // the run.
            lscResult = RunAllTests(testGroup, metaData, partialMethodTestResults, out tmpRetCode, cancellationToken);

            // Update partial group Result
            _sumGroupResultDescription |= tmpRetCode;

            // Determine the Group Result
            groupResult.ResultCode = lscResult;
            groupResult.ResultDescription = groupResultAnalyzer(_sumGroupResultDescription);
            
            return groupResult;
        }

        //      testRequests -> test ids and resources.
        //      metaData -> meta data from the requests from application UI.
        //      partialResponseFunction -> callback to execute for diagnostic results.
        //      groupResultDescription -> return the resulting Description Group
        //
        private string RunAllTests(List<TestRequest> testRequests, Dictionary<string, string> metaData, Action<TestResult> partialResponseFunction, out GroupResultDescription groupResultDescription, CancellationToken cancellationToken)
        {
            // Runs all tests of one group in a single CLI call. Requests whose id does not parse
            // are answered at once as NotAvailable, and the rest become Arguments. Each output
            // line updates the parsed state, becomes a TestResult and is throttled before sending,
            // while a 10 s timer adds heartbeats. testRequests must hold at least one item, which
            // groups from ApplyDoScan always do.
            var cliRun = CLIRun.Instance;
            var runningDiag = new RunningDiagnostic();
            var runningDiagnosticSuite = new DiagnosticSuite();

            // It's only going to be used when diag is not run
            var preparingDiagTestResult = new TestResult();  
            
            var firstTestInfo = TestInformation.FromLSCOutputLine(testRequests[0].Id);

            // correctTestRequests capture only tests with results,
            // TestRequests without correct Results we dont need to capture
            var correctTestRequests = new List<TestRequest>();

            // Include Not tested data to Result, for false TestResult and send the Result to .NET Server
            for (int i = 0; i < testRequests.Count; i++)
            {
                // element testrequest
                var eTestRequest = testRequests.ElementAt(i);

                // Ids are parsed again here; a null result means the CLI cannot run the test, so
                // it is reported finished as NotAvailable.
                var eTestInformation = TestInformation.FromLSCOutputLine(eTestRequest.Id);
                // If testInformation for a testrequest is null, it needs to be set to notTested
                if (eTestInformation == null)
                {
                    // We set this test as NotTested, because the CLI returns false
                    preparingDiagTestResult.Id = eTestRequest.Id;
                    preparingDiagTestResult.PercentageComplete = 100;
                    preparingDiagTestResult.EllappsedMilliseconds = 0;
                    preparingDiagTestResult.Result = TestResultType.Notavailable;

                    partialResponseFunction?.Invoke(preparingDiagTestResult);

                    // A result sent at once moves the last-sent markers to 0 ms and 100%, and
                    // counts as one executed test.
                    _lastSentElappsedMilliseconds = preparingDiagTestResult.EllappsedMilliseconds;
                    _lastSentPercentageCompleted = preparingDiagTestResult.PercentageComplete;
                    _messagesPerContractRequestSent++;
                    _testsExecuted++;

                    groupResultDescription = GroupResultDescription.NA;
                }
                // Else, when in addition to TestInformation, testRequest provided results it needs to be sent in set runAllTests arguments
                else
                {
                    correctTestRequests.Add(eTestRequest);
                }
            }
            
            // Capture the TestInformation data from the correct test requests.
            var testInfos = new List<TestInformation>();
            // testInfos keeps request order. The position of the test the CLI reports in this list
            // drives the per-line progress count.
            foreach (var testRequest in correctTestRequests)
            {
                testInfos.Add(TestInformation.FromLSCOutputLine(testRequest.Id));
            }

            // The timer ticks every 10000 ms on a thread-pool thread. Once the CLI reports no
            // diagnostic running, the tick stops the timer but still runs HandleTimer that last
            // time.
            var timer = new System.Timers.Timer(10000);
            _lastSentElappsedMilliseconds = 0;

            timer.Start();

            var watcher = Stopwatch.StartNew();

            timer.Elapsed += (sender, e) =>
                                    {
                                        if (!cliRun.IsDiagRunning)
                                        {
                                            timer.Stop();
                                        }

                                        HandleTimer(partialResponseFunction, preparingDiagTestResult, watcher.ElapsedMilliseconds,
                                                    ModuleId, _lastSentElappsedMilliseconds);
                                    };

            // Called for each CLI output line. A line is skipped when there is no callback and the
            // diagnostic is only starting, or when progress reads 100 before the Ended state, so
            // that 100% goes out with the end line. All other lines become a result for the test
            // named in the line.
            Func<string, bool> outputAction = (line) =>
            {
                runningDiagnosticSuite.update(CLIParser.ParseLine<string>(line));
                runningDiag.update(CLIParser.ParseLine<string>(line));

                if (partialResponseFunction == null && runningDiag.State == RunningDiagnostic.RunningState.CallingCLIInterface ||
                    runningDiag.Progress == 100 && runningDiag.State != RunningDiagnostic.RunningState.Ended)
                {
                    _requestFromHandleTimer = false;
                    return true;
                }

                // Example: with tests A, B and C and the CLI reporting B, testIndex is 1. An
                // unknown id leaves testIndex equal to the list count and keeps the placeholder
                // info with Id "-1".
                string currentTestId = runningDiag.TestId;
                int testIndex = 0;

                var currentTestInfo = new TestInformation { Id = "-1" };

                foreach (var eTestInfo in testInfos)
                {
                    if (eTestInfo.Id == currentTestId)
                    {
                        currentTestInfo = eTestInfo;
                        break;
                    }

                    testIndex++;
                }

                // Example: _totalTestsExecuted 2 and the CLI on the third test of this group
                // (index 2) gives _testsExecuted 4.
                _testsExecuted = _totalTestsExecuted + testIndex;

                preparingDiagTestResult = CreateTestResult(currentTestInfo, runningDiag, watcher);
                var partial = preparingDiagTestResult;
                // Only a result that passes throttling is logged, sent and recorded as the last
                // one sent.
                if (!IsBlockedMessage(partial, runningDiag, line))
                {
                    Logger.Log(Logger.LogSeverity.Info, string.Format("[partial] Line: {0}; Do-Scan: {1}; Test: {2}; Percentage: {3};", line, ModuleId, partial.Id, partial.PercentageComplete));
                    partialResponseFunction?.Invoke(partial);

                    _lastSentElappsedMilliseconds = partial.EllappsedMilliseconds;
                    _lastSentPercentageCompleted = partial.PercentageComplete;
                    _messagesPerContractRequestSent++;
                }

                // This check runs after IsBlockedMessage has had its chance, and a partial that
                // was just sent has already copied its percentage into
                // _lastSentPercentageCompleted, so it does not go out a second time, nor does a
                // 100% result on the lines after it. A blocked partial is forced out once it has
                // reached 100% or moved more than 10 points past the last sent value: last sent
                // 30, now 45, difference 15, so it is sent.
                if (partial.PercentageComplete != _lastSentPercentageCompleted && (partial.PercentageComplete == 100 || (partial.PercentageComplete != 0 && partial.PercentageComplete - _lastSentPercentageCompleted > 10)))
                {
                    _lastSentElappsedMilliseconds = partial.EllappsedMilliseconds;
                    _lastSentPercentageCompleted = partial.PercentageComplete;
                    partialResponseFunction?.Invoke(partial);
                }

                // Every line clears the heartbeat flag, so only the first line after a heartbeat
                // bypasses throttling.
                _requestFromHandleTimer = false;
                return true;
            };

            // Missing metadata keys, or no metadata at all, leave these values null in each
            // Arguments.
            string dataCollection = null;
            string appName = null;
            string appVersion = null;
            string appKey = null;

            if (metaData != null)
            {
                metaData.TryGetValue("dataCollection", out dataCollection);
                metaData.TryGetValue("appName", out appName);
                metaData.TryGetValue("appVersion", out appVersion);
                metaData.TryGetValue("appKey", out appKey);
            }

            // One Arguments per parseable request: the group id is the CLI resource, and
            // DiagnosticId and ShortParameter come from the parsed test id.
            var arguments = new List<Arguments>();
            foreach (var correctTestRequest in correctTestRequests)
            {
                var testInformation = TestInformation.FromLSCOutputLine(correctTestRequest.Id);
                if (testInformation != null)
                {
                    var argument = new Arguments
                                       {
                                           DataCollection = dataCollection,
                                           AppName = appName,
                                           AppVersion = appVersion,
                                           AppKey = appKey,
                                           ModuleName = ModuleId,
                                           Resource = correctTestRequest.GroupId,
                                           DiagnosticId = testInformation.DiagnosticId,
                                           ShortName = testInformation.ShortParameter
                                       };
                    arguments.Add(argument);
                }
            }


            // RenameCLILog(false) is called before the run. RenameCLILog(true) is called
            // afterwards only when ParseLogToJSON reports true.
            var jsonGenerator = new LegacyJSONGenerator();
            jsonGenerator.RenameCLILog(false);


            // The suite and diagnostic state read below are the ones outputAction built from this
            // call's output lines.
            cliRun.RunAllDiagnostics(arguments, outputAction, cancellationToken, cancellationToken);

            // One increment for the whole group after the per-line recount. Example: three tests
            // with base 0 and the last line on the third test give 0 + 2, and this makes 3.
            _testsExecuted++;

            // Success only when AnyFailedTest equals "001"; a null or any other value gives Fail.
            // This is the value the method returns through the out parameter.
            if (runningDiagnosticSuite.AnyFailedTest != null && runningDiagnosticSuite.AnyFailedTest.Equals("001"))
            {
                groupResultDescription = GroupResultDescription.Success;
            }
            else
            {
                groupResultDescription = GroupResultDescription.Fail;
            }

            // The timer is stopped and disposed here so no heartbeat fires after the group ends.
            watcher.Stop();
            timer.Stop();
            timer.Dispose();

            jsonGenerator.ParseLogToJSON();
            
            // if the json was generated, rename the log
            if (jsonGenerator.ParseLogToJSON())                
                jsonGenerator.RenameCLILog(true);

            // The suite's result code, which RunGroupTest stores as the group's ResultCode.
            return runningDiagnosticSuite.ResultCode;
        }

        /// <summary>
        /// Same flow as RunAllTests for a single request, using RunDiagnostic. It counts one
        /// executed test per call, does not recount by test index, and has no forced send when
        /// percentage jumps.
        /// </summary>
        private string RunSingleTest(TestRequest testRequest, Dictionary<string, string> metaData, Action<TestResult> partialResponseFunction, out GroupResultDescription groupResultDescription, CancellationToken cancellationToken)
        {
            var cliRun = CLIRun.Instance;
            var runningDiag = new RunningDiagnostic();
            var runningDiagnosticSuite = new DiagnosticSuite();
            var partial = new TestResult();
            var testInfo = TestInformation.FromLSCOutputLine(testRequest.Id);

            using (var timer = new System.Timers.Timer(10000))
            {
                _lastSentElappsedMilliseconds = 0;

                timer.Start();

                var watcher = Stopwatch.StartNew();

                // An unparseable id returns NA without calling the CLI. Leaving through return
                // inside the using block still disposes the timer started above.
                if (testInfo == null)
                {
                    partial.Id = testRequest.Id;
                    partial.PercentageComplete = 100;
                    partial.EllappsedMilliseconds = 0;
                    partial.Result = TestResultType.Notavailable;

                    partialResponseFunction?.Invoke(partial);
                    
                    _lastSentElappsedMilliseconds = partial.EllappsedMilliseconds;
                    _lastSentPercentageCompleted = partial.PercentageComplete;
                    _messagesPerContractRequestSent++;
                    _testsExecuted++;

                    groupResultDescription = GroupResultDescription.NA;

                    timer.Stop();
                    return TranslationToken.TEST_RESULT_NA;
                }

                // The closure reads the partial variable, which outputAction reassigns, so
                // heartbeats resend the latest result.
                timer.Elapsed += (sender, e) =>
                                        {
                                            if (!cliRun.IsDiagRunning)
                                            {
                                                timer.Stop();
                                            }

                                            HandleTimer(partialResponseFunction, partial, watcher.ElapsedMilliseconds,
                                                        ModuleId, _lastSentElappsedMilliseconds);
                                        };


                Func<string, bool> outputAction = (line) =>
                                                    {
                                                        runningDiagnosticSuite.update(CLIParser.ParseLine<string>(line));
                                                        runningDiag.update(CLIParser.ParseLine<string>(line));

                                                        // Same skip rule as RunAllTests: no callback while
                                                        // the diagnostic is starting, or 100% before the
                                                        // Ended state.
                                                        if (partialResponseFunction == null && runningDiag.State == RunningDiagnostic.RunningState.CallingCLIInterface ||
                                                            runningDiag.Progress == 100 && runningDiag.State != RunningDiagnostic.RunningState.Ended)
                                                        {
                                                            _requestFromHandleTimer = false;
                                                            return true;
                                                        }

                                                        // testInfo is never null here, because the
                                                        // unparseable case returned earlier.
                                                        partial = CreateTestResult(testInfo, runningDiag, watcher);
                                                        if (!IsBlockedMessage(partial, runningDiag, line))
                                                        {
                                                            Logger.Log(Logger.LogSeverity.Info, string.Format("[partial] Line: {0}; Do-Scan: {1}; Test: {2}; Percentage: {3};", line, ModuleId, partial.Id, partial.PercentageComplete));
                                                            partialResponseFunction?.Invoke(partial);

                                                            _lastSentElappsedMilliseconds = partial.EllappsedMilliseconds;
                                                            _lastSentPercentageCompleted = partial.PercentageComplete;
                                                            _messagesPerContractRequestSent++;
                                                        }

                                                        _requestFromHandleTimer = false;
                                                        return true;
                                                    };

                string dataCollection = null;
                string appName = null;
                string appVersion = null;
                string appKey = null;

                if (metaData != null)
                {
                    metaData.TryGetValue("dataCollection", out dataCollection);
                    metaData.TryGetValue("appName", out appName);
                    metaData.TryGetValue("appVersion", out appVersion);
                    metaData.TryGetValue("appKey", out appKey);
                }

                var argument = new Arguments
                {
                    DataCollection = dataCollection,
                    AppName = appName,
                    AppVersion = appVersion,
                    AppKey = appKey,
                    ModuleName = ModuleId,
                    Resource = testRequest.GroupId,
                    DiagnosticId = testInfo.DiagnosticId,
                    ShortName = testInfo.ShortParameter
                };

                // Only one Arguments is built, with metadata values left null when absent.
                cliRun.RunDiagnostic(argument, outputAction, cancellationToken);

                _testsExecuted++;

                // Success only for an AnyFailedTest of "001"; anything else, including null, gives
                // Fail.
                if (runningDiagnosticSuite.AnyFailedTest != null && runningDiagnosticSuite.AnyFailedTest.Equals("001"))
                {
                    groupResultDescription = GroupResultDescription.Success;
                }
                else
                {
                    groupResultDescription = GroupResultDescription.Fail;
                }

                watcher.Stop();
                timer.Stop();


                return runningDiagnosticSuite.ResultCode;
            }
        }

        /// <summary>
        /// Decides whether a partial is held back. Nothing is blocked just after a heartbeat. A
        /// Running result strictly between 0 and 100% is blocked when less than 20000 ms have
        /// passed since the last send, or when it rose under 10 points. Example: last send at 5000
        /// ms and 30%, now 30000 ms and 35%, is blocked. At 42% it is sent.
        /// </summary>
        protected bool IsBlockedMessage(TestResult testResult, RunningDiagnostic runningDiag, string line)
        {
            if (_requestFromHandleTimer) return false;

            if (testResult.PercentageComplete > 0 && testResult.PercentageComplete < 100 && testResult.Result == TestResultType.Running)
            {
                if (testResult.EllappsedMilliseconds - _lastSentElappsedMilliseconds < 20000)
                {
                    Logger.Log(Logger.LogSeverity.Info, string.Format("[BLOCKED MESSAGE BY TIME] Messages Sent: {0}; Percentage: {1};", _messagesPerContractRequestSent, testResult.PercentageComplete));
                    return true;
                }

                if (testResult.PercentageComplete - _lastSentPercentageCompleted < 10)
                {
                    Logger.Log(Logger.LogSeverity.Info, string.Format("[BLOCKED MESSAGE BY PERCENTAGE] Messages Sent: {0}; Percentage: {1};", _messagesPerContractRequestSent, testResult.PercentageComplete));
                    return true;
                }
            }
            else
            {
                if (runningDiag.State == RunningDiagnostic.RunningState.CallingCLIInterface)
                {
                    Logger.Log(Logger.LogSeverity.Info, string.Format("[BLOCKED MESSAGE BEGIN STATE] Messages Sent: {0}; Percentage: {1};", _messagesPerContractRequestSent, testResult.PercentageComplete));
                    return true;
                }
                else if (runningDiag.State == RunningDiagnostic.RunningState.Ended && !line.Contains("FinishExecutionBlock"))
                {
                    Logger.Log(Logger.LogSeverity.Info, string.Format("[BLOCKED MESSAGE END STATE] Messages Sent: {0}; Percentage: {1};", _messagesPerContractRequestSent, testResult.PercentageComplete));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a heartbeat only when at least 50000 ms have passed since the last send. Example:
        /// last send at 12000 ms; a tick at 60000 gives 48000 and waits, and a tick at 70000 gives
        /// 58000 and sends.
        /// </summary>
        private void HandleTimer(Action<TestResult> partialResponseFunction, TestResult partial, long elapsedMilliseconds, string moduleId, long lastSentElappsedMilliseconds)
        {
            if (elapsedMilliseconds - lastSentElappsedMilliseconds >= 50000)
            {
                _requestFromHandleTimer = true;
                // The last-sent markers take the time of this send, so the next heartbeat is
                // measured from it.
                _lastSentElappsedMilliseconds = elapsedMilliseconds;
                _lastSentPercentageCompleted = partial.PercentageComplete;

                // The shared result object's elapsed time is overwritten before sending, so the
                // heartbeat carries the current time with the last known percentage.
                partial.EllappsedMilliseconds = elapsedMilliseconds;

                if (partialResponseFunction != null)
                {
                    partialResponseFunction(partial);
                }

                _messagesPerContractRequestSent++;

                Logger.Log(Logger.LogSeverity.Info, string.Format("[partial still working] Do-Scan: {0}; Test: {1}; Percentage: {2};", moduleId, partial.Id, partial.PercentageComplete));
            }
        }

        /// <summary>
        /// Carries every finished group, with progress computed from the shared counters at this
        /// moment.
        /// </summary>
        private ScanResponse CreateLastResponse(List<GroupResult> groupResultList, int currentLoop)
        {
            return new ScanResponse
                            {
                                PercentageComplete = calculateScanProgress(),
                                CurrentLoop = currentLoop,
                                GroupResults = groupResultList
                            };
        }

        /// <summary>
        /// Carries only the one group being updated, with the same counter-based progress.
        /// </summary>
        private ScanResponse CreateIntermediateResponse(GroupResult groupResult, int currentLoop)
        {
            return new ScanResponse
                            {
                                PercentageComplete = calculateScanProgress(),
                                CurrentLoop = currentLoop,
                                GroupResults = new List<GroupResult> { groupResult }
                            };
        }

        /// <summary>
        /// Builds a result for the test from the parsed progress and the stopwatch time. A final
        /// result type is set only at 100% in the Ended state, and every other state reports
        /// Running.
        /// </summary>
        private static TestResult CreateTestResult(TestInformation testInfo, RunningDiagnostic runningDiag, Stopwatch watcher)
        {
            var response = new TestResult
            {
                Id = testInfo.OriginalValue,
                PercentageComplete = runningDiag.Progress,
                EllappsedMilliseconds = watcher.ElapsedMilliseconds
            };

            // Test finished
            if (runningDiag.Progress == 100 && runningDiag.State == RunningDiagnostic.RunningState.Ended)
            {
                TestResultType resultType = TestResultType.Notavailable;
                // The result text is title-cased with the current culture before matching enum
                // names, so "notavailable" becomes "Notavailable".
                Enum.TryParse(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(runningDiag.ResultString), out resultType);
                response.Result = resultType;
            }
            // Test is running
            else
            {
                response.Result = TestResultType.Running;
            }

            return response;
        }

        /// <summary>
        /// Completes a cancelled scan's response. A requested group with no result gets an empty
        /// GroupResult. Tests under 100% that are Running or Inqueue become Notcomplete, and
        /// requested tests with no result are added as Notcomplete at 0% with the cancelled
        /// description. Example: tests A, B and C with only A reported Running at 40% end as A
        /// Notcomplete, B and C cancelled.
        /// </summary>
        private static void AppendCancelledTests(IEnumerable<IGrouping<string, TestRequest>> orderedTests, ref ScanResponse scanResponse)
        {
            if (scanResponse.GroupResults == null)
            {
                scanResponse.GroupResults = new List<GroupResult>();
            }

            // Add new GroupResults
            foreach (var kv in orderedTests)
            {
                if (scanResponse.GroupResults.SingleOrDefault(groupResult => groupResult.Id == kv.Key) == null)
                {
                    scanResponse.GroupResults.Add(new GroupResult
                                                      {
                                                          Id = kv.Key
                                                      });
                }
                
            }

            // Iterate through the current groups
            foreach (var group in scanResponse.GroupResults)
            {
                // Starts with every requested test of this group. Each test that already has a
                // result adds a Where filter, and the filters run lazily in the final loop.
                var hashTests = orderedTests.Where(g => g.Key == group.Id).SelectMany(g => g);

                if (group.TestResults == null)
                {
                    group.TestResults = new List<TestResult>();
                }

                // Iterate through the current tests
                foreach (var test in group.TestResults)
                {
                    if (test.PercentageComplete < 100)
                    {
                        if (test.Result == TestResultType.Running || test.Result == TestResultType.Inqueue)
                        {
                            test.Result = TestResultType.Notcomplete;
                        }
                    }

                    hashTests = hashTests.Where(t => t.Id != test.Id);
                }

                foreach (var test in hashTests)
                {
                    group.TestResults.Add(new TestResult { EllappsedMilliseconds = 0, Id = test.Id, PercentageComplete = 0, Result = TestResultType.Notcomplete, Description = TranslationToken.TEST_RESULT_CANCELLED });
                }
            }
        }

        /// <summary>
        /// Calculate total progress of the DoScan.
        /// </summary>
        private int calculateScanProgress()
        {
            // Truncates toward zero: 2 of 3 tests gives 66.66, which is returned as 66.
            float percentProgress = 100f * ((float)_testsExecuted / _testCount);
            Logger.Log(Logger.LogSeverity.Info, string.Format("Do-Scan Percent Completed: {0} TestCount {1} executed {2}", percentProgress, _testCount, _testsExecuted));
            return (int)(percentProgress);
        }

        #endregion

        /// <summary>
        /// Values derived by CategoryForTestGroup. ApplyGetItemsToScan passes Id to the CLI calls
        /// and copies all three into CategoryInformation.
        /// </summary>
        protected class CategoryData
        {
            public string Name
            {
                get;
                set;
            }

            public string Id
            { 
                get; 
                set; 
            }

            public string Description
            { 
                get; 
                set; 
            }
        }

        /// <summary>
        /// Runs ApplyGetItemsToScan on the thread pool after trimming line breaks from the
        /// parameter. A nonzero exit code becomes FailureData built from that code alone, and zero
        /// sends the serialized availability data. The token passed to Task.Run only prevents the
        /// work from starting.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetItemsToScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            string sanitizedParameter = StringUtils.TrimLineBreak(request.Command.Parameter);
            BrokerResponseTask brokerTask = await Task.Run(() => 
            {
                ContractResponse contractResponse = new ContractResponse() { ContractVersion = this.ContractVersion };
                BrokerResponseTask brokerResponseTask = new BrokerResponseTask()
                {
                    IsComplete = true,
                    PercentageComplete = 100
                };
                Tuple<int, string> result = this.ApplyGetItemsToScan(sanitizedParameter);
                if (result.Item1 != 0)
                {
                    contractResponse.FailureData = ResponseHelper.CreateFailureDataFromExitCode(result.Item1 );
                }
                else
                {
                    contractResponse.Response = new ResponseData()
                    {
                        Data = result.Item2,
                        DataType = ContractConstants.Get.DataTypeScanAvailability
                    };
                }

                brokerResponseTask.ContractResponse = contractResponse;
                return brokerResponseTask;
            }, cancellationToken);
            
            // Stop the CLI working thread when ICC receives a GetItems.
            CLIRun.Instance.Stop();
            return brokerTask;
        }

        /// <summary>
        /// The parameter is deserialized before Task.Run, so malformed input throws on the calling
        /// path before any work is queued.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.GetPreScanInformation(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            string commandParameter = StringUtils.TrimLineBreak(request.Command.Parameter);
            PreScanInformationRequest preScanRequest = Serializer.Deserialize<PreScanInformationRequest>(commandParameter);
            BrokerResponseTask brokerResponseTask = await Task.Run(() => new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = this.ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = Serializer.Serialize(this.ApplyGetPreScanInformation(preScanRequest)),
                        DataType = ContractConstants.Get.DataTypePreScanInformationResponse
                    }
                }
            }, cancellationToken);
            
            // Stop the CLI working thread.
            CLIRun.Instance.Stop();
            return brokerResponseTask;
        }

        /// <summary>
        /// Reads IsDiagRunning once, uses the same value in the response and the log, and returns
        /// an already completed task.
        /// </summary>
        private Task<BrokerResponseTask> GetAndReplyStatusInformationAsync(ContractRequest request)
        {
            CLIRun cliManager = CLIRun.Instance;
            Logger.Log(Logger.LogSeverity.Info, "[Begin] Get-Status");
            bool isDiagRunning = cliManager.IsDiagRunning;
            BrokerResponseTask brokerResponseTask = new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100
            };
            HardwareScanStatusResponse hardwareStatusResponse = new HardwareScanStatusResponse()
            {
                IsScanInProgress = isDiagRunning
            };
            brokerResponseTask.ContractResponse = new ContractResponse()
                                                        {
                                                            ContractVersion = ContractVersion,
                                                            Response = new ResponseData()
                                                                            {
                                                                                DataType = ContractConstants.Get.DataTypeHardwareScanStatusResponse,
                                                                                Data = Serializer.Serialize(hardwareStatusResponse)
                                                                            }
                                                        };
            
            Logger.Log(Logger.LogSeverity.Info, String.Format("[End] Get-Status ended with status {0}", isDiagRunning));
            return Task.FromResult(brokerResponseTask);
        }

        /// <summary>
        /// Wraps ApplyDoScan for the broker. Each intermediate ScanResponse is serialized into a
        /// BrokerResponseTask with IsComplete false and sent through intermediateResponseFunction.
        /// The final reply is complete at 100%, or at 0% with no ContractResponse when a
        /// TaskCanceledException reaches the catch below.
        /// </summary>
        async Task<BrokerResponseTask> IHardwareScanResponder.DoScan(ContractRequest request, Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            string commandParameter = StringUtils.TrimLineBreak(request.Command.Parameter);
            ScanRequest scanRequest = Serializer.Deserialize<ScanRequest>(commandParameter);
            // Returns false once the token is cancelled, which makes ApplyDoScan stop with
            // TaskCanceledException. With no intermediate function the scan always continues, and
            // otherwise the scan continues only while that function returns true.
            Func<ScanResponse, bool> responseFunctionWrapper = (scanResponse) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                ContractResponse contractResponse = new ContractResponse
                                                    {
                                                        ContractVersion = this.ContractVersion,
                                                        Response = new ResponseData {                                                        
                                                            Data = Serializer.Serialize(scanResponse)
                                                        }
                                                    };

                BrokerResponseTask brokerTask = new BrokerResponseTask
                                                {
                                                    IsComplete = false,
                                                    PercentageComplete = scanResponse.PercentageComplete,
                                                    ContractResponse = contractResponse
                                                };

                return (intermediateResponseFunction == null) || intermediateResponseFunction(Serializer.Serialize(brokerTask));
            };

            BrokerResponseTask brokerResponseTask = await Task.Run(() => 
            {
                try
                {
                    ContractResponse contractResponse = new ContractResponse() { ContractVersion = this.ContractVersion };
                    // A diagnostic already running in the CLI singleton makes the reply carry the
                    // AnotherInstanceIsRunning failure, and no scan is started.
                    if (CLIRun.Instance.IsDiagRunning)
                    {
                        // Self Test Already Running
                        contractResponse.FailureData = ResponseHelper.CreateFailureDataFromExitCode((int)HardwareScanExitCode.AnotherInstanceIsRunning);
                    }
                    else
                    {
                        contractResponse.Response = new ResponseData
                        {
                            Data = Serializer.Serialize(this.ApplyDoScan(scanRequest, responseFunctionWrapper, cancellationToken)),
                            DataType = ContractConstants.Get.DataTypeScanResponse
                        };
                    }

                    return new BrokerResponseTask
                    {
                        IsComplete = true,
                        PercentageComplete = 100,
                        ContractResponse = contractResponse
                    };
                }
                catch (TaskCanceledException)
                {
                    // This reply has no ContractResponse, only a completed task at 0%.
                    Logger.Log(Logger.LogSeverity.Info, "Do-Scan cancelled");
                    return new BrokerResponseTask
                    {
                        IsComplete = true,
                        PercentageComplete = 0
                    };
                }
            });

            // Stop the CLI working thread.
            CLIRun.Instance.Stop();

            return brokerResponseTask;
        }
    }
}
