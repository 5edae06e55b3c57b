using System.Collections.Generic;
using System.Threading;
using Evritra.HardwareScanPlugin;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient.Models;
using Microsoft.Win32;

namespace Evritra.HardwareScanPlugin.Tests
{
    /// <summary>
    /// Does the host's part as the example host does: makes the host's registry key, loads the
    /// plug-in and hands it requests as XML.
    /// </summary>
    public class Host
    {
        public const string Modern = "SystemManagement.HardwareScan.General";

        public readonly PluginEntry Plugin;
        public readonly List<BrokerResponseTask> Interim = new List<BrokerResponseTask>();

        public Host()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\ImController").Dispose();
            Plugin = new PluginEntry();
        }

        public BrokerResponseTask Request(string contract, string command, string parameter = "", WaitHandle cancel = null)
        {
            var request = new ContractRequest { ContractName = contract, Command = new ContractCommandRequest { Name = command, Parameter = parameter } };
            var response = Plugin.HandleAppRequest(Serializer.Serialize(request), interim =>
            {
                lock (Interim) Interim.Add(Serializer.Deserialize<BrokerResponseTask>(interim));
                return true;
            }, cancel ?? new ManualResetEvent(false));
            return Serializer.Deserialize<BrokerResponseTask>(response);
        }

        public T Data<T>(BrokerResponseTask response)
        {
            return Serializer.Deserialize<T>(response.ContractResponse.Response.Data);
        }
    }
}
