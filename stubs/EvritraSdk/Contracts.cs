// Stand-in for the maker's HardwareScan contract assembly: the data types, enums and constants
// the plug-in exchanges with the host, with the members the plug-in uses. The constant values are
// this stand-in's own choice and are listed in the README.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Evritra.Modern.Contracts.HardwareScan
{
    public class ContractConstants
    {
        public static ContractConstants Get { get; } = new ContractConstants();

        public string ContractVersion => "2.0";

        public string CpuContractName => "SystemManagement.HardwareScan.Cpu";
        public string MemoryContractName => "SystemManagement.HardwareScan.Memory";
        public string MotherboardContractName => "SystemManagement.HardwareScan.Motherboard";
        public string PciExpressContractName => "SystemManagement.HardwareScan.PciExpress";
        public string StorageContractName => "SystemManagement.HardwareScan.Storage";
        public string WirelessContractName => "SystemManagement.HardwareScan.Wireless";
        public string AudioControllerContractName => "SystemManagement.HardwareScan.AudioController";

        // A module's key is found in the test ids the diagnostics CLI lists for it:
        // TEST_<NAME>:::<module number>.<diagnostic>.<test>:::<short>:::<supported>.
        public string StorageKey => ":::1.";
        public string MemoryKey => ":::2.";
        public string CpuKey => ":::3.";
        public string MotherboardKey => ":::4.";
        public string PciKey => ":::5.";
        public string WirelessKey => ":::6.";
        public string AudioControllerKey => ":::7.";

        public string CommandNameGetItemsToScan => "Get-ItemsToScan";
        public string CommandNameGetPreScanInformation => "Get-PreScanInformation";
        public string CommandNameDoScan => "Do-Scan";
        public string CommandNameGetStatus => "Get-Status";
        public string CommandNameGetFinalDoScanResponse => "Get-FinalDoScanResponse";
        public string CommandNameGetContractVersion => "Get-ContractVersion";
        public string CommandNameRegisterScheduleScan => "Register-ScheduleScan";
        public string CommandNameCancelScan => "Cancel-Scan";
        public string CommandNameGetDevicesRecoverBadSectors => "Get-DevicesRecoverBadSectors";
        public string CommandNameDoRecoverBadSectors => "Do-RecoverBadSectors";
        public string CommandNameGetPreviousResults => "Get-PreviousResults";
        public string CommandNameGetScanLog => "Get-ScanLog";
        public string CommandNameGetNextScans => "Get-NextScans";
        public string CommandNameDeleteScheduleScan => "Delete-ScheduleScan";
        public string CommandNameEditScheduledScan => "Edit-ScheduledScan";

        public string DataTypeScanAvailability => "ScanAvailabilityResponse";
        public string DataTypePreScanInformationResponse => "PreScanInformationResponse";
        public string DataTypeHardwareScanStatusResponse => "HardwareScanStatusResponse";
        public string DataTypeScanResponse => "ScanResponse";
        public string DataTypeItemsToScanResponse => "ItemsToScanResponse";
        public string DataTypeDoScanResponse => "DoScanResponse";
        public string DataTypeFinalDoScanResponse => "FinalDoScanResponse";
        public string DataTypePluginInfo => "PluginInfo";
        public string DataTypeCancelScanResponse => "CancelScanResponse";
        public string DataTypeScanScheduleResponse => "ScheduleScanResponse";
        public string DataTypeNextScans => "NextScans";
        public string DataTypeDoRecoverBadSectorsResponse => "DoRecoverBadSectorsResponse";
        public string DataTypePreviousResults => "PreviousResults";
    }

    public enum HardwareScanExitCode
    {
        Success = 0,
        Fail = 1,
        NotSupportedMachineModel = 2,
        NoSufficientPrivileges = 3,
        AnotherInstanceIsRunning = 4,
        InvalidParameters = 5,
        FailedToSaveOutput = 6,
        TestExecutionSuccess = 7,
        TestExecutionFailed = 8,
        TestExecutionAlert = 9,
        TestExecutionNotSupported = 10,
        TestExecutionIinvalid = 11,
        TestExecutionAborted = 12,
        SpecifiedModulesNotFound = 13,
        SpecifiedDevicesNotFound = 14,
        SpecifiedDiagnosticsNotFound = 15,
        SpecifiedTestsNotFound = 16,
        SpecifiedToolsNotFound = 17
    }

    public enum TestType { Quick, Extended, Full, Basic, Universal }

    public enum TestResultType
    {
        Unknown, NotRun, InProgress, Running, Inqueue, Notavailable, Notcomplete, Passed, Pass, Failed, Warning, Cancelled, ActionRequired,
        TEST_PASS, TEST_ABORT, TEST_FAIL, TEST_SKIPPED, TEST_WARNING,
        PASS, ABORT, FAIL, SKIP, WARNING
    }

    public enum OverallResultType
    {
        Unknown, Passed, Failed, Warning, Error, Cancelled,
        RESULT_PASS, RESULT_FAIL, RESULT_ABORT, RESULT_WARNING,
        PASS, FAIL, ABORT, WARNING
    }

    public enum ScanFrequency { None, Daily, Weekly, Monthly }

    public enum ScheduleFrequency { Once, Daily, Weekly, Monthly }

    public class Message
    {
        public enum SeverityType { Information, Warning, High, Critical }

        public string Id { get; set; }
        public string Description { get; set; }
        public SeverityType Severity { get; set; }
    }

    public class Point
    {
    }

    public class KeyValuePair
    {
        public KeyValuePair() { }

        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class ScanAvaliabilityRequest
    {
        public TestType TestGroup { get; set; }
    }

    public class ScanAvailabilityResponse
    {
        public CategoryInformation CategoryInformation { get; set; }
    }

    public class CategoryInformation
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string ImageData { get; set; }
        public string Module { get; set; }
        public List<Group> Groups { get; set; }
    }

    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Udi { get; set; }
        public string CLILogIdentifier { get; set; }
        public List<InfoSummary> MetaInformation { get; set; }
        public List<TestInformationSummary> Tests { get; set; }
    }

    public class InfoSummary
    {
        public string Name { get; set; }
        public string Index { get; set; }
        public string Value { get; set; }
    }

    public class TestInformationSummary
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string groupID { get; set; }
    }

    public class ItemsToScanResponse
    {
        public List<KeyValuePair> MapContractName { get; set; }
        public List<CategoryInformation> CategoryInformation { get; set; }
    }

    public class PreScanInformationRequest
    {
        public List<TestRequest> Tests { get; set; }
    }

    public class PreScanInformationResponse
    {
        public List<Message> Messages { get; set; }
    }

    public class TestRequest
    {
        public string Id { get; set; }
        public string GroupId { get; set; }
        public string ModuleName { get; set; }
    }

    public class ScanRequest
    {
        public TestType TestGroup { get; set; }
        public List<TestRequest> Tests { get; set; }
        public List<KeyValuePair> MetaData { get; set; }
    }

    public class DoScanRequest
    {
        public List<ScanRequest> Requests { get; set; }
        public List<CategoryInformation> CategoryInformation { get; set; }
        public List<string> LocalizedItems { get; set; }
    }

    public class ScanResponse
    {
        public int PercentageComplete { get; set; }
        public int CurrentLoop { get; set; }
        public List<GroupResult> GroupResults { get; set; }
    }

    public class DoScanResponse
    {
        public List<ScanResponse> Responses { get; set; }
        public string startDate { get; set; }
        public string finalResultCode { get; set; }
        public string resultDescription { get; set; }
        public int percentageComplete { get; set; }
    }

    public class GroupResult
    {
        public string Id { get; set; }
        public string ModuleName { get; set; }
        public string ResultCode { get; set; }
        public string ResultDescription { get; set; }
        public List<TestResult> TestResults { get; set; }
    }

    public class TestResult
    {
        public string Id { get; set; }
        public string ModuleName { get; set; }
        public string Description { get; set; }
        public long EllappsedMilliseconds { get; set; }
        public int PercentageComplete { get; set; }
        public TestResultType Result { get; set; }
    }

    public class HardwareScanStatusResponse
    {
        public bool IsScanInProgress { get; set; }
    }

    public class CancelScanResponse
    {
        public string CancelStatus { get; set; }
    }

    public class ScheduleScanResponse
    {
        public string Status { get; set; }
    }

    public class PluginInfo
    {
        public bool LegacyPlugin { get; set; }
        public string PluginVersion { get; set; }
    }

    public class ScheduleScanRequest
    {
        public int TaskID { get; set; }
        public string ScheduleTime { get; set; }
        public string[] ScheduleDate { get; set; }
        public ScanFrequency ScheduleFrequency { get; set; }
        public DoScanRequest ScanRequest { get; set; }
        public string NextExecutionDate { get; set; }
    }

    public class ScheduleScanEdit
    {
        public ScheduleScanRequest newScan { get; set; }
        public int oldScan { get; set; }
    }

    public class ScheduleScanDelete
    {
        public int TaskID { get; set; }
    }

    public class ScheduleScanSlots
    {
        public int numberOfSlots { get; set; } = 10;
        public bool[] slotAvailability { get; set; }
    }

    public class NextScans
    {
        public List<ScheduleScanRequest> ScheduleRequests { get; set; }
    }

    public class RecoverBadSectorsRequest
    {
        public List<int> Devices { get; set; }
    }

    public class RecoverBadSectorsResponse
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public TestResultType Status { get; set; }
        public int PercentageComplete { get; set; }
        public string ElapsedTime { get; set; }
        public int NumberOfSectors { get; set; }
        public int NumberOfBadSectors { get; set; }
        public int NumberOfNonFixedSectors { get; set; }
    }

    public class DoRecoverBadSectorsResponse
    {
        public List<RecoverBadSectorsResponse> Devices { get; set; }
    }

    public class PreviousResults
    {
        public bool hasPreviousResults { get; set; }
        public List<StorableCategory> modulesResults { get; set; }
        public ScanSummary scanSummary { get; set; }
    }

    public class StorableCategory
    {
        public string Id { get; set; }
        public CategoryInformation Information { get; set; }
        public ScanResponse Response { get; set; }
    }

    public class ScanSummary
    {
        public string FinalResultCode { get; set; }
        public string FinalResultCodeDescription { get; set; }
        public OverallResultType Result { get; set; }
        [XmlIgnore]
        public DateTimeOffset ScanDate { get; set; }
        [XmlElement("ScanDate")]
        public string ScanDateText { get => XmlDate.Write(ScanDate); set => ScanDate = XmlDate.Read(value); }
    }

    public class ScanLog
    {
        public List<ScanLogStorableCategory> modulesResults { get; set; }
        public ScanLogSummary scanSummary { get; set; }
    }

    public class ScanLogSummary
    {
        public string FinalResultCode { get; set; }
        public string FinalResultCodeDescription { get; set; }
        public OverallResultType Result { get; set; }
        [XmlIgnore]
        public DateTimeOffset ScanDate { get; set; }
        [XmlElement("ScanDate")]
        public string ScanDateText { get => XmlDate.Write(ScanDate); set => ScanDate = XmlDate.Read(value); }
        public ScanLogSummaryHeader SummaryHeader { get; set; }
    }

    public class ScanLogSummaryHeader
    {
        [XmlIgnore]
        public DateTimeOffset StartDate { get; set; }
        [XmlElement("StartDate")]
        public string StartDateText { get => XmlDate.Write(StartDate); set => StartDate = XmlDate.Read(value); }
        [XmlIgnore]
        public DateTimeOffset EndDate { get; set; }
        [XmlElement("EndDate")]
        public string EndDateText { get => XmlDate.Write(EndDate); set => EndDate = XmlDate.Read(value); }
        public List<NetworkInterfaceEntry> NetworkInterfaces { get; set; }
        public string MachineModel { get; set; }
        public string ProductName { get; set; }
        public string BiosVersion { get; set; }
        public string SerialNumber { get; set; }
        public string CliVersion { get; set; }
        public string PluginVersion { get; set; }
    }

    public class NetworkInterfaceEntry
    {
        public NetworkInterfaceEntry() { }

        public NetworkInterfaceEntry(string type, string name, string value)
        {
            Type = type;
            Name = name;
            Value = value;
        }

        public string Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ScanLogStorableCategory
    {
        public ScanLogStorableCategory() { }

        public ScanLogStorableCategory(string id, ScanLogResponse response, CategoryInformation information)
        {
            Id = id;
            Response = response;
            Information = information;
        }

        public string Id { get; set; }
        public CategoryInformation Information { get; set; }
        public ScanLogResponse Response { get; set; }
        public string[] LocalizedItems { get; set; }
    }

    public class ScanLogResponse
    {
        public ScanLogResponse() { }

        public ScanLogResponse(ScanResponse response)
        {
            PercentageComplete = response.PercentageComplete;
            CurrentLoop = response.CurrentLoop;
            GroupResults = response.GroupResults?.ConvertAll(g => new ScanLogGroupResult
            {
                Id = g.Id,
                ModuleName = g.ModuleName,
                ResultCode = g.ResultCode,
                ResultDescription = g.ResultDescription,
                TestResults = g.TestResults?.ConvertAll(t => new ScanLogTestResult
                {
                    Id = t.Id,
                    EllappsedMilliseconds = t.EllappsedMilliseconds,
                    Result = t.Result,
                    PercentageComplete = t.PercentageComplete
                })
            });
        }

        public int PercentageComplete { get; set; }
        public int CurrentLoop { get; set; }
        public List<ScanLogGroupResult> GroupResults { get; set; }
    }

    public class ScanLogGroupResult
    {
        public string Id { get; set; }
        public string ModuleName { get; set; }
        public string ResultCode { get; set; }
        public string ResultDescription { get; set; }
        public List<ScanLogTestResult> TestResults { get; set; }
    }

    public class ScanLogTestResult
    {
        public string Id { get; set; }
        public long EllappsedMilliseconds { get; set; }
        public TestResultType Result { get; set; }
        public int PercentageComplete { get; set; }
        public string Duration { get; set; }
        public List<string> Messages { get; set; }
        [XmlIgnore]
        public DateTimeOffset StartDate { get; set; }
        [XmlElement("StartDate")]
        public string StartDateText { get => XmlDate.Write(StartDate); set => StartDate = XmlDate.Read(value); }
    }

    /// <summary>
    /// XmlSerializer writes no content for a DateTimeOffset, so the dates above travel as
    /// round-trip text.
    /// </summary>
    static class XmlDate
    {
        public static string Write(DateTimeOffset date) => date.ToString("o");

        public static DateTimeOffset Read(string text) => DateTimeOffset.Parse(text, null, System.Globalization.DateTimeStyles.RoundtripKind);
    }
}
