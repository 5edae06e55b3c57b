// Stand-in for the maker's CoreTypes assembly: the XML serializer every message goes through, and
// the names of the registry event the host raises for this plug-in.
using System.IO;
using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Utilities
{
    public static class Serializer
    {
        public static string Serialize<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string data)
        {
            using (var reader = new StringReader(data))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}

namespace Evritra.Modern.CoreTypes.Events.Registry
{
    public class RegistryEventConstants
    {
        public static RegistryEventConstants Get { get; } = new RegistryEventConstants();

        public string RegistryEventMonitorName => "RegistryMonitor";

        public string RegistryEventTriggerName => "HardwareScanPlugin.Scheduler";
    }
}
