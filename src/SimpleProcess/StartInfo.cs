/*
 * Holds the program path, the argument string and the no-window flag that
 * ProcessAsLoggedUser.Start reads; the constructors chain, so each one sets CreateNoWindow to
 * false.
 */
namespace Evritra.HardwareScanPlugin.SimpleProcess
{
    class StartInfo
    {
        public StartInfo()
        {
            CreateNoWindow = false;
        }

        public StartInfo(string fileName) : this()
        {
            FileName = fileName;
        }

        public StartInfo(string fileName, string arguments) : this(fileName)
        {
            Arguments = arguments;
        }

        public string FileName { get; set; }

        public bool CreateNoWindow { get; set; }

        public string Arguments { get; set; }
    }
}
