namespace Evritra.HardwareScanPlugin.Modules
{
    using Evritra.HardwareScanPlugin.Resources;
    using Evritra.Modern.Contracts.HardwareScan;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Describes the wireless test module and warns before a scan when no wireless adapter is up.
    /// </summary>
    public sealed class WirelessModule : BaseModule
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
        //  Returns the module key
        //  Required by IModernHardwareScanModule.
        /// </summary>
        public override string Key { get { return ContractConstants.Get.WirelessKey; } }

        /// <summary>
        /// The adapters are queried on every read, so the warning reflects the state at the moment
        /// the getter runs.
        /// </summary>
        public override List<Message> PreScanMessages
        {
            get
            {
                var msgs = new List<Message>();

                // The message asks the user to turn off airplane mode, since the scan needs an
                // active wireless adapter.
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
        /// Returns true when no interface is both up and of type Wireless80211, including a machine
        /// with no network interfaces at all.
        /// </summary>
        private bool IsWirelessDisconnected()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nic in nics)
            {
                // Both conditions are needed: an adapter that is present but down, or a wired
                // adapter that is up, does not count as connected.
                if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
