/*
 * Abstract contract for a hardware scan module that exposes read-only descriptions, a display
 * name, an id, a contract name, a key and a list of pre-scan messages.
 */
using System.Collections.Generic;

namespace Evritra.HardwareScanPlugin.Modules
{
    public abstract class BaseModule
    {
        public abstract string ExtendedDescription { get; }

        public abstract string QuickDescription { get; }

        public abstract string ModuleName { get; }

        public abstract string ModuleId { get; }

        public abstract string ContractName { get; }

        public abstract string Key { get; }

        public abstract List<Evritra.Modern.Contracts.HardwareScan.Message> PreScanMessages { get; }
    }
}
