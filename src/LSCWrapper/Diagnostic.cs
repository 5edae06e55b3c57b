using System;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// One line of the CLI's diagnostics listing.
    /// </summary>
    public class Diagnostic
    {
        /// <summary>
        /// A line without a value gives no diagnostic.
        /// </summary>
        public static Diagnostic Create(Tuple<string, string> kv)
        {
            return kv.Item2 == null ? null : new Diagnostic();
        }
    }
}
