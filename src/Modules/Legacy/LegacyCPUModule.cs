namespace Evritra.HardwareScanPlugin.Modules.Legacy
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;

    /// <summary>
    /// Legacy CPU module; it sets no Key, so that value comes from LegacyBaseModule.
    /// </summary>
    public sealed class LegacyCPUModule : LegacyBaseModule
    {
        /// <summary>
        //  Returns the module extended description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ExtendedDescription { get { return TranslationToken.CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module quick description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string QuickDescription { get { return TranslationToken.CPU_QUICK_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module name.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ModuleName { get { return TranslationToken.CPU; } }

        /// <summary>
        //  Returns the module id, used to compare against original LSC modules ids.
        //  Required by IModernHardwareScanModule
        /// </summary>
        public override string ModuleId { get { return "cpu"; } }

        /// <summary>
        /// Returns the contract implemented by the module
        /// Required by IModernHardwareScanModule.
        /// </summary>
        public override string ContractName { get { return ContractConstants.Get.CpuContractName; } }
    }
}
