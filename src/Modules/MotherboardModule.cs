namespace Evritra.HardwareScanPlugin.Modules
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;
    using System.Collections.Generic;

    /// <summary>
    /// Describes the motherboard test module; unlike the other modules it is internal and not
    /// sealed, so it is only visible within this assembly.
    /// </summary>
    internal class MotherboardModule : BaseModule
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

        /// <summary>
        //  Returns the module key
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string Key { get { return ContractConstants.Get.MotherboardKey; } }

        /// <summary>
        /// No pre-scan checks apply to the motherboard, so each read returns a fresh empty list
        /// that the caller owns.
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
