/*
 * Describes the CPU module through fixed values with no stored state. Descriptions and the name
 * come from TranslationToken, and the contract name and key come from ContractConstants.Get.
 */
using System.Collections.Generic;
using Evritra.Modern.Contracts.HardwareScan;
using Message = Evritra.Modern.Contracts.HardwareScan.Message;
using TranslationToken = Evritra.HardwareScanPlugin.Resources.TranslationToken;

namespace Evritra.HardwareScanPlugin.Modules
{
    public sealed class CPUModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get
            {
                return TranslationToken.CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION;
            }
        }

        public override string QuickDescription
        {
            get
            {
                return TranslationToken.CPU_QUICK_DIAGNOSTIC_DESCRIPTION;
            }
        }

        public override string ModuleName
        {
            get
            {
                return TranslationToken.CPU;
            }
        }

        public override string ModuleId
        {
            get
            {
                // Unlike the text properties, the id is a literal rather than a TranslationToken
                // value.
                return "cpu";
            }
        }

        public override string ContractName
        {
            get
            {
                return ContractConstants.Get.CpuContractName;
            }
        }

        public override string Key
        {
            get
            {
                return ContractConstants.Get.CpuKey;
            }
        }

        public override List<Message> PreScanMessages
        {
            get
            {
                // Each read builds a new empty list, so a caller that adds to it does not change
                // what later reads return.
                return new List<Message>();
            }
        }
    }
}
