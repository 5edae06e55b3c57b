/*
 * Reads the machine's power state again on every property access, with no caching.
 */
using System.Windows.Forms;

namespace Evritra.HardwareScanPlugin.Utils
{
    static class PowerStatusUtils
    {
        public static bool IsRunningOnBattery
        {
            get
            {
                // Unknown line status counts as not online, so this is true whenever a battery
                // exists and AC is not reported online.
                return !IsPowerLineOnline && IsBatteryPresent;
            }
        }

        public static bool IsPowerLineOnline
        {
            get
            {
                return SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
            }
        }

        public static bool IsBatteryPresent
        {
            get
            {
                return !(SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.NoSystemBattery));
            }
        }

        public static float BatteryChargePercentage
        {
            get
            {
                // BatteryLifePercent is a fraction from 0 to 1, so 0.75 gives 75.
                return SystemInformation.PowerStatus.BatteryLifePercent * 100;
            }
        }
    }
}
