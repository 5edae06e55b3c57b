/*
 * Checks, creates, reads and writes the LastScanDate value under
 * HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\ImController\PluginData\HardwareScanPlugin through
 * Registry's fluent keys.
 */
using System;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Utils
{
    class RegistryUtils
    {
        public static bool ExistsHardwareScanPluginRegistry()
        {
            // Only opens the key read-only; nothing is created.
            return Registry.GenericKey<Registry.Key>
                .LocalMachine
                .Software
                .Evritra
                .ImController
                .PluginData
                .HardwareScanPlugin
                .Exists();
        }

        public static void CreateRegistryValues()
        {
            var options = Registry.Options.OpenOrCreate;

            // SetOptions marks the level named before it, so PluginData and HardwareScanPlugin are
            // created if missing, while SOFTWARE\Evritra\ImController must already exist. A
            // missing level throws out of this method.
            Registry.GenericKey<Registry.Key>
                .LocalMachine
                .Software
                .Evritra
                .ImController
                .PluginData
                .SetOptions(options)
                .HardwareScanPlugin
                .SetOptions(options)
                .LastScanDate = string.Empty;
        }

        public static string GetLastScanDate()
        {
            try
            {
                // Any failure, including a missing key or value, yields an empty string.
                return Registry.GenericKey<Registry.Key>
                   .LocalMachine
                   .Software
                   .Evritra
                   .ImController
                   .PluginData
                   .HardwareScanPlugin
                   .LastScanDate;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static bool SetLastScanDate(string dateTime)
        {
            bool success = true;
            try
            {
                // Without OpenOrCreate, a missing level throws and the method returns false.
                // Errors inside Registry.SetValue are only logged there, so true does not prove
                // the write happened.
                Registry.GenericKey<Registry.Key>
                .LocalMachine
                .Software
                .Evritra
                .ImController
                .PluginData
                .HardwareScanPlugin
                .LastScanDate = dateTime;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Error setting last scan date in registry key: " + e.Message);
                success = false;
            }
            return success;
        }
    }
}
