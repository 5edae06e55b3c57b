/*
 * Turns the last scan run recorded in the CLI log into the PreviousResults contract.
 * PreviousResultObject has DiagLog read the log, then builds the per-category module results and
 * the scan summary from DiagLog.Modules. Module results are built first because that pass sets
 * _finalResultDescriptionFail, which the summary then reads. Modules are grouped into categories
 * by token, and each test status string is translated through DiagLogResultToTestResultType.
 * Nothing is returned unless a last scan date is stored and the log yields a final result code.
 */
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log;
using Evritra.HardwareScanPlugin.Utils;
using Evritra.Modern.Contracts.HardwareScan;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser
{
    public class DiagLogConvert
    {
        /// <summary>
        /// Object that represents the LDLOGPARSER CLI log contents.
        /// </summary>
        private DiagLog _diagLog = new DiagLog();
        /// <summary>
        /// Set to true when any module's group result reads as a failure; nothing resets it, so it
        /// stays true for later calls on the same instance.
        /// </summary>
        private bool _finalResultDescriptionFail = false;
        /// <summary>
        /// Keys are matched against the test status that DiagLogModuleTest.Parse lower-cases; an
        /// indexer lookup with a status not listed here throws KeyNotFoundException in
        /// MakeTestResultList.
        /// </summary>
        private Dictionary<string, TestResultType> DiagLogResultToTestResultType = new Dictionary<string, TestResultType>()
        {
            { DiagLogStatus.SUCCESS, TestResultType.TEST_PASS },
            { DiagLogStatus.ABORTED, TestResultType.TEST_ABORT },
            { DiagLogStatus.FAILED, TestResultType.TEST_FAIL },
            { DiagLogStatus.FAILURE, TestResultType.TEST_FAIL },
            { DiagLogStatus.SKIPPED, TestResultType.TEST_SKIPPED },
			{ DiagLogStatus.NOT_APPLICABLE, TestResultType.TEST_SKIPPED },
			{ DiagLogStatus.INVALID, TestResultType.TEST_SKIPPED },
            { DiagLogStatus.WARNING, TestResultType.TEST_WARNING }
        };
           
        /// <summary>
        /// Returns a PreviousResults object that represents the last execution of the scan
        /// </summary>
        /// <returns>PreviousResults object</returns>
        public PreviousResults PreviousResultObject()
        {
            // Passing true makes DiagLog keep the log block whose start date matches the stored
            // last scan date, instead of simply the final block.
            _diagLog.ParseLastExecution(true);
            // A non-empty FinalResultCode also means the log content is non-empty, so
            // DiagLog.Modules returns a list rather than null for the builders below.
            if (!string.IsNullOrEmpty(RegistryUtils.GetLastScanDate()) && !string.IsNullOrEmpty(_diagLog.FinalResultCode))
            {
                // Object initializer assignments run in order, so MakeModuleResultObject sets
                // _finalResultDescriptionFail before MakeScanSummaryObject reads it; swapping
                // these two lines would give the summary a stale description.
                PreviousResults previousResult = new PreviousResults
                {
                    hasPreviousResults = true,
                    modulesResults = MakeModuleResultObject(),
                    scanSummary = MakeScanSummaryObject(),
                };

                return previousResult;
            }

            // With no stored scan date, or no final result code in the selected block, callers get
            // null instead of an empty object.
            return null;
        }

        /// <summary>
        /// Create and fill the ScanSummary object by parsing the log file
        /// </summary>
        /// <returns>ScanSummary object</returns>
        private ScanSummary MakeScanSummaryObject()
        {
            ScanSummary scanSummary = new ScanSummary();

            scanSummary.FinalResultCode = _diagLog.FinalResultCode;
            scanSummary.FinalResultCodeDescription = _finalResultDescriptionFail ?
                "FINAL_RESULT_CODE_FAIL" :
                "FINAL_RESULT_CODE_SUCCESS";
            scanSummary.Result = ConsolidateScanResult(_diagLog.Modules);
            // DateTime.Parse needs the header's start date; when the header has none,
            // StartDateAndTime is empty and Parse throws FormatException.
            scanSummary.ScanDate = System.DateTime.Parse(_diagLog.StartDateAndTime);

            return scanSummary;
        }

        private OverallResultType ConsolidateScanResult(List<DiagLogModule> moduleList)
        {
            // A new status is the accumulator, so an empty module list gives success and no
            // module's own status is changed.
            DiagLogStatus statusResult = moduleList.Select(module => module.Status)
                .Aggregate(new DiagLogStatus(),
                    (overallStatus, moduleStatus) =>
                    {
                        overallStatus.UpdateStatusIfMoreRelevant(moduleStatus.ToString());
                        return overallStatus;
                    });

            // Only the consolidated status string matters here: both failure spellings map to
            // RESULT_FAIL, and skipped, not-applicable and any unlisted status count as a pass.
            switch (statusResult.ToString())
            {
                case "failure":
                case "failed":
                    return OverallResultType.RESULT_FAIL;
                case "aborted":
                    return OverallResultType.RESULT_ABORT;
                case "warning":
                    return OverallResultType.RESULT_WARNING;
                case "success":
                case "skipped":
                case "not_applicable":
                    return OverallResultType.RESULT_PASS;
                default:
                    return OverallResultType.RESULT_PASS;
            }
        }

        /// <summary>
        /// Create and fill the category list by parsing the log file
        /// </summary>
        /// <returns>List of StorableCategory objects</returns>
        private List<StorableCategory> MakeModuleResultObject()
        {
            List<StorableCategory> categoryList = new List<StorableCategory>();

            // Reads DiagLog.Modules again, which parses the module section anew on every access.
            foreach (DiagLogModule module in _diagLog.Modules)
            {
                Group g = MakeGroup(module);

                GroupResult gr = MakeGroupResult(module);
                // A single module with a failed test makes the whole summary description
                // FINAL_RESULT_CODE_FAIL.
                if (gr.ResultDescription.Contains("FAIL"))
                {
                    _finalResultDescriptionFail = true;
                }

                // Categories are keyed by module token, because Information.Name holds the token;
                // a later module with the same token joins the existing category instead of making
                // a new one.
                StorableCategory category = categoryList.Find(sc => sc.Information.Name == module.Token);

                if (category == null)
                {
                    category = new StorableCategory();
                    category.Id = module.Token;
                    category.Information = MakeCategoryInformationObject(module.Token, g);
                    category.Response = MakeScanResponse(gr);

                    categoryList.Add(category);
                }
                else
                {
                    // The added group and its result take the current group count as Id: the first
                    // module of a token keeps "0", the second gets "1", the third "2", so Groups
                    // and GroupResults stay aligned by index.
                    int n = category.Information.Groups.Count();
                    g.Id = n.ToString();
                    gr.Id = n.ToString();
                    category.Information.Groups.Add(g);
                    category.Response.GroupResults.Add(gr);
                }

            }

            return categoryList;
        }

        private ScanResponse MakeScanResponse(GroupResult groupResult)
        {
            ScanResponse scanResponse = new ScanResponse();

            // Results come from a finished log, so the response is reported as 100 percent
            // complete on a single loop.
            scanResponse.PercentageComplete = 100;
            scanResponse.CurrentLoop = 1;
            scanResponse.GroupResults = new List<GroupResult>() { groupResult };

            return scanResponse;
        }

        private CategoryInformation MakeCategoryInformationObject(string token, Group group)
        {
            // Name keeps the token as written, while Id is its lower-case form, the same form as
            // GroupResult.ModuleName.
            return new CategoryInformation()
            {
                Name = token,
                Id = token.ToLower(),
                Groups = new List<Group>() { group }
            };
        }

        private List<TestInformationSummary> MakeTestInformationSummaryObject(DiagLogModule module)
        {
            List<TestInformationSummary> list = new List<TestInformationSummary>();

            foreach (DiagLogModuleTest diagLogTest in module.Tests)
            {
                // Test Ids use the same TEST_ prefix as MakeTestResultList, so the summary and the
                // result for one test share an Id.
                list.Add(new TestInformationSummary
                {
                    Id = "TEST_" + diagLogTest.Name,
                    Name = diagLogTest.Name,
                    Description = diagLogTest.Name + "_DESCRIPTION"
                });
            }
            return list;
        }

        private List<InfoSummary> MakeInfoSummaryObject(DiagLogModule module)
        {
            List<InfoSummary> list = new List<InfoSummary>();

            foreach (DiagLogProperty diagLogProperty in module.Properties)
            {
                // DISPLAY_NAME is left out because the group's Name already comes from that line
                // in DiagLogModule.Parse.
                if (diagLogProperty.Key != "DISPLAY_NAME")
                {
                    list.Add(new InfoSummary { Name = diagLogProperty.Key, Index = "", Value = diagLogProperty.Value });
                }
            }

            foreach (DiagLogResource diagLogResource in module.Resources)
            {
                // Resources whose name starts with SMART are left out; kept resources carry their
                // own Index, while properties get an empty one.
                if(!(diagLogResource.Name.StartsWith("SMART")))
                {
                    list.Add(new InfoSummary { Name = diagLogResource.Key, Index = diagLogResource.Index, Value = diagLogResource.Value });
                }
            }

            return list;
        }

        private Group MakeGroup(DiagLogModule module)
        {
            // Id starts at "0"; MakeModuleResultObject renumbers it when the module joins an
            // existing category.
            return new Group
            {
                Id = "0",
                Name = module.Name,
                Tests = MakeTestInformationSummaryObject(module),
                Udi = module.UDI,
                MetaInformation = MakeInfoSummaryObject(module)
            };
        }

        private GroupResult MakeGroupResult(DiagLogModule module)
        {
            GroupResult gr = new GroupResult();
            gr.Id = "0";
            gr.ModuleName = module.Token.ToLower();
            gr.ResultCode = module.ResultCode;
            // Test statuses are lower-cased, so a failed test reads "failed" or "failure".
            gr.ResultDescription = module.Tests.Any(infoTest => infoTest.Status.StartsWith("fail")) ?
                "GROUP_RESULT_FAIL" : "GROUP_RESULT_SUCCESS";
            gr.TestResults = MakeTestResultList(module);

            return gr;
        }

        private List<TestResult> MakeTestResultList(DiagLogModule module)
        {
            List<TestResult> testResults = new List<TestResult>();

            foreach (DiagLogModuleTest diagLogModuleTest in module.Tests)
            {
                // Each status is looked up in DiagLogResultToTestResultType; elapsed time is
                // reported as 0 and completion as 100 for every test.
                testResults.Add(new TestResult
                {
                    Id = "TEST_" + diagLogModuleTest.Name,
                    EllappsedMilliseconds = 0,
                    Result = DiagLogResultToTestResultType[diagLogModuleTest.Status],
                    PercentageComplete = 100
                });
            }

            return testResults;
        }
    }
}
