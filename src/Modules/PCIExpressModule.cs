namespace Evritra.HardwareScanPlugin.Modules
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;
    using System.Collections.Generic;

    /// <summary>
    /// Describes the PCI Express test module; the module id "pci_express" uses an underscore and
    /// has to match the id used for the same module elsewhere.
    /// </summary>
    public sealed class PCIExpressModule : BaseModule
    {
        /// <summary>
        //  Returns the module extended description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ExtendedDescription { get { return TranslationToken.PCIEXPRESS_EXTENDED_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module quick description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string QuickDescription { get { return TranslationToken.PCIEXPRESS_QUICK_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module name.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ModuleName { get { return TranslationToken.PCI_EXPRESS; } }

        /// <summary>
        //  Returns the module id, used to compare against original LSC modules ids.
        //  Required by IModernHardwareScanModule
        /// </summary>
        public override string ModuleId { get { return "pci_express"; } }

        /// <summary>
        /// Returns the contract implemented by the module
        /// Required by IModernHardwareScanModule.
        /// </summary>
        public override string ContractName { get { return ContractConstants.Get.PciExpressContractName; } }

        /// <summary>
        //  Returns the module key
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string Key { get { return ContractConstants.Get.PciKey; } }

        /// <summary>
        /// No pre-scan checks apply to PCI Express, so each read returns a fresh empty list that
        /// the caller owns.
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
