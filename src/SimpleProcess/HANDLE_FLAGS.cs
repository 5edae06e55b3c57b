/*
 * Flag enumeration for handle properties; INHERIT is its single bit, value one.
 */
using System;

namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    [Flags]
    internal enum HANDLE_FLAGS
    {
        INHERIT = 1
    }
}
