namespace Evritra.HardwareScanPlugin.Modules
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;
    using System.Collections.Generic;

    /// <summary>
    /// Describes the storage test module; its descriptions reuse the generic quick and extended
    /// test tooltips rather than storage-specific tokens.
    /// </summary>
    public sealed class StorageModule : BaseModule
    {
        /// <summary>
        //  Returns the module extended description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ExtendedDescription { get { return TranslationToken.EXTENDED_TESTS_TOOLTIP; } }

        /// <summary>
        //  Returns the module quick description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string QuickDescription { get { return TranslationToken.QUICK_TESTS_TOOLTIP; } }

        /// <summary>
        //  Returns the module name.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ModuleName { get { return TranslationToken.STORAGE; } }

        /// <summary>
        //  Returns the module id, used to compare against original LSC modules ids.
        //  Required by IModernHardwareScanModule
        /// </summary>
        public override string ModuleId { get { return "storage"; } }

        /// <summary>
        /// Returns the contract implemented by the module
        /// Required by IModernHardwareScanModule.
        /// </summary>
        public override string ContractName { get { return ContractConstants.Get.StorageContractName; } }

        /// <summary>
        //  Returns the module key
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string Key { get { return ContractConstants.Get.StorageKey; } }

        /// <summary>
        /// No pre-scan checks apply to storage, so each read returns a fresh empty list that the
        /// caller owns.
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
