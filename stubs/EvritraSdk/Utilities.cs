// Stand-in for the maker's Utilities assembly: the file logger the plug-in writes to, and the
// names the plug-in imports from it.
using System;
using System.IO;

namespace Evritra.Modern.Utilities
{
    public static class Helper
    {
    }
}

namespace Evritra.Modern.Utilities.Services.Logging
{
    public static class Logger
    {
        public enum LogSeverity { Debug, Info, Information, Warning, Error, Critical }

        public class Configuration
        {
            public string LogIdentifier { get; set; }
            public bool IsEnabled { get; set; }
            public int FileSizeRollOverKb { get; set; }
        }

        private static readonly object _lock = new object();
        private static Configuration _configuration;

        /// <summary>
        /// The log goes to &lt;CommonApplicationData&gt;/Evritra/Logs/&lt;LogIdentifier&gt;.log; a
        /// file past FileSizeRollOverKb is moved to .old.log and a new one begun.
        /// </summary>
        public static void Setup(Configuration configuration)
        {
            _configuration = configuration;
        }

        public static void Log(LogSeverity severity, string message, params object[] args)
        {
            var configuration = _configuration;
            if (configuration == null || !configuration.IsEnabled)
            {
                return;
            }

            var text = args.Length > 0 ? string.Format(message, args) : message;
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Logs");
            var path = Path.Combine(directory, configuration.LogIdentifier + ".log");
            lock (_lock)
            {
                Directory.CreateDirectory(directory);
                var file = new FileInfo(path);
                if (file.Exists && file.Length > configuration.FileSizeRollOverKb * 1024L)
                {
                    File.Copy(path, Path.ChangeExtension(path, ".old.log"), true);
                    File.Delete(path);
                }
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{severity}] {text}{Environment.NewLine}");
            }
        }
    }
}

namespace Evritra.Modern.Utilities.Services.Logging.MemberInfoManager.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LoggablePropertyAttribute : Attribute
    {
    }
}
