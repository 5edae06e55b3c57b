/*
 * Holds the handles and identifiers of a newly created process and its main thread.
 */
using System;

namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
}
