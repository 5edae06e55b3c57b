using Evritra.HardwareScanPlugin.Extensions;
using Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log;
using Evritra.HardwareScanPlugin.Modules.Util;
using Evritra.HardwareScanPlugin.Resources;
using Evritra.HardwareScanPlugin.SimpleProcess;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.Utilities.Services.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using static Evritra.Modern.Utilities.Services.Logging.Logger;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// Various diagnostic modes allowed to execute stopping / canceling logic
    /// accordingly.
    /// </summary>
    public enum DiagnosticType
    {
        /// <summary>
        /// Not running a specific diagnostics mode.
        /// </summary>
        None = 0,

        /// <summary>
        /// Running to execute all diagnostic types and emit diagnostic test results.
        /// </summary>
        Scan = 1,

        /// <summary>
        /// Running in recovery mode to attempt identify and repair sections of this devices
        /// storage that is in fact damaged.
        /// </summary>
        RecoverBadSector = 2
    }

    /// <summary>
    /// Interface for CLIRun class
    /// </summary>
    public interface ICLIRun
    {
        /// <summary>
        /// Indicate if a diagnostic test is being executed by the LSC cli.
        /// </summary>
        bool IsDiagRunning { get; }

        /// <summary>
        /// Deletes a task from the scheduler
        /// </summary>
        /// <param name="slotID">the slotID task we are searching for</param>
        void DeleteTask(int slotID);

        /// <summary>
        /// Sends the remaining CLI output through the callback.
        /// </summary>
        void FinishCLIOutput(Func<String, bool> callback);

        /// <summary>
        /// Send a Ctrl+C message to the cli_t.exe
        /// </summary>
        /// <returns>
        /// Number of ctrl+c messages sent.
        /// </returns>
        int KillProcessWithCtrlC();

        /// <summary>
        /// Verification: Runs all the available diagnostic tests from the diag_list.exe
        /// Example: c:\..."diag_list.exe" <module name> <args> /c
        /// </summary>
        /// <param name="callback">Function to be executed when there is output to write</param>
        /// <param name="listOfArguments">List of modules and arguments to run</param>
        /// <param name="cancellationToken">state of cancelation token</param>
        /// <param name="localToken">state of cancelation local token</param>
        /// <returns>
        /// Number of errors reported
        /// </returns>
        int RunAllDiagnostics(List<Arguments> listOfArguments, Func<String, bool> callback, CancellationToken cancellationToken, CancellationToken localToken);

        /// <summary>
        /// Returns the number of errors; each module in the list is run in turn.
        /// </summary>
        int RunAllListResources(List<string> allModules, Func<string, bool> callback, CancellationToken cancellationToken);

        /// <summary>
        /// The devices are integer device ids. localToken allows a cancel separate from the
        /// caller's token, as in RunAllDiagnostics.
        /// </summary>
        int RunDevicesRecoverBadSector(List<int> devices, Func<string, bool> callback, CancellationToken cancellationToken, CancellationToken localToken);

        /// <summary>
        /// Verification: Runs a single diagnostic method from the diag_list.exe
        /// Example: c:\..."diag_list.exe" <arg1> <arg2> /c
        /// </summary>
        /// <param name="argument">Single Argument to run</param>
        /// <param name="callback">Function to be executed when there is output to write</param>
        /// <param name="cancellationToken">Cancel token state</param>
        /// <returns>
        /// Exit Code after the method has finished it's verification.
        /// </returns>
        int RunDiagnostic(Arguments argument, Func<String, bool> callback, CancellationToken cancellationToken);

        /// <summary>
        /// Runs one named set inside one module and returns its exit code.
        /// </summary>
        int RunDiagnosticSet(String moduleName, String setName, Func<String, bool> callback, CancellationToken cancellationToken);

        /// <summary>
        /// Lists the devices that support bad-sector recovery.
        /// </summary>
        int RunGetDevicesRecoverBadSector(Func<String, bool> callback, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the messages outputted by the cli_m.exe
        /// It runs this command:
        /// cli_m.exe [-version] 
        /// </summary>
        /// <param name="moduleName">Module name that need to be provided to cli_m.exe</param>
        /// Resulting valid module names are found in ProductInfo.xml node: /evritra/product/softwarecomponents/diagosticsoftware
        /// passed to -hd parameter
        /// <returns></returns>
        Tuple<int, string> RunGetModuleVersion(String moduleName);

        /// <summary>
        /// For a given module, this will return messages related to Verification:Devices section
        /// Example: c:\..."cli_m.exe" hdd -ld
        /// </summary>
        /// <param name="moduleName">Device Module name</param>
        /// Resulting valid module names are found in ProductInfo.xml node: /evritra/product/softwarecomponents/diagosticsoftware
        /// passed to -hd parameter
        /// <returns>
        /// Tuple that contains exit code and the messages returned by the cli_m.exe
        /// </returns>
        Tuple<int, string> RunListDevices(string moduleName);

        /// <summary>
        /// Verification: For a given module, this will return messages
        /// Example: c:\..."cli_m.exe" hdd -ls
        /// </summary>
        /// <param name="moduleName">Module name that need to be provided to cli_m.exe</param>
        /// Resulting valid module names are found in ProductInfo.xml node: /evritra/product/softwarecomponents/diagosticsoftware
        /// passed to -hd parameter
        /// <returns>
        /// Tuple that contains exit code and the messages returned by the cli_m.exe
        /// </returns>
        Tuple<int, string> RunListDiagnostics(string moduleName);

        /// <summary>
        /// For all modules, this will return messages from diag_m
        /// </summary>
        /// <returns>
        /// Tuple that contains exit code and the messages returned by the cli_m.exe
        /// </returns>
        Tuple<int, string> RunListModules();

        /// <summary>
        /// Returns a tuple of the exit code and the CLI text for one module.
        /// </summary>
        Tuple<int, string> RunListResources(string moduleName);

        /// <summary>
        /// slotID identifies the scheduler entry. DeleteTask uses the same id.
        /// </summary>
        Tuple<int, string> RunTaskScheduler(ScheduleScanRequest scheduleScan, int slotID);

        /// <summary>
        /// Same request as RunTaskScheduler, but the task is built from an XML definition.
        /// </summary>
        Tuple<int, string> RunTaskSchedulerFromXML(ScheduleScanRequest scheduleScan, int slotID);

        /// <summary>
        /// Receives the PIDS from LSC Process and stop them in the system
        /// </summary>
        /// <returns>
        /// Number of process that was killed
        /// </returns>
        int Stop();

        /// <summary>
        /// Receives the PID from LSC Process and stop it in the system
        /// </summary>
        /// <returns>
        /// Number of process that was killed
        /// </returns>
        int StopCli();

        /// <summary>
        /// Blocks until the running diagnostic has ended.
        /// </summary>
        void WaitDiagFinish();

        /// <summary>
        /// Waits until the Cli is finished or tries to kill it (performing every necessary steps before being killed)
        /// </summary>
        void WaitCliFinishOrStopIt(Action actionBeforeStopping = null, bool forceKillWithControlC = false);

        /// <summary>
        /// Provides a means to assess the diagnostic type presently running or in process of stopping.
        /// </summary>
        DiagnosticType CurrentDiagnosticType { get; set; }
    }
}
