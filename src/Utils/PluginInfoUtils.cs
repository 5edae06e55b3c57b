using System;
using System.Reflection;
using Evritra.HardwareScanPlugin.Modules;
using Evritra.Modern.ImController.ImClient.Plugin;

namespace Evritra.HardwareScanPlugin.Utils
{
    public static class PluginInfoUtils
    {
        public static string GetPluginVersion()
        {          
            // The version is read from the assembly that contains BaseContract, always as four
            // dot-separated parts such as 1.2.0.5.
            var asm = Assembly.GetAssembly(typeof(BaseContract));
            var v = asm.GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision);
        }
    }
}
