namespace Evritra.HardwareScanPlugin.Modules.Legacy
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;

    /// <summary>
    /// Legacy motherboard module; it is internal and not sealed, like MotherboardModule, and its
    /// Key comes from LegacyBaseModule.
    /// </summary>
    internal class LegacyMotherboardModule : LegacyBaseModule
    {
        /// <summary>
        //  Returns the module extended description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ExtendedDescription { get { return TranslationToken.MOTHERBOARD_EXTENDED_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module quick description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string QuickDescription { get { return TranslationToken.MOTHERBOARD_QUICK_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module name.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ModuleName { get { return TranslationToken.MOTHERBOARD; } }

        /// <summary>
        //  Returns the module id, used to compare against original LSC modules ids.
        //  Required by IModernHardwareScanModule
        /// </summary>
        public override string ModuleId { get { return "motherboard"; } }

        /// <summary>
        /// Returns the contract implemented by the module
        /// Required by IModernHardwareScanModule.
        /// </summary>
        public override string ContractName { get { return ContractConstants.Get.MotherboardContractName; } }
    }
}
