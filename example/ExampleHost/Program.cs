using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritra.HardwareScanPlugin;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.ImController.ImClient.Models;
using Microsoft.Win32;

namespace ExampleHost
{
    /// <summary>
    /// Does the host's part and no more: makes the host's registry key, loads the plug-in and hands
    /// it one request or event per line of standard input.
    ///   &lt;contract&gt; &lt;command&gt; [parameter file]   a contract request; it runs beside the others
    ///   event &lt;monitor&gt; &lt;trigger&gt;                a registry event
    /// </summary>
    static class Program
    {
        static readonly object Output = new object();

        static void Main()
        {
            // The host's installer makes this key; the plug-in keeps its own values below it.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\ImController").Dispose();

            var plugin = new PluginEntry();
            // The plug-in moves the working directory while it runs the CLI.
            var startDirectory = Directory.GetCurrentDirectory();
            var requests = new List<Task>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var requestLine = line;
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "event")
                {
                    var reaction = new EventReaction { MonitorName = words[1], TriggerName = words[2] };
                    Print(line, "event response", plugin.HandleEvent(Serializer.Serialize(reaction)));
                }
                else if (words.Length == 2 || words.Length == 3)
                {
                    var request = new ContractRequest
                    {
                        ContractName = words[0],
                        Command = new ContractCommandRequest { Name = words[1], Parameter = words.Length == 3 ? File.ReadAllText(Path.Combine(startDirectory, words[2])) : "" }
                    };
                    requests.Add(Task.Run(() => Print(requestLine, "final response",
                        plugin.HandleAppRequest(Serializer.Serialize(request), interim => Print(requestLine, "interim response", interim), new ManualResetEvent(false)))));
                }
                else if (words.Length > 0)
                {
                    Console.Error.WriteLine("Usage: <contract> <command> [parameter file] | event <monitor> <trigger>");
                }
            }
            Task.WaitAll(requests.ToArray());
        }

        static bool Print(string request, string kind, string response)
        {
            lock (Output)
            {
                Console.WriteLine("=== " + kind + " to: " + request);
                Console.WriteLine(response);
            }
            return true;
        }
    }
}
