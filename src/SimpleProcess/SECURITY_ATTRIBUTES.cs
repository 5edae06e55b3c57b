/*
 * Mirrors the Win32 security attributes layout: size, descriptor pointer and inheritance flag.
 */
using System;

namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    internal struct SECURITY_ATTRIBUTES
    {
        public Int32 Length;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
}
