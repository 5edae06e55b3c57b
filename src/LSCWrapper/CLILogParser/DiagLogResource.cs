/*
 * Holds one resource line of a module and splits it into a key and a value when Parse is called.
 */
namespace Evritra.HardwareScanPlugin.LSCWrapper.CLILogParser
{
    public class DiagLogResource
    {
        private string LogContent { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Index { get; set; }

        public DiagLogResource(string resourceStr, string currentIndex, string name)
        {
            LogContent = resourceStr;
            Index = currentIndex;
            Name = name;
        }

        public bool Parse()
        {
            // Key is the text before the first colon and Value the text after the first ": ", so
            // "Size: 8 GB" gives Size and 8 GB.
            if (!LogContent.Contains(": ")) { return false; }

            Key = LogContent.Substring(0, LogContent.IndexOf(':'));
            Value = LogContent.Substring(LogContent.IndexOf(": ") + 2);

            return true;
        }
    }    
}
