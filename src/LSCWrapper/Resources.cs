using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.HardwareScanPlugin.LSCWrapper
{
    /// <summary>
    /// One device block of the CLI's resource listing: its id, name and UDI, its tests, and every
    /// other property keyed by (property name, INDEX).
    /// </summary>
    public class Resources
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Udi { get; set; }
        public List<TestInformation> TestList { get; set; }
        public Dictionary<Tuple<string, string>, string> Properties { get; set; }

        public static Resources FromDictionary(Dictionary<Tuple<string, string>, string> resources)
        {
            string Value(string key) => resources.TryGetValue(Tuple.Create(key, ""), out var value) ? value : null;
            bool IsTest(Tuple<string, string> key) => key.Item1.StartsWith("TEST_");

            return new Resources
            {
                Id = Value("ID"),
                DisplayName = Value("DISPLAY_NAME"),
                Udi = Value("UDI"),
                // A test line is rebuilt as it was printed, "TEST_<NAME>:::<id>:::<short>:::<supported>".
                TestList = resources.Where(kv => IsTest(kv.Key))
                                    .Select(kv => TestInformation.FromLSCOutputLine(kv.Key.Item1 + ":::" + kv.Value))
                                    .Where(t => t != null)
                                    .ToList(),
                Properties = resources.Where(kv => !IsTest(kv.Key) && !(kv.Key.Item2 == "" && new[] { "ID", "DISPLAY_NAME", "UDI" }.Contains(kv.Key.Item1)))
                                      .ToDictionary(kv => kv.Key, kv => kv.Value)
            };
        }
    }
}
