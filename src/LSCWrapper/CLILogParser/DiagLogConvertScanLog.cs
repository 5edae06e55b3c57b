/*
 * Turns the last diagnostic run parsed by DiagLog into a ScanLog: a summary (final result code,
 * consolidated result, dates and a header with versions and network interfaces) plus a list of
 * categories, one per module token, each holding its groups and group results. ScanLogObject
 * drives the flow. It parses first, then builds the module results before the summary, in the
 * object initializer's textual order. That order matters because building module results sets the
 * fail flag that the summary's description reads. Null is returned when the registry holds no last
 * scan date or the parsed final result code is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log;
using Evritra.HardwareScanPlugin.Resources;
using Evritra.HardwareScanPlugin.Utils;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser
{
    public class DiagLogConvertScanLog
    {
        private readonly DiagLog _diagLog = new DiagLog();
        /// <summary>
        /// MakeTestResultList reads this map with the indexer, so a test status that is not one of
        /// these keys throws KeyNotFoundException and aborts the whole conversion.
        /// </summary>
        private readonly Dictionary<string, TestResultType> DiagLogResultToTestResultType = new Dictionary<string, TestResultType>
        {
            {DiagLogStatus.SUCCESS, TestResultType.PASS},
            {DiagLogStatus.ABORTED, TestResultType.ABORT},
            {DiagLogStatus.FAILED, TestResultType.FAIL},
            {DiagLogStatus.FAILURE, TestResultType.FAIL},
            {DiagLogStatus.SKIPPED, TestResultType.SKIP},
            {DiagLogStatus.NOT_APPLICABLE, TestResultType.SKIP},
            {DiagLogStatus.INVALID, TestResultType.SKIP},
            {DiagLogStatus.WARNING, TestResultType.WARNING},
        };

        /// <summary>
        /// Only MakeModuleResultObject sets this flag, when any group result description contains
        /// "FAIL". MakeScanSummaryObject reads it, so module results must be built first.
        /// </summary>
        private bool _finalResultDescriptionFail = false;

        public ScanLog ScanLogObject()
        {
            // Parsing fills the DiagLog fields that every builder below reads, so it has to run
            // before either check or conversion.
            _diagLog.ParseLastExecution(true);
            if (!string.IsNullOrEmpty(RegistryUtils.GetLastScanDate()) && !string.IsNullOrEmpty(_diagLog.FinalResultCode))
            {
                return new ScanLog()
                {
                    modulesResults = MakeModuleResultObject(),
                    scanSummary = MakeScanSummaryObject()
                };
            }
            // Both values are logged so the warning shows which of the two conditions left the
            // scan unconverted.
            Logger.Log(Logger.LogSeverity.Warning, "[scanLogObject] - FRC:" + _diagLog.FinalResultCode + " - ScanDate: " + RegistryUtils.GetLastScanDate());
            return null;
        }

        private ScanLogSummary MakeScanSummaryObject()
        {
            // DateTime.Parse and the DateTimeOffset.Parse calls in the header throw
            // FormatException if the logged start or end text cannot be parsed. ScanDate and
            // StartDate both come from the same start string.
            return new ScanLogSummary
            {
                FinalResultCode = _diagLog.FinalResultCode,
                FinalResultCodeDescription = _finalResultDescriptionFail ? "FINAL_RESULT_CODE_FAIL" : "FINAL_RESULT_CODE_SUCCESS",
                Result = ConsolidateScanResult(_diagLog.Modules),
                ScanDate = DateTime.Parse(_diagLog.StartDateAndTime),
                SummaryHeader = MakeScanLogSummaryHeader()
            };
        }

        private ScanLogSummaryHeader MakeScanLogSummaryHeader()
        {
            return new ScanLogSummaryHeader
            {
                BiosVersion = _diagLog.BIOSVersion,
                CliVersion = _diagLog.ApplicationVersion,
                PluginVersion = PluginInfoUtils.GetPluginVersion(),
                MachineModel = _diagLog.MachineModel,
                NetworkInterfaces = MakeNetworkInterfaces(),
                ProductName = _diagLog.ProductName,
                SerialNumber = _diagLog.SerialNumber,
                StartDate = DateTimeOffset.Parse(_diagLog.StartDateAndTime),
                EndDate = DateTimeOffset.Parse(_diagLog.EndDateAndTime)
            };
        }

        /// <summary>
        /// Each key is trimmed and split at its last space. The text before the space is the
        /// interface name, replaced by its translation when the dictionary has one, and the text
        /// after it is the position. For example, "Ethernet 2" gives name "Ethernet" and position
        /// "2". A key with no inner space produces an entry with all three fields empty, not a
        /// skipped entry.
        /// </summary>
        private List<NetworkInterfaceEntry> MakeNetworkInterfaces()
        {
            return _diagLog.NetworkInterfaces.Select(x =>
            {
                var resultKey = x.Key.Trim();
                var resultPosition = resultKey.LastIndexOf(' ');
                if (resultPosition > 0)
                {
                    resultKey = x.Key.Substring(0, resultPosition);
                    var position = x.Key.Substring(resultPosition + 1);
                    if (TranslationToken.NETWORK_INTERFACE_DICTIONARY.ContainsKey(resultKey))
                    {
                        resultKey = TranslationToken.NETWORK_INTERFACE_DICTIONARY[resultKey];
                    }
                    return new NetworkInterfaceEntry(position, resultKey, x.Value);
                }
                return new NetworkInterfaceEntry("", "", "");
            }
            ).ToList();
        }

        private OverallResultType ConsolidateScanResult(List<DiagLogModule> moduleList)
        {
            // The seed is a new status, which is updated in place and returned, so it accumulates
            // the most relevant status of all modules, and success when there are none.
            string moduleResult = moduleList.Select(module => module.Status).Aggregate(new DiagLogStatus(), (overallStatus, moduleStatus) =>
            {
                overallStatus.UpdateStatusIfMoreRelevant(moduleStatus.ToString());
                return overallStatus;
            }).ToString();

            // The aggregated status is matched as lower-case text. Failure and failed map to FAIL,
            // aborted to ABORT and warning to WARNING. Every other value, including unknown text,
            // yields PASS.
            switch (moduleResult)
            {
                case "failure":
                case "failed":
                    return OverallResultType.FAIL;
                case "aborted":
                    return OverallResultType.ABORT;
                case "warning":
                    return OverallResultType.WARNING;
                case "success":
                case "skipped":
                case "not_applicable":
                    return OverallResultType.PASS;
                default:
                    return OverallResultType.PASS;
            }
        }

        /// <summary>
        /// Modules are grouped by Token, matched against the category's Name, which holds the token
        /// unchanged. The first module with a token creates the category, and its group and group
        /// result keep Id "0". Each later module with the same token takes the group count before
        /// it is added as its Id. Three modules sharing a token therefore get ids "0", "1" and "2".
        /// </summary>
        private List<ScanLogStorableCategory> MakeModuleResultObject()
        {
            var categoryResultList = new List<ScanLogStorableCategory>();
            foreach (var module in _diagLog.Modules)
            {
                var categoryGroup = MakeGroupScanLog(module);
                var categoryGroupResult = MakeGroupResultScanLog(module);
                // Group result descriptions are only ever "GROUP_RESULT_FAIL" or
                // "GROUP_RESULT_SUCCESS", so this test is true exactly when some test in the
                // module has a status starting with "fail".
                if (categoryGroupResult.ResultDescription.Contains("FAIL"))
                {
                    _finalResultDescriptionFail = true;
                }

                var category = categoryResultList.Find(sc => sc.Information.Name == module.Token);
                if (category == null)
                {
                    category = new ScanLogStorableCategory()
                    {
                        Id = module.Token,
                        Information = MakeCategoryInformationObject(module.Token, categoryGroup),
                        Response = MakeScanResponse(categoryGroupResult)
                    };
                    categoryResultList.Add(category);
                }
                else
                {
                    var groupCount = category.Information.Groups.Count();
                    categoryGroup.Id = groupCount.ToString();
                    categoryGroupResult.Id = groupCount.ToString();
                    category.Information.Groups.Add(categoryGroup);
                    category.Response.GroupResults.Add(categoryGroupResult);
                }
            }

            return categoryResultList;
        }

        /// <summary>
        /// Percentage and loop are constants, and the response starts with only the given group
        /// result. MakeModuleResultObject appends later groups for the same token to GroupResults.
        /// </summary>
        private ScanLogResponse MakeScanResponse(ScanLogGroupResult groupResult)
        {
            ScanLogResponse scanResponse = new ScanLogResponse()
            {
                PercentageComplete = 100,
                CurrentLoop = 1,
                GroupResults = new List<ScanLogGroupResult>() { groupResult }
            };
            return scanResponse;
        }

        /// <summary>
        /// Name keeps the token's case, which is what MakeModuleResultObject searches on, while Id
        /// is the lower-cased token.
        /// </summary>
        private CategoryInformation MakeCategoryInformationObject(string token, Group group)
        {
            var category = new CategoryInformation()
            {
                Name = token,
                Id = token.ToLower(),
                Groups = new List<Group>() { group }
            };
            return category;
        }


        /// <summary>
        /// Each summary Id is "TEST_" plus the test name, the same form MakeTestResultList uses, so
        /// a test's information and its result share an Id.
        /// </summary>
        private List<TestInformationSummary> MakeTestInformationSummaryObject(DiagLogModule module)
        {
            var infoTestList = new List<TestInformationSummary>();
            foreach (var infoTest in module.Tests)
            {
                infoTestList.Add(new TestInformationSummary
                {
                    Id = "TEST_" + infoTest.Name,
                    Name = infoTest.Name,
                    Description = infoTest.Name + "_DESCRIPTION"
                });
            }
            return infoTestList;
        }

        /// <summary>
        /// Properties are added first, with an empty index, leaving out the DISPLAY_NAME property.
        /// Resources follow, named by their Key and keeping their Index, leaving out any whose Name
        /// starts with "SMART".
        /// </summary>
        private List<InfoSummary> MakeInfoSummaryObject(DiagLogModule module)
        {
            var metaInformation = new List<InfoSummary>();

            foreach (DiagLogProperty metaInfo in module.Properties)
            {
                if (metaInfo.Key != "DISPLAY_NAME")
                {
                    metaInformation.Add(new InfoSummary
                    {
                        Name = metaInfo.Key,
                        Index = "",
                        Value = metaInfo.Value
                    });
                }
            }

            foreach (DiagLogResource metaInfo in module.Resources)
            {
                if (!metaInfo.Name.StartsWith("SMART"))
                {
                    metaInformation.Add(new InfoSummary
                    {
                        Name = metaInfo.Key,
                        Index = metaInfo.Index,
                        Value = metaInfo.Value
                    });
                }
            }
            return metaInformation;
        }

        /// <summary>
        /// Id "0" stands for the first group of a category. MakeModuleResultObject overwrites it
        /// when this module joins an existing token.
        /// </summary>
        private Group MakeGroupScanLog(DiagLogModule module)
        {
            var group = new Group()
            {
                Id = "0",
                Name = module.Name,
                Tests = MakeTestInformationSummaryObject(module),
                Udi = module.UDI,
                MetaInformation = MakeInfoSummaryObject(module)
            };
            return group;
        }

        /// <summary>
        /// Statuses "failed" and "failure" both start with "fail" and mark the group as failed.
        /// Aborted or warning tests leave it as success.
        /// </summary>
        private ScanLogGroupResult MakeGroupResultScanLog(DiagLogModule module)
        {
            var groupResult = new ScanLogGroupResult()
            {
                Id = "0",
                ModuleName = module.Token.ToLower(),
                ResultCode = module.ResultCode,
                ResultDescription = module.Tests.Any(infoTest => infoTest.Status.StartsWith("fail")) ? "GROUP_RESULT_FAIL" : "GROUP_RESULT_SUCCESS",
                TestResults = MakeTestResultList(module)
            };
            return groupResult;
        }

        /// <summary>
        /// Elapsed milliseconds is always 0 here, and Duration carries the test's logged duration.
        /// ExecutionTime becomes the start date, and the result type comes from the status map.
        /// </summary>
        private List<ScanLogTestResult> MakeTestResultList(DiagLogModule module)
        {
            var scanLogTestResults = new List<ScanLogTestResult>();
            foreach (var diagLogModuleTest in module.Tests)
            {
                scanLogTestResults.Add(new ScanLogTestResult
                {
                    Id = "TEST_" + diagLogModuleTest.Name,
                    EllappsedMilliseconds = 0,
                    Result = DiagLogResultToTestResultType[diagLogModuleTest.Status],
                    PercentageComplete = 100,
                    Duration = diagLogModuleTest.Duration,
                    Messages = diagLogModuleTest.Messages,
                    StartDate = diagLogModuleTest.ExecutionTime
                });
            }
            return scanLogTestResults;
        }
    }
}
