/*
 * Registers, lists, edits and deletes scheduled scans on the main contract, and runs a due
 * schedule through the plugin's registry event. Each schedule is saved as a file in
 * BaseContract.kSchedulePath and gets task files under Tasks, which the tests read back for their
 * start times. xUnit builds a new instance for every test, so the constructor clears both folders
 * before each one. Register waits a second before saving, and NextScans reads the saved schedules
 * back as the plugin lists them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evritra.HardwareScanPlugin.Modules;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient.Models;
using Xunit;

namespace Evritra.HardwareScanPlugin.Tests
{
    public class ScheduleTests
    {
        private readonly Host host = new Host();
        /// <summary>
        /// Task files are read from here; names such as ZenneTo_RegisterTask1 end in the schedule's
        /// task number.
        /// </summary>
        private static readonly string Tasks = Path.Combine(Host.Directory, "system32", "Tasks", "Evritra", "ImController", "Plugins");

        /// <summary>Each test starts on a machine without schedules or tasks.</summary>
        public ScheduleTests()
        {
            foreach (var file in Directory.GetFiles(BaseContract.kSchedulePath))
            {
                File.Delete(file);
            }
            if (Directory.Exists(Path.Combine(Host.Directory, "system32", "Tasks")))
            {
                Directory.Delete(Path.Combine(Host.Directory, "system32", "Tasks"), true);
            }
        }

        private static ScheduleScanRequest Schedule(ScanFrequency frequency, DateTime at)
        {
            return new ScheduleScanRequest
            {
                ScheduleFrequency = frequency,
                ScheduleTime = at.ToString("HH:mm", CultureInfo.InvariantCulture),
                ScheduleDate = new[] { at.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), at.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) },
                ScanRequest = new DoScanRequest
                {
                    Requests = new List<ScanRequest> { new ScanRequest { Tests = new List<TestRequest> { new TestRequest { Id = "TEST_CPU_AES_TEST:::3.1.7:::aes:::1", GroupId = "0", ModuleName = "cpu" } } } },
                    LocalizedItems = new List<string> { "CPU" }
                }
            };
        }

        private string Register(ScheduleScanRequest request)
        {
            // A schedule's file is named after the second it is saved in.
            Thread.Sleep(1000);
            // Without this wait, two registrations in the same second would get the same file
            // name.
            return host.Request<ScheduleScanResponse>(Host.Modern, ContractConstants.Get.CommandNameRegisterScheduleScan, request).Status;
        }

        private List<ScheduleScanRequest> NextScans() => host.Request<NextScans>(Host.Modern, ContractConstants.Get.CommandNameGetNextScans).ScheduleRequests;

        /// <summary>
        /// Matching on the local name avoids naming the task XML's namespace; the first
        /// StartBoundary found is returned.
        /// </summary>
        private static string StartOfTask(string name) => (string)XElement.Load(Path.Combine(Tasks, name)).Descendants().First(e => e.Name.LocalName == "StartBoundary");

        [Fact]
        public void SchedulesAreRegisteredUnlessTheyCollideOrTheirDateIsUnreadable()
        {
            var inAMonth = DateTime.Today.AddDays(30);
            // One whose date cannot be read is not saved.
            var unreadable = Schedule(ScanFrequency.Daily, DateTime.Today.AddHours(3));
            unreadable.ScheduleDate = new[] { DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
            // The refused schedule takes no task number, so the next schedule saved becomes task
            // 1.
            Assert.NotEqual("OK", Register(unreadable));

            Assert.Equal("OK", Register(Schedule(ScanFrequency.Daily, DateTime.Today.AddHours(3))));
            Assert.Equal("OK", Register(Schedule(ScanFrequency.None, inAMonth.AddHours(15))));
            // This lands five minutes after the daily schedule's 03:00, on a day that schedule
            // also runs, and is refused as a collision.
            Assert.Equal("COLLISION", Register(Schedule(ScanFrequency.Weekly, inAMonth.AddHours(3).AddMinutes(5))));

            // Each schedule's two tasks reached the task scheduler: one sets the registry value at
            // the scheduled time, one deletes it a minute later.
            Assert.Equal(DateTime.Today.AddHours(3).ToString("s"), StartOfTask("ZenneTo_RegisterTask1"));
            // StartBoundary is written in the sortable s format, with seconds included.
            Assert.Equal(inAMonth.AddHours(15).ToString("s"), StartOfTask("ZenneTo_RegisterTask2"));
            Assert.Equal(inAMonth.AddHours(15).AddMinutes(1).ToString("s"), StartOfTask("ZenneTo_DeleteRegistryEntry2"));
            // The colliding schedule got no task files.
            Assert.False(File.Exists(Path.Combine(Tasks, "ZenneTo_RegisterTask3")));

            // Two weekly schedules on one weekday meet from the later start on, whichever comes first.
            Assert.Equal("OK", Register(Schedule(ScanFrequency.Weekly, DateTime.Today.AddDays(14).AddHours(20))));
            Assert.Equal("COLLISION", Register(Schedule(ScanFrequency.Weekly, DateTime.Today.AddDays(7).AddHours(20))));
        }

        [Fact]
        public void NextScansListsTheSchedulesAsEditAndDeleteLeaveThem()
        {
            var inAMonth = DateTime.Today.AddDays(30);
            Register(Schedule(ScanFrequency.Daily, DateTime.Today.AddHours(3)));
            Register(Schedule(ScanFrequency.None, inAMonth.AddHours(15)));

            var next = NextScans();
            // Task ids count from 1, in the order the schedules were saved.
            Assert.Equal(new[] { 1, 2 }, next.Select(s => s.TaskID));
            // The daily 03:00 schedule next runs today only while the hour is before three,
            // otherwise tomorrow; the one-time schedule runs on its own day.
            Assert.Equal(new[] { DateTime.Today.AddDays(DateTime.Now.Hour < 3 ? 0 : 1), inAMonth }.Select(d => d.ToString("yyyy/MM/dd")), next.Select(s => s.NextExecutionDate));

            // Editing schedule 2 moves its time to 16:00 and keeps its place in the list.
            var edit = new ScheduleScanEdit { oldScan = 2, newScan = Schedule(ScanFrequency.None, inAMonth.AddHours(16)) };
            Assert.Equal("OK", host.Request<ScheduleScanResponse>(Host.Modern, ContractConstants.Get.CommandNameEditScheduledScan, edit).Status);
            Assert.Equal(new[] { "03:00", "16:00" }, NextScans().Select(s => s.ScheduleTime));

            host.Request(Host.Modern, ContractConstants.Get.CommandNameDeleteScheduleScan, new ScheduleScanDelete { TaskID = 1 });
            Assert.Equal(new[] { "16:00" }, NextScans().Select(s => s.ScheduleTime));
            // Deleting a schedule removes both its register task and its delete task.
            Assert.False(File.Exists(Path.Combine(Tasks, "ZenneTo_RegisterTask1")));
            Assert.False(File.Exists(Path.Combine(Tasks, "ZenneTo_DeleteRegistryEntry1")));
        }

        [Fact]
        public void TheRegistryEventRunsTheScheduleThatIsDueAndItsResultsAreShown()
        {
            var items = host.Items(TestType.Basic);
            // A scan on demand before it, whose results the scheduled one replaces.
            host.Request(Host.Modern, ContractConstants.Get.CommandNameDoScan, Host.ScanOf(new ItemsToScanResponse { CategoryInformation = items.CategoryInformation.Where(c => c.Id == "storage").ToList() }));
            // A one-time schedule at the current time is due when the event arrives.
            Assert.Equal("OK", Register(Schedule(ScanFrequency.None, DateTime.Now)));

            var reaction = new EventReaction { MonitorName = "RegistryMonitor", TriggerName = "HardwareScanPlugin.Scheduler" };
            // On a machine whose dates are written 13.12.2026.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            // The event goes straight to the plugin's HandleEvent as a serialized EventReaction,
            // and its serialized answer is read back.
            var response = Serializer.Deserialize<EventResponse>(host.Plugin.HandleEvent(Serializer.Serialize(reaction)));
            // The default culture applies across the app domain, so it is reset at once to keep it
            // from reaching later tests.
            CultureInfo.DefaultThreadCurrentCulture = null;

            Assert.Equal("Scan was Executed", response.Data);
            // A one-time schedule is used up.
            Assert.Empty(NextScans());
            var previous = host.Request<PreviousResults>(Host.Modern, ContractConstants.Get.CommandNameGetPreviousResults);
            // Only the scheduled scan's single test is listed, so its results replaced those of
            // the storage scan.
            Assert.Equal(new[] { "TEST_CPU_AES_TEST" }, previous.modulesResults.SelectMany(c => c.Response.GroupResults).SelectMany(g => g.TestResults).Select(t => t.Id));
            var log = host.Request<ScanLog>(Host.Modern, ContractConstants.Get.CommandNameGetScanLog);
            Assert.Equal(new[] { "TEST_CPU_AES_TEST" }, log.modulesResults.SelectMany(c => c.Response.GroupResults).SelectMany(g => g.TestResults).Select(t => t.Id));
            Assert.Equal(previous.scanSummary.FinalResultCode, log.scanSummary.FinalResultCode);
        }

        [Fact]
        public async Task AScheduledRunThatFailsLeavesLaterScansFree()
        {
            var items = host.Items(TestType.Basic);
            // A schedule file cut short, as by a power cut while it was saved.
            File.WriteAllText(BaseContract.kSchedulePath + "scheduleScan2026-01-01_00-00-00.xml", "<ScheduleScanRequest>");
            // Record.Exception stops any exception from the event from failing the test; only what
            // follows matters.
            Record.Exception(() => host.Plugin.HandleEvent(Serializer.Serialize(new EventReaction { MonitorName = "RegistryMonitor", TriggerName = "HardwareScanPlugin.Scheduler" })));

            // A CPU-only scan on demand must start and finish after the failed scheduled run.
            var scan = Task.Run(() => host.Request<DoScanResponse>(Host.Modern, ContractConstants.Get.CommandNameDoScan, Host.ScanOf(new ItemsToScanResponse { CategoryInformation = items.CategoryInformation.Where(c => c.Id == "cpu").ToList() })));

            // The scan gets sixty seconds to finish; one held up by the failed run would time out
            // here.
            Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(60000)));
            Assert.Equal(100, (await scan).percentageComplete);
        }
    }
}
