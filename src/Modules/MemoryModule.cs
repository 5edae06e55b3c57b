namespace Evritra.HardwareScanPlugin.Modules
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;
    using System.Collections.Generic;

    /// <summary>
    /// Describes the memory test module; every property returns a fixed translation token, id or
    /// contract constant, so the values are the same on each read.
    /// </summary>
    public sealed class MemoryModule : BaseModule
    {
        /// <summary>
        //  Returns the module extended description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ExtendedDescription { get { return TranslationToken.MEMORY_EXTENDED_TEST_DESCRIPTION; } }

        /// <summary>
        //  Returns the module quick description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string QuickDescription { get { return TranslationToken.MEMORY_QUICK_TEST_DESCRIPTION; } }

        /// <summary>
        //  Returns the module name.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ModuleName { get { return TranslationToken.MEMORY; } }

        /// <summary>
        //  Returns the module id, used to compare against original LSC module ids.
        //  Required by IModernHardwareScanModule
        /// </summary>
        public override string ModuleId { get { return "memory"; } }

        /// <summary>
        /// Returns the contract implemented by the module
        /// Required by IModernHardwareScanModule.
        /// </summary>
        public override string ContractName { get { return ContractConstants.Get.MemoryContractName; } }

        /// <summary>
        //  Returns the module key
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string Key { get { return ContractConstants.Get.MemoryKey; } }


        /// <summary>
        /// Memory has no pre-scan checks, so a new empty list is returned on each read and a caller
        /// may add to it without affecting later reads.
        /// </summary>
        public override List<Message> PreScanMessages
        {
            get
            {
                return new List<Message>();
            }
        }
    }
}
