/*
 * Describes the audio controller module to the BaseModule framework. Each override returns a fixed
 * value: the name and both descriptions come from TranslationToken, and the contract name and key
 * come from ContractConstants.Get. The class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.Utilities.Services;
using Evritra.Modern.Utilities.Services.Logging;
using Evritra.HardwareScanPlugin.Resources;
using Evritra.HardwareScanPlugin.Services;
using Point = Evritra.Modern.Contracts.HardwareScan.Point;

namespace Evritra.HardwareScanPlugin.Modules
{
    public sealed class AudioControllerModule : BaseModule
    {
        #region Public Properties

        #region ExtendedDescription

        public override string ExtendedDescription => TranslationToken.AUDIO_CONTROLLER_EXTENDED_DIAGNOSTIC_DESCRIPTION;

        #endregion


        #region QuickDescription

        public override string QuickDescription => TranslationToken.AUDIO_CONTROLLER_QUICK_DIAGNOSTIC_DESCRIPTION;

        #endregion


        #region ModuleName

        public override string ModuleName => TranslationToken.AUDIO_CONTROLLER;

        #endregion


        #region ModuleId

        /// <summary>
        /// Built from the same token as ModuleName, but lowercased using current-culture rules, so
        /// the id follows the display name.
        /// </summary>
        public override string ModuleId => TranslationToken.AUDIO_CONTROLLER.ToLower();

        #endregion


        #region IPSPluginContractName

        public override string ContractName => ContractConstants.Get.AudioControllerContractName;

        #endregion


        #region IPSPluginKey

        public override string Key => ContractConstants.Get.AudioControllerKey;

        #endregion
        #region PreScanMessages

        /// <summary>
        /// Builds a new empty list on every read, so a caller that adds to it never changes what
        /// later reads return.
        /// </summary>
        public override List<Message> PreScanMessages { get { return new List<Message>(); } }

        #endregion
        #endregion
    }
}
