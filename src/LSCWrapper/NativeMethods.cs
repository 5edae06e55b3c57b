using System;
using System.Runtime.InteropServices;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    static class NativeMethods
    {
        /// Delegate for Console control events
        public delegate bool ConsoleCtrlDelegate(uint CtrlType);

        /// <summary>
        /// Passed as dwCtrlEvent to GenerateConsoleCtrlEvent. The value 0 means Ctrl+C, and 1 would
        /// mean Ctrl+Break.
        /// </summary>
        public const int CTRL_C_EVENT = 0;
        /// <summary>
        /// The character message, as a raw message number for SendMessage.
        /// </summary>
        public const uint WM_CHAR = 0x0102;
        /// <summary>
        /// Character code for the Enter key, sent as a WM_CHAR wParam.
        /// </summary>
        public const int VK_ENTER = 13;

        /// <summary>
        /// Generates a CTRL-C or a CTRL-BREAK signal and sends it to a console process group that shares the console associated with the calling process.
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/ms683155.aspx"/>
        /// </summary>
        /// <param name="dwCtrlEvent">A value specifying the signal to generate</param>
        /// <param name="dwProcessGroupId">Specifies the identifier of the process group to receive the signal</param>
        /// <returns>
        /// If the function succeeds, true will be returned.
        /// </returns>
        // The function sends a specified signal to a console process group that shares the console associated with the calling process.
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dllproc/base/generateconsolectrlevent.asp
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("kernel32.dll")]
        internal static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        /// <summary>
        /// This function enables a process to attach to the console of another process.
        /// </summary>
        /// <param name="dwProcessId">Process identifier</param>
        /// <returns>
        /// If the function succeeds, true will be returned.
        /// </returns>
        // Attaches the calling process to the console of the specified child process.
        // Return false if it fails.
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dllproc/base/attachconsole.asp
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool AttachConsole(uint dwProcessId);

        /// <summary>
        /// This function frees to calling process from its console, so it can start another.
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/ms681949.aspx"/>
        /// </summary>
        /// <returns>
        /// If the function succeeds, the return value is nonzero.
        /// If the function fails, the return value is zero.To get extended error information, call GetLastError.
        /// </returns>
        // Detaches the calling process from its own console.
        // If the calling process is not already attached to a console, the error code returned is ERROR_INVALID_PARAMETER (87).
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool FreeConsole();

        /// <summary>
        /// This function adds or removes an application-defined HandlerRoutine function from the list of handler functions for the calling process.
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/ms686016.aspx"/>
        /// </summary>
        /// <param name="HandlerRoutine">A pointer to the application-defined HandlerRoutine function to be added or removed</param>
        /// <param name="Add">If this parameter is TRUE, the handler is added; if it is FALSE, the handler is removed</param>
        /// <returns>
        /// If the function succeeds, true will be returned
        /// </returns>
        // Enables or disables input processing by a console's standard input event handler
        // BOOL SetConsoleCtrlHandler(PHANDLER_ROUTINE HandlerRoutine, BOOL Add);
        // http://msdn.microsoft.com/en-us/library/ms686016.aspx
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("kernel32.dll")]
        internal static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

        /// <summary>
        /// This function retrieves the window handle used by the console associated with the calling process.
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/ms683231.aspx"/>
        /// </summary>
        /// <returns>
        /// If the function succeeds, the return value is a handle to the window used by the console associated with the calling process.
        /// If no such associated console exists, the function returns NULL.
        /// </returns>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("kernel32.dll")]
        internal static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Posts a message synchronously and waits for the target window's procedure to handle it,
        /// so a hung window blocks the caller.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);
    }
}
