namespace Evritra.HardwareScanPlugin.Modules.Legacy
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Legacy wireless module with the same airplane-mode pre-scan warning as WirelessModule.
    /// </summary>
    public sealed class LegacyWirelessModule : LegacyBaseModule
    {
        /// <summary>
        //  Returns the module extended description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ExtendedDescription { get { return TranslationToken.WIRELESS_EXTENDED_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module quick description.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string QuickDescription { get { return TranslationToken.WIRELESS_QUICK_DIAGNOSTIC_DESCRIPTION; } }

        /// <summary>
        //  Returns the module name.
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string ModuleName { get { return TranslationToken.WIRELESS; } }

        /// <summary>
        //  Returns the module id, used to compare against original LSC modules ids.
        //  Required by IModernHardwareScanModule
        /// </summary>
        public override string ModuleId { get { return "wireless"; } }

        /// <summary>
        /// Returns the contract implemented by the module
        /// Required by IModernHardwareScanModule.
        /// </summary>
        public override string ContractName { get { return ContractConstants.Get.WirelessContractName; } }

        /// <summary>
        /// The adapters are checked on each read, and the list is empty when a wireless adapter is
        /// up.
        /// </summary>
        public override List<Message> PreScanMessages
        {
            get
            {
                var msgs = new List<Message>();

                if (IsWirelessDisconnected())
                {
                    msgs.Add(new Message()
                    {
                        Id = "enable-wifi",
                        Description = TranslationToken.DISABLE_AIRPLANE_MODE,
                        Severity = Message.SeverityType.Warning,
                    });
                }

                return msgs;
            }
        }

        /// <summary>
        /// Returns true when no Wireless80211 interface is up, including when the machine has no
        /// interfaces.
        /// </summary>
        private bool IsWirelessDisconnected()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nic in nics)
            {
                if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
