namespace Evritra.HardwareScanPlugin.Modules.Util
{
    /// <summary>
    /// Containing information required for a given Module to run LSCHandler.
    /// </summary>
    public struct Arguments
    {
        /// <summary>
        /// Carries the values a module passes when it runs LSCHandler; being a struct, it is copied
        /// on assignment, so edits to a copy stay local.
        /// </summary>
        public string DataCollection { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string AppKey { get; set; }

        public string ModuleName { get; set; }

        public string Resource { get; set; }

        public string DiagnosticId { get; set; }

        public string ShortName { get; set; }
    }
}
