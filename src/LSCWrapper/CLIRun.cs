/*
 * Wraps a command-line diagnostics executable in the LSCDiags folder next to this assembly behind
 * a lazily created singleton. It builds quoted argument strings for listing modules, devices,
 * resources and diagnostics, for running diagnostics and bad-sector recovery, and for registering
 * Windows scheduled tasks through schtasks.exe. Listing and scheduling calls go through RunSync,
 * which collects the whole output with a 10-second cap. Diagnostic and recovery runs go through
 * RunAsync, which streams each line to a callback until output ends or a token is cancelled. Both
 * runners store the started process in _currentProcess, which Stop, KillProcessWithCtrlC,
 * FinishCLIOutput and the finalizer act on. Whether a diagnostic is running is judged only by the
 * existence of a named global mutex.
 */
using Evritra.HardwareScanPlugin.Extensions;
using Evritra.HardwareScanPlugin.LSCWrapper;
using Evritra.HardwareScanPlugin.Modules.Util;
using Evritra.HardwareScanPlugin.Services;
using Evritra.HardwareScanPlugin.Utils;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.Utilities.Services.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    public class CLIRun: ICLIRun
    {
        private readonly string _cliPath = string.Empty;
        protected readonly byte[] buffer = new byte[256];
        /// <summary>
        /// Holds the last process started by RunSync or RunAsync. It is replaced on each run and
        /// never cleared, so Stop, KillProcessWithCtrlC and the finalizer check HasExited before
        /// acting on it.
        /// </summary>
        private Process _currentProcess;
        /// <summary>
        /// Name of a system-wide mutex. Its existence alone is what IsDiagRunning reports.
        /// </summary>
        private static readonly string kMutexName = "Global\\{2194ABA1-BFFA-4e6b-8C26-D191BB16F9E6}";
        /// <summary>
        /// Stop writes this to the running process's redirected standard input. The trailing
        /// newline completes the line.
        /// </summary>
        private static readonly string kCLIStopCommand = "A\n";
        /// <summary>
        /// Built from the system directory so schtasks is started by absolute path rather than
        /// found through PATH.
        /// </summary>
        private static readonly string kSchtasksPath = Path.Combine(Environment.SystemDirectory, "schtasks.exe");
        /// <summary>
        /// Chooses how StopCli stops the process: Scan uses the stdin command, and every other type
        /// uses Ctrl+C.
        /// </summary>
        public DiagnosticType CurrentDiagnosticType { get; set; }

        /// <summary>
        /// Private, so instances come only from Instance. The executable path is resolved from the
        /// assembly's location rather than the working directory, and an empty qt.config is created
        /// in LSCDiags if it is missing.
        /// </summary>
        private CLIRun()
        {
            string ldiagsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LSCDiags");
            _cliPath = Path.Combine(ldiagsPath, "EvritraDiagnosticsCLI.exe");
            _localToken = default(CancellationToken);
            CreateQtConfigFile(ldiagsPath);
        }

        /// <summary>
        /// Runs on the finalizer thread. If the last process is still alive, it tries Ctrl+C first
        /// and falls back to Process.Kill only when that returns -1. Exceptions are logged so none
        /// escapes the finalizer.
        /// </summary>
        ~CLIRun()
        {
            Logger.Log(Logger.LogSeverity.Debug, "CLIRun.cs: Calling destructor");
            if (_currentProcess != null && !_currentProcess.HasExited)
            {
                try
                {
                    Logger.Log(Logger.LogSeverity.Debug, "CLIRun.cs: Force killing CLI");
                    int v = KillProcessWithCtrlC();
                    if (v == -1)
                    {
                        _currentProcess.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Error while force killing CLI: " + ex.Message);
                    LoggerUtils.LogStackTraceIfDebug(ex);
                }
            }
        }

        private static CLIRun _instance = null;
        private static readonly object _padlock = new object();

        public static CLIRun Instance
        {
            get
            {
                // The whole check-and-create runs under _padlock, so concurrent first calls create
                // exactly one instance.
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new CLIRun();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Opens the mutex only to test that it exists, then disposes the handle at once. The name
        /// is in the Global namespace, so the answer covers any session on the machine, not just
        /// processes started here.
        /// </summary>
        public bool IsDiagRunning
        {
            get
            {
                Mutex mutex;
                bool mutexExists = Mutex.TryOpenExisting(kMutexName, out mutex);
                mutex?.Dispose();
                return mutexExists;
            }
        }

        /// <summary>
        /// RunTaskSchedulerFromXML passes these two fixed XML paths to schtasks /XML, after calling
        /// the ScheduleXMLManager update for the chosen frequency.
        /// </summary>
        private static string kSchedulePath = Modules.BaseContract.kSchedulePath;
        private static string tempXMLPath = kSchedulePath + @"ScanTask.xml";
        private static string deleteRegistryXMLPath = kSchedulePath + @"ScanTaskDelete.xml";

        /// <summary>
        /// Polls every 100 ms with no timeout, so it blocks for as long as the mutex exists.
        /// </summary>
        public void WaitDiagFinish()
        {
            while (IsDiagRunning)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Reads the remaining stdout lines of the current process to the end, passing each line to
        /// callback when one is given. Any exception, including one raised by a null
        /// _currentProcess, is logged and swallowed.
        /// </summary>
        public void FinishCLIOutput(Func<string, bool> callback)
        {
            try
            {
                while (!_currentProcess.StandardOutput.EndOfStream)
                {
                    string line = _currentProcess.StandardOutput.ReadLine();
                    if (callback != null)
                    {
                        callback(line);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error while finishing LSC: " + ex.Message);
                LoggerUtils.LogStackTraceIfDebug(ex);
            }
        }

        /// <summary>
        /// This API will stop diagnostic synchronously
        /// </summary>
        /// <returns>Return 1 if the currentProcess is valid and can receive the stop message, or -1 if the case is not reasonable or exception raised.</returns>
        public int Stop()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Stop: Starting Stop method");
            try
            {
                if (_currentProcess != null && !_currentProcess.HasExited)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "CLIRun.cs: processId: " + _currentProcess.Id.ToString());
                    _currentProcess.StandardInput.Write(kCLIStopCommand);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error while running LSC: " + ex.Message);
                LoggerUtils.LogStackTraceIfDebug(ex);
            }
            return -1;
        }

        /// <summary>
        /// This API will stop CLI diag process by Ctrl+C from current console.
        /// </summary>
        /// <returns>Return 1 if the currentProcess is valid and can receive the stop message, or -1 if the case is not reasonable or exception raised</returns>
        public int KillProcessWithCtrlC()
        {
            Logger.Log(Logger.LogSeverity.Debug, "KillProcessWithCtrlC: Starting KillProcessWithCtrlC method");
            try
            {
                if (_currentProcess != null && !_currentProcess.HasExited)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "CLIRun.cs: processId: " + _currentProcess.Id.ToString());

                    // Attaching to the child's console lets GenerateConsoleCtrlEvent with process
                    // group 0 deliver Ctrl+C to the processes sharing that console. If
                    // AttachConsole fails, for example because this process already has a console,
                    // -1 is returned and nothing is sent.
                    if (NativeMethods.AttachConsole((uint)_currentProcess.Id))
                    {
                        // A null handler with true makes this process ignore Ctrl+C while it is
                        // attached, so the event it raises does not also end the caller.
                        NativeMethods.SetConsoleCtrlHandler(null, true);
                        try
                        {
                            if (!NativeMethods.GenerateConsoleCtrlEvent(NativeMethods.CTRL_C_EVENT, 0))
                                return -1;
                        }
                        finally
                        {
                            // Runs in finally so the console is always detached and normal Ctrl+C
                            // handling restored, even when the event could not be sent.
                            NativeMethods.FreeConsole();
                            NativeMethods.SetConsoleCtrlHandler(null, false);
                        }
                        return 1;
                    }
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error while running LSC: " + ex.Message);
                LoggerUtils.LogStackTraceIfDebug(ex);
            }
            return -1;
        }

        /// <summary>
        /// This API will list all the module names.
        /// </summary>
        /// <returns>First item shows exit code and second item contains LSC module names output</returns>
        public Tuple<int, string> RunListModules()
        {
            // Runs through RunSync, so the returned text is whatever output arrived within the
            // 10-second cap.
            Process process = PrepareProcess(_cliPath, "-A --LSC");
            return RunSync(process);
        }

        /// <summary>
        /// This API will output all the devices.
        /// </summary>
        /// <param name="moduleName">module name that LSC returned</param>
        /// <returns>First item shows exit code and second item contains LSC device name output</returns>
        public Tuple<int, string> RunListDevices(string moduleName)
        {
            // The -M switch and the module name are joined before quoting, so a name containing a
            // space becomes a single quoted token such as "-Mmy module".
            Process process = PrepareProcess(_cliPath, QuoteArgument("-M" + moduleName) + " -D --LSC");
            return RunSync(process);
        }

        /// <summary>
        /// This API will output all the resource.
        /// </summary>
        /// <param name="moduleName">module name that LSC returned</param>
        /// <returns>First item shows exit code and second item contains LSC resource name output</returns>
        public Tuple<int, string> RunListResources(string moduleName)
        {
            Process process = PrepareProcess(_cliPath, QuoteArgument("-M" + moduleName) + " -R --LSC");
            return RunSync(process);
        }

        /// <summary>
        /// Static, so every caller shares it. RunAllListResources, RunAllDiagnostics and
        /// RunDevicesRecoverBadSector set it, while the scheduling calls and
        /// RunGetDevicesRecoverBadSector reset it to default. The other runs leave it unchanged, so
        /// RunAsync still honours whatever token was stored last.
        /// </summary>
        private static CancellationToken _localToken;
        /// <summary>
        /// This API will enumerate all the resource.
        /// </summary>
        /// <param name="allModules">all modules name that LSC returned</param>
        /// <param name="callback">LSC output string callback</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Exit code of LSC</returns>
        public int RunAllListResources(List<string> allModules, Func<string, bool> callback, CancellationToken cancellationToken)
        {
            String arguments = "";
            _localToken = cancellationToken;
            // Swaps the last two module names in place, which changes the caller's list. With [a,
            // b, c] the arguments are built from [a, c, b]. Lists of zero or one entry are left as
            // they are.
            if (allModules.Count > 1)
            {
                var temp = allModules.Last();
                allModules[allModules.Count - 1] = allModules[allModules.Count - 2];
                allModules[allModules.Count - 2] = temp;
            }

            foreach (var module in allModules)
            {
                arguments = arguments + QuoteArgument("-M" + module) + " ";
            }

            // With modules a and b this gives -Mb -Ma followed by -R --LSC. Each -M token is
            // quoted only when it needs it.
            arguments += " -R --LSC";
            Process process = PrepareProcess(_cliPath, arguments);
            return RunAsync(process, callback, cancellationToken);
        }

        /// <summary>
        /// This API will output all the diagnostics.
        /// </summary>
        /// <param name="moduleName">module name that LSC returned</param>
        /// <returns>First item shows exit code and second item contains LSC diag name output</returns>
        public Tuple<int, string> RunListDiagnostics(string moduleName)
        {
            Process process = PrepareProcess(_cliPath, QuoteArgument("-M" + moduleName) + " -L --LSC");
            return RunSync(process);
        }

        /// <summary>
        /// This API will run diagnosis in diagnostic set(Quick/Extended/All)
        /// </summary>
        /// <param name="moduleName">LSC module name</param>
        /// <param name="setName">LSC diag set</param>
        /// <param name="callback">LSC output string callback</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Exit code of LSC</returns>
        public int RunDiagnosticSet(string moduleName, string setName, Func<string, bool> callback, CancellationToken cancellationToken)
        {
            // The comparison is case-insensitive, and the lower-cased name is passed on as
            // --quick, --extended or --all. Any other name returns 1 without starting a process.
            if (!new string[] { "quick", "extended", "all" }.Contains(setName.ToLowerInvariant()))
                return 1;

            Process process = PrepareProcess(_cliPath, QuoteArgument("-M" + moduleName.ToLowerInvariant()) + " --" + setName.ToLowerInvariant() + " --LSC");
            return RunAsync(process, callback, cancellationToken);
        }

        public int RunDiagnostic(Arguments argument, Func<string, bool> callback, CancellationToken cancellationToken)
        {
            // DiagnosticId "1" selects a quick run (-Q). Any other id, including null, selects an
            // extended run (-E).
            var diagnosticType = (argument.DiagnosticId == "1") ? "Q" : "E";
            string processParameters;
            // If any caller-identification field is null, the short form is used with only the
            // module, diagnostic and resource. The format indices place {2} (the diagnostic)
            // before {1} (the resource), matching the order of the full form below.
            if ((argument.AppKey == null) || (argument.AppName == null) || (argument.AppVersion == null) || (argument.DataCollection == null))
            {
                Logger.Log(Logger.LogSeverity.Debug, "Missing parameters.");
                processParameters = String.Format("{0} {2} {1} --LSC", QuoteArgument("-M" + argument.ModuleName), QuoteArgument(argument.Resource), QuoteArgument("-" + diagnosticType + argument.ShortName));
            }
            else
            {
                // The --Caller value joins name, version and key with ", ", so it contains spaces
                // and QuoteArgument wraps it as a single quoted token.
                processParameters = QuoteArgument("-M" + argument.ModuleName) + " " + QuoteArgument("-" + diagnosticType + argument.ShortName) + " " + QuoteArgument(argument.Resource) + " " + QuoteArgument("--data-collection=" + argument.DataCollection) + " " + QuoteArgument("--Caller=" + argument.AppName + ", " + argument.AppVersion + ", " + argument.AppKey) + " --LSC";
            }

            Logger.Log(Logger.LogSeverity.Debug, "Parameters: " + processParameters);
            Process process = PrepareProcess(_cliPath, processParameters);
            return RunAsync(process, callback, cancellationToken);
        }

        /// <summary>
        /// Builds one command line for all requested diagnostics, grouped by module and then by
        /// resource within each module. Each (module, resource) pair emits -M&lt;module&gt;
        /// followed by at most one -Q and one -E token of the form
        /// -Q&lt;resource&gt;,&lt;name&gt;,&lt;name&gt;. For example, module storage with resource
        /// 0, quick diagnostics a and b and extended diagnostic c gives -Mstorage "-Q0,a,b"
        /// "-E0,c". -M is repeated for every resource of the same module.
        /// </summary>
        public int RunAllDiagnostics(List<Arguments> listOfArguments, Func<string, bool> callback, CancellationToken cancellationToken, CancellationToken localToken)
        {
            // localToken goes into the static field, while cancellationToken is passed to
            // RunAsync. Cancelling either one ends the streaming loop.
            _localToken = localToken;
            String arguments = "";
            var moduleGroups = listOfArguments.GroupBy(x => x.ModuleName);
            foreach (var moduleGroup in moduleGroups)
            {
                var moduleResourceGroups = moduleGroup.GroupBy(x => x.Resource);
                foreach (var moduleResourceGroup in moduleResourceGroups)
                {
                    arguments = arguments + " " + QuoteArgument("-M" + moduleGroup.Key);
                    var quickDiagnosticPrefix = "-Q" + moduleResourceGroup.ElementAt(0).Resource + ",";
                    var extendedDiagnosticPrefix = "-E" + moduleResourceGroup.ElementAt(0).Resource + ",";
                    var quickDiagnosticArgument = quickDiagnosticPrefix;
                    var extendedDiagnosticArgument = extendedDiagnosticPrefix;

                    foreach (var diagnostic in moduleResourceGroup)
                    {
                        var diagnosticType = (diagnostic.DiagnosticId=="1") ? "Q" : "E";
                        if (diagnosticType == "Q")
                        {
                            // Comparing against the untouched prefix shows whether a name was
                            // already appended, so commas appear only between names.
                            if (quickDiagnosticArgument != quickDiagnosticPrefix)
                                quickDiagnosticArgument += ",";

                            quickDiagnosticArgument += diagnostic.ShortName;
                        }
                        else
                        {
                            if (extendedDiagnosticArgument != extendedDiagnosticPrefix)
                                extendedDiagnosticArgument += ",";

                            extendedDiagnosticArgument += diagnostic.ShortName;
                        }
                    }

                    // A prefix with nothing appended means this resource has no diagnostics of
                    // that kind, so no token is emitted for it.
                    if (quickDiagnosticArgument != quickDiagnosticPrefix)
                    {
                        // These tokens are always wrapped in quotes, unlike the -M token, which
                        // QuoteArgument quotes only when it contains whitespace or a quote.
                        arguments += string.Format(" \"{0}\"", EscapeQuotedContent(quickDiagnosticArgument));
                    }

                    if (extendedDiagnosticArgument != extendedDiagnosticPrefix)
                    {
                        arguments += string.Format(" \"{0}\"", EscapeQuotedContent(extendedDiagnosticArgument));
                    }
                }
            }
            arguments += " --LSC";
            Logger.Log(Logger.LogSeverity.Debug, "Parameters: " + arguments);
            Process process = PrepareProcess(_cliPath, arguments);
            return RunAsync(process, callback, cancellationToken);

        }

        /// <summary>
        /// This API will give you the version of a selected module
        /// </summary>
        /// <param name="moduleName">LSC module name</param>
        /// <returns>First item shows exit code and second item contains LSC output.</returns>
        public Tuple<int, string> RunGetModuleVersion(string moduleName)
        {
            Process process = PrepareProcess(_cliPath, "-v " + QuoteArgument("-M" + moduleName));
            return RunSync(process);
        }

        /// <summary>
        /// Returns the argument unchanged when it has no space, tab, newline, vertical tab or
        /// quote, and otherwise quotes and escapes it. A null or empty argument becomes an empty
        /// string, so it vanishes from the command line instead of being passed as an empty
        /// argument.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            if (string.IsNullOrEmpty(argument))
                return string.Empty;
            if (argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
                return argument;
            return "\"" + EscapeQuotedContent(argument) + "\"";
        }

        /// <summary>
        /// Escapes text that will sit inside double quotes under the usual Windows command-line
        /// parsing rules, where backslashes are literal unless they precede a quote. A run of n
        /// backslashes before a quote becomes 2n+1 backslashes and then the quote, so a\"b becomes
        /// a\\\"b. A run at the very end becomes 2n, so dir\ becomes dir\\ and the closing quote
        /// the caller adds is not escaped. Other backslashes pass through unchanged.
        /// </summary>
        private static string EscapeQuotedContent(string argument)
        {
            var escaped = new StringBuilder();
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                escaped.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                escaped.Append(c);
                backslashes = 0;
            }
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        /// <summary>
        /// Deletes this slot's register task and registry-entry task with schtasks /delete /f,
        /// waiting for each process to exit before starting the next. Exceptions are logged and
        /// swallowed, so a failed cleanup does not stop the caller.
        /// </summary>
        public void DeleteTask(int slotID)
        {
            try
            {
                //Delete last Schedule Scan task if exist.
                ProcessStartInfo psiDeleteTask = new ProcessStartInfo();
                Process procDeleteTask = new Process();
                psiDeleteTask.FileName = kSchtasksPath;
                // The slot number is appended to the task name, so each slot owns its own pair of
                // tasks and deleting one slot leaves the others in place.
                psiDeleteTask.Arguments = "/delete /tn \"Evritra\\ImController\\Plugins\\ZenneTo_RegisterTask" + slotID.ToString() + "\" /f";
                psiDeleteTask.CreateNoWindow = true;
                psiDeleteTask.UseShellExecute = false;
                procDeleteTask.StartInfo = psiDeleteTask;
                procDeleteTask.Start();
                procDeleteTask.WaitForExit();
                procDeleteTask.Close();

                ProcessStartInfo psiDeleteRegistryEntryTask = new ProcessStartInfo();
                Process procDeleteRegistryEntryTask = new Process();
                psiDeleteRegistryEntryTask.FileName = kSchtasksPath;
                psiDeleteRegistryEntryTask.Arguments = "/delete /tn \"Evritra\\ImController\\Plugins\\ZenneTo_DeleteRegistryEntry" + slotID.ToString() + "\" /f";
                psiDeleteRegistryEntryTask.CreateNoWindow = true;
                psiDeleteRegistryEntryTask.UseShellExecute = false;
                psiDeleteRegistryEntryTask.RedirectStandardOutput = true;
                procDeleteRegistryEntryTask.StartInfo = psiDeleteRegistryEntryTask;
                procDeleteRegistryEntryTask.Start();
                procDeleteRegistryEntryTask.WaitForExit();


                var exitCode = procDeleteRegistryEntryTask.ExitCode;

                String result = procDeleteRegistryEntryTask.StandardOutput.ReadLine();
                procDeleteRegistryEntryTask.Close();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Exception while deleting old Registry entry: " + ex.Message);
            }
        }

        /// <summary>
        /// This API will register the schedule scan tasks from the XML files
        /// </summary>
        /// <param name="scheduleScan"></param>
        /// <param name="slotID"></param>
        /// <returns>First item shows exit code and second item contains schtasks output.</returns>
        public Tuple<int, string> RunTaskSchedulerFromXML(ScheduleScanRequest scheduleScan, int slotID)
        {
            // Resets the static local token, so a cancellation stored by an earlier run cannot cut
            // short later RunAsync calls that do not set it themselves.
            _localToken = default(CancellationToken);
            DeleteTask(slotID);

            ScheduleXMLManager scheduleXMLManager = ScheduleXMLManager.Instance;
            // Each listed frequency rewrites the XML through ScheduleXMLManager. Any other
            // frequency rewrites nothing, and the files already at tempXMLPath and
            // deleteRegistryXMLPath are registered as they are.
            switch (scheduleScan.ScheduleFrequency)
            {
                case (ScanFrequency)ScheduleFrequency.Once:
                    scheduleXMLManager.UpdateOnceXml(scheduleScan);
                    break;
                case (ScanFrequency)ScheduleFrequency.Daily:
                    scheduleXMLManager.UpdateDailyXml(scheduleScan);
                    break;
                case (ScanFrequency)ScheduleFrequency.Weekly:
                    scheduleXMLManager.UpdateWeeklyXml(scheduleScan);
                    break;
                case (ScanFrequency)ScheduleFrequency.Monthly:
                    scheduleXMLManager.UpdateMonthlyXml(scheduleScan);
                    break;
                default:
                    break;
            }

            //Schedule task register
            String registerTaskName = "Evritra\\ImController\\Plugins\\ZenneTo_RegisterTask" + slotID.ToString();
            String registerScheduleDeleteName = "Evritra\\ImController\\Plugins\\ZenneTo_DeleteRegistryEntry" + slotID.ToString();
            var registerTask = PrepareProcess(kSchtasksPath, "/Create /TN \"" + registerTaskName + "\" /XML \"" + tempXMLPath + "\" /F");

            //Schedule reg delete
            var registerScheduleDelete = PrepareProcess(kSchtasksPath, "/Create /TN \"" + registerScheduleDeleteName + "\" /XML \"" + deleteRegistryXMLPath + "\" /F");

            // The registry-delete task is registered first, and only the main task's exit code and
            // output are returned. Passing false skips the signature check, which applies only to
            // the diagnostics executable.
            RunSync(registerScheduleDelete, false);
            return RunSync(registerTask, false);
        }

        public Tuple<int, string> RunTaskScheduler(ScheduleScanRequest scheduleScan, int slotID)
        {
            _localToken = default(CancellationToken);
            DeleteTask(slotID);
            // A new thread that is never started is created only to read its CurrentCulture, whose
            // short date pattern decides month-first or day-first ordering below.
            var myThread = new Thread(delegate () { ; });           //Copied this from ModuleBase to match
            var currentFormat = myThread.CurrentCulture.DateTimeFormat;     //the behavior in the Execute API
            var shortPattern = currentFormat.ShortDatePattern;

            // Index 1 is parsed below as day/month/year. Index 0 is used instead when the
            // culture's short date pattern begins with M.
            String scheduleDate = (shortPattern.StartsWith("M")) ? scheduleScan.ScheduleDate[0] : scheduleScan.ScheduleDate[1];
            String scheduleFrequency = "";

            switch (scheduleScan.ScheduleFrequency)
            {
                case (ScanFrequency)ScheduleFrequency.Once:
                    scheduleFrequency += "/sc ONCE";
                    break;
                case (ScanFrequency)ScheduleFrequency.Daily:
                    scheduleFrequency += "/sc DAILY";
                    break;
                case (ScanFrequency)ScheduleFrequency.Weekly:
                    scheduleFrequency += "/sc WEEKLY";
                    break;
                case (ScanFrequency)ScheduleFrequency.Monthly:
                    scheduleFrequency += "/sc MONTHLY";
                    break;
                default:
                    break;
            }

            // The pieces [0], [1] and [2] are read as day, month and year when the
            // one-minute-later time is built.
            String[] dateFormatedScheduleDate = scheduleScan.ScheduleDate[1].Split('/');
            String[] scheduleHours = scheduleScan.ScheduleTime.Split(':');
            // Only digits and slashes in the date, and digits and colons in the time, are allowed
            // before both are pasted unquoted into the schtasks command. Otherwise the method
            // returns 1 with empty output and creates no task. DeleteTask has already run by then,
            // so the slot's old tasks stay removed.
            if (!Regex.IsMatch(scheduleDate ?? "", @"^[0-9/]+$") || !Regex.IsMatch(scheduleScan.ScheduleTime, @"^[0-9:]+$"))
            {
                Logger.Log(Logger.LogSeverity.Error, "Invalid schedule date or time.");
                return Tuple.Create(1, "");
            }
            String registerTaskName = "Evritra\\ImController\\Plugins\\ZenneTo_RegisterTask" + slotID.ToString();
            String registerScheduleDeleteName = "Evritra\\ImController\\Plugins\\ZenneTo_DeleteRegistryEntry" + slotID.ToString();

            // /tr carries the whole reg.exe command in quotes, with the executable path in its own
            // nested quotes. The task adds a DWORD value named start set to 2 in the 32-bit
            // registry view, and runs as SYSTEM at the chosen date and time.
            string options = "/create /tn \"" + registerTaskName + "\" /tr \"\"c:\\WINDOWS\\system32\\reg.exe\" ";
            options = options + "add hklm\\SOFTWARE\\Evritra\\HardwareScanPlugin\\Scheduler /v start /t reg_dword /d 2 /f /reg:32\" " + scheduleFrequency + " /sd " + scheduleDate + " /st " + scheduleScan.ScheduleTime + " /F /RU \"SYSTEM\" ";

            //Add one minute to start time to generate Registry deleting time
            DateTime scheduleTimeAddOneMinute = new DateTime(Convert.ToInt32(dateFormatedScheduleDate[2]), Convert.ToInt32(dateFormatedScheduleDate[1]), Convert.ToInt32(dateFormatedScheduleDate[0]), Convert.ToInt32(scheduleHours[0]), Convert.ToInt32(scheduleHours[1]), 0);
            // The delete task fires one minute after the set task, with the same frequency. A time
            // of 23:59 therefore rolls over to 00:00 of the following day. A date without three
            // parts, or with out-of-range numbers, throws out of this method before any task is
            // created.
            scheduleTimeAddOneMinute = scheduleTimeAddOneMinute.AddMinutes(1.0);
            // The date is written back in the same order the culture uses, matching the order
            // chosen for the set task.
            String newScheduleDate = (shortPattern.StartsWith("M")) ? string.Format("{0:MM/dd/yyyy}", scheduleTimeAddOneMinute) : string.Format("{0:dd/MM/yyyy}", scheduleTimeAddOneMinute);
            // HH is the 24-hour clock, the same form as the /st value given to the set task.
            String newScheduleTime = string.Format("{0:HH:mm}", scheduleTimeAddOneMinute);

            var deleteRegistry = "/create /tn \"" + registerScheduleDeleteName + "\" /tr \"\"c:\\WINDOWS\\system32\\reg.exe\" ";
            // Mirrors the set task, but deletes the start value instead of adding it.
            deleteRegistry = deleteRegistry + "delete hklm\\SOFTWARE\\Evritra\\HardwareScanPlugin\\Scheduler /v start /f /reg:32\" " + scheduleFrequency + " /sd " + newScheduleDate + " /st " + newScheduleTime + " /F /RU \"SYSTEM\" ";

            var registerTask = PrepareProcess(kSchtasksPath, options);

            var registerScheduleDelete = PrepareProcess(kSchtasksPath, deleteRegistry);
            RunSync(registerScheduleDelete, false);
            return RunSync(registerTask, false);
        }

        /// <summary>
        /// Every process gets redirected stdin, stdout and stderr and no window. Redirected stdin
        /// is what lets Stop send its command, and redirected stdout is what RunAsync and
        /// FinishCLIOutput read.
        /// </summary>
        private Process PrepareProcess(string path, string arguments)
        {
            return new Process()
            {
                StartInfo =
                {
                    FileName = path,
                    Arguments = arguments,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };
        }

        /// <summary>
        /// Any diagnostics run already in progress is killed. Reads are asynchronous so that a full
        /// stderr pipe cannot block a stdout read, and each wait is capped at 10 s. The working
        /// directory is set to LSCDiags for the child and restored afterwards.
        /// </summary>
        private Tuple<int, string> RunSync(Process process, bool validateEvritraSignature = true)
        {
            var currentDir = "";
            if (IsDiagRunning && _currentProcess != null)
            {
                _currentProcess.Kill();
            }

            try
            {
                _currentProcess = process;
                StringBuilder output = new StringBuilder();
                StringBuilder error = new StringBuilder();
                using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            output.AppendLine(e.Data);
                        }
                    };
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            error.AppendLine(e.Data);
                        }
                    };
                    // The working directory is process-wide, so other threads also see the
                    // LSCDiags folder until it is restored.
                    currentDir = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LSCDiags\\"));

                    // The scheduling calls pass false, so schtasks.exe starts without the
                    // signature check that calls to the diagnostics executable go through.
                    if (validateEvritraSignature)
                        process.CheckEvritraSignature();
                    
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // A process still running after 10 s is left running. Reading ExitCode below
                    // then throws, and the catch sends the stop command and returns (1, "").
                    process.WaitForExit(10000);
                    // A null Data event marks the end of each stream, so waiting on both handles
                    // ensures the builders are complete before output is read.
                    outputWaitHandle.WaitOne(10000);
                    errorWaitHandle.WaitOne(10000);
                    // Output that ends later must not signal the handles once they are disposed.
                    process.CancelOutputRead();
                    process.CancelErrorRead();
                }
                var result = Tuple.Create(process.ExitCode, output.ToString());
                Directory.SetCurrentDirectory(currentDir);
                return result;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error while running lsc_cli {0}", e.Message);
            }
            // Reached only after an exception: the current process is asked to stop, and (1, "")
            // is returned in place of the real exit code and output.
            Stop();
            Directory.SetCurrentDirectory(currentDir);
            return Tuple.Create(1, "");
        }

        /// <summary>
        /// Streams stdout lines to the callback, with control characters other than tab and
        /// newlines removed, until output ends or either token is cancelled. It returns -1 when it
        /// stopped with output left (which is then drained), otherwise the exit code.
        /// </summary>
        private int RunAsync(Process process, Func<string, bool> callback, CancellationToken cancellationToken)
        {
            var currentDir = "";
            if (IsDiagRunning && _currentProcess != null)
            {
                _currentProcess.Kill();
            }
            currentDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LSCDiags\\"));

            // The notifier is held for the whole run and disposed on every exit from this block,
            // including when an exception escapes.
            using (new SystemInUseNotifier())
            {
                // Unlike RunSync, this always checks the signature. _currentProcess is set before
                // Start, so Stop and KillProcessWithCtrlC can reach this process while the loop
                // below is reading.
                process.CheckEvritraSignature();
                _currentProcess = process;
                process.Start();
                Logger.Log(Logger.LogSeverity.Debug, "Process ID: " + process.Id);
                Logger.Log(Logger.LogSeverity.Debug, "Process args: " + process.StartInfo.Arguments);

                // The tokens are checked only before each blocking ReadLine, so a cancellation
                // takes effect only after the next line arrives or the output ends.
                while (!process.StandardOutput.EndOfStream && !cancellationToken.IsCancellationRequested && !_localToken.IsCancellationRequested)
                {
                    var data = process.StandardOutput.ReadLine();
                    // Tab, newline and carriage return are kept, and other control characters are
                    // removed before the callback sees the line.
                    char[] reservedCharList = new char[] { '\t', '\n', '\r' };
                    data = StringUtils.RemoveControlCharacters(data, reservedCharList);
                    callback(data);
                }

                var exitCode = -1;
                // Output left over means the loop ended through cancellation. The rest is drained
                // through FinishCLIOutput, which reads _currentProcess (this process), and -1 is
                // returned without waiting for exit.
                if (!process.StandardOutput.EndOfStream)
                {
                    try
                    {
                        FinishCLIOutput(callback);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Stop function exception: " + ex.Message);
                    }
                }
                else
                {
                    // The end of the output can come just before the exit is seen, and ExitCode
                    // throws until it is.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                Directory.SetCurrentDirectory(currentDir);
                return exitCode;
            }
        }

        /// <summary>
        /// Calls go through Instance, which is this same object because the constructor is private.
        /// The result is the 1 or -1 returned by Stop or KillProcessWithCtrlC.
        /// </summary>
        public int StopCli()
        {
            Logger.Log(Logger.LogSeverity.Debug, "[start] StopCli");

            int result = 0;
            switch (CurrentDiagnosticType)
            {
                case DiagnosticType.Scan:
                    result = Instance.Stop();
                    break;
                case DiagnosticType.RecoverBadSector:
                    result = Instance.KillProcessWithCtrlC();
                    break;
                default:
                    result = Instance.KillProcessWithCtrlC();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Polls every 500 ms. After 20 polls (10 s) with the mutex still present, it runs
        /// actionBeforeStopping, stops the process with Ctrl+C or with StopCli according to
        /// forceKillWithControlC, then blocks in WaitDiagFinish until the mutex is gone. If the
        /// mutex disappears sooner, it returns without stopping anything.
        /// </summary>
        public void WaitCliFinishOrStopIt(Action actionBeforeStopping = null, bool forceKillWithControlC = false)
        {
            int cliMaxTimeInSec = 10;
            int count = 0;
            while (IsDiagRunning)
            {
                count++;
                Thread.Sleep(500);
                if (count >= (cliMaxTimeInSec * 2))
                {
                    if (actionBeforeStopping != null)
                    {
                        actionBeforeStopping();
                    }

                    if(forceKillWithControlC)
                    {
                        CLIRun.Instance.KillProcessWithCtrlC();
                    }
                    else
                    {
                        CLIRun.Instance.StopCli();
                    }

                    CLIRun.Instance.WaitDiagFinish();
                    return;
                }
            }
        }

        public int RunGetDevicesRecoverBadSector(Func<string, bool> callback, CancellationToken cancellationToken)
        {
            // Reset so a local cancellation left by an earlier recovery or diagnostics run does
            // not cut this listing short.
            _localToken = default(CancellationToken);
            var arguments = "-Mstorage -Trecover -l";
            Process process = PrepareProcess(_cliPath, arguments);
            return RunAsync(process, callback, cancellationToken);
        }

        public int RunDevicesRecoverBadSector(List<int> devices, Func<string, bool> callback, CancellationToken cancellationToken, CancellationToken localToken)
        {
            _localToken = localToken;
            // Device numbers are appended separated by spaces, so [0, 2] gives -Mstorage -Trecover
            // -r 0 2 --yes. An empty list puts --yes right after -r.
            var arguments = "-Mstorage -Trecover -r ";
            foreach (var device in devices)
            {
                arguments = arguments + device + " ";
            }
            arguments += "--yes";
            Logger.Log(Logger.LogSeverity.Debug, $"[DoRecoverBadSectors] {nameof(RunDevicesRecoverBadSector)}: " + arguments);
            Process process = PrepareProcess(_cliPath, arguments);
            return RunAsync(process, callback, cancellationToken);
        }
        /// <summary>
        /// Creates an empty qt.config in the given folder only when none exists. Any failure is
        /// logged and swallowed, so the constructor still completes.
        /// </summary>
        private static void CreateQtConfigFile(string ldiagsPath)
        {
            try
            {
                string qtConfigFile = Path.Combine(ldiagsPath, "qt.config");
                if (!File.Exists(qtConfigFile))
                {
                    File.Create(qtConfigFile).Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"[createQtConfigFile]: {ex.Message}");
            }
        }
    }
}
