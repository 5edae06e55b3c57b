namespace Evritra.HardwareScanPlugin.Modules.Legacy
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;

    /// <summary>
    /// Legacy memory module; it uses the same id and tokens as MemoryModule, and its Key comes from
    /// LegacyBaseModule.
    /// </summary>
    public sealed class LegacyMemoryModule : LegacyBaseModule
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
    }
}
