/*
 * Takes an exception and does nothing with it; the method body is empty.
 */
using System;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Utils
{
    public static class LoggerUtils
    {
        public static void LogStackTraceIfDebug(Exception exception)
        {
        }
    }
}
