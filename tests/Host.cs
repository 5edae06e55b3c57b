using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evritra.HardwareScanPlugin;
using Evritra.Modern.Contracts.HardwareScan;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient.Models;
using Microsoft.Win32;

namespace Evritra.HardwareScanPlugin.Tests
{
    /// <summary>
    /// Does the host's part as the example host does: makes the host's registry key, sets
    /// LocalAppData as Windows does, loads the plug-in and hands it requests as XML.
    /// </summary>
    public class Host
    {
        public const string Modern = "SystemManagement.HardwareScan.General";
        /// <summary>
        /// The folder of the plug-in's assembly, which also holds LocalAppData, system32 and
        /// LSCDiags.
        /// </summary>
        public static readonly string Directory = Path.GetDirectoryName(typeof(PluginEntry).Assembly.Location);

        public readonly PluginEntry Plugin;
        /// <summary>
        /// Shared by the callback and Until, so every access takes its lock. It is never cleared,
        /// so it keeps the interims of every request made on this Host.
        /// </summary>
        public readonly List<BrokerResponseTask> Interim = new List<BrokerResponseTask>();

        public Host()
        {
            Environment.SetEnvironmentVariable("LocalAppData", Path.Combine(Directory, "LocalAppData"));
            // Where the plug-in finds schtasks.exe, as it finds it in System32 on Windows.
            if (!Environment.GetEnvironmentVariable("PATH").Contains(Path.Combine(Directory, "system32")))
                Environment.SetEnvironmentVariable("PATH", Path.Combine(Directory, "system32") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\ImController").Dispose();
            Plugin = new PluginEntry();
        }

        public BrokerResponseTask Request(string contract, string command, object parameter = null)
        {
            var request = new ContractRequest
            {
                ContractName = contract,
                Command = new ContractCommandRequest { Name = command, Parameter = parameter == null ? "" : (string)typeof(Serializer).GetMethod("Serialize").MakeGenericMethod(parameter.GetType()).Invoke(null, new[] { parameter }) }
            };
            var response = Plugin.HandleAppRequest(Serializer.Serialize(request), interim =>
            {
                lock (Interim) Interim.Add(Serializer.Deserialize<BrokerResponseTask>(interim));
                return true;
            }, new ManualResetEvent(false));
            return Serializer.Deserialize<BrokerResponseTask>(response);
        }

        /// <summary>Waits, a minute at most, until an interim response meets the condition.</summary>
        public async Task Until<T>(Func<T, bool> condition)
        {
            // Checks every 100 ms, 600 times, so about one minute.
            for (var waited = 0; waited < 60000; waited += 100)
            {
                lock (Interim)
                {
                    // Data<T> is applied to each interim gathered so far, so each must carry data
                    // that deserializes as T.
                    if (Interim.Any(r => condition(Data<T>(r)))) return;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException();
        }

        public T Request<T>(string contract, string command, object parameter = null)
        {
            return Data<T>(Request(contract, command, parameter));
        }

        public static T Data<T>(BrokerResponseTask response)
        {
            return Serializer.Deserialize<T>(response.ContractResponse.Response.Data);
        }

        public ItemsToScanResponse Items(TestType group)
        {
            return Request<ItemsToScanResponse>(Modern, ContractConstants.Get.CommandNameGetItemsToScan, new ScanAvaliabilityRequest { TestGroup = group });
        }

        /// <summary>A scan of every test listed, one request per category, as the host's UI asks.</summary>
        public static DoScanRequest ScanOf(ItemsToScanResponse items)
        {
            // Each category becomes one ScanRequest with its groups' tests flattened and
            // ModuleName set to the category Id. For example, categories with 3 and 2 tests give
            // two requests of 3 and 2 tests. TestGroup keeps its default, Quick.
            return new DoScanRequest
            {
                Requests = items.CategoryInformation.Select(category => new ScanRequest
                {
                    Tests = category.Groups.SelectMany(group => group.Tests.Select(test => new TestRequest { Id = test.Id, GroupId = group.Id, ModuleName = category.Id })).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// Changes the machine the diagnostics CLI stand-in pretends to be (LSCDiags/machine.xml)
        /// until the result is disposed.
        /// </summary>
        public static IDisposable Machine(Action<XElement> change)
        {
            var path = Path.Combine(Directory, "LSCDiags", "machine.xml");
            // The text is kept before the change so that disposing restores the file exactly.
            var original = File.ReadAllText(path);
            var machine = XElement.Parse(original);
            change(machine);
            machine.Save(path);
            return new Restore(() => File.WriteAllText(path, original));
        }

        public static XElement Test(XElement machine, string name)
        {
            // First throws if the machine has no test of that name.
            return machine.Descendants("test").First(t => (string)t.Attribute("name") == name);
        }

        private class Restore : IDisposable
        {
            private readonly Action action;
            public Restore(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }
    }
}
