/*
 * Holds one property line of a module and splits it into a key and a value when Parse is called.
 */
namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser.Log
{
    public class DiagLogProperty
    {
        private string LogContent { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }

        public DiagLogProperty(string propertiesStr)
        {
            LogContent = propertiesStr;
        }

        public bool Parse()
        {
            // Lines without ": " are rejected; Key is the text before the first colon.
            if (!LogContent.Contains(": ")) { return false; }

            Key = LogContent.Substring(0, LogContent.IndexOf(':'));
            Value = LogContent.Substring(LogContent.IndexOf(": ") + 2);

            return true;
        }
    }
}
