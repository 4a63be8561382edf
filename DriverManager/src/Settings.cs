namespace DriverInfoNamespace
{
    /// <summary>
    /// The driver manager's settings. The host fills them (the window from its own settings); the
    /// driver manager sets the directories, the language and the thread count when it starts.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Base URL of the OS list and self-update XML files.
        /// </summary>
        public string IduuXmlUrl { get; set; }

        /// <summary>
        /// Base URL of the driver API (product lines, boards, drivers).
        /// </summary>
        public string ApiUrl { get; set; }

        /// <summary>
        /// Lower case culture name, e.g. "en-us".
        /// </summary>
        public string PreferedLanguage { get; set; }

        /// <summary>
        /// Three letter ISO language name, e.g. "eng".
        /// </summary>
        public string PreferedLanguageThreeLetter { get; set; }

        /// <summary>
        /// Number of downloads that may run at once.
        /// </summary>
        public int MaximumDownloadThreads { get; set; }

        /// <summary>
        /// Root folder of the downloaded drivers.
        /// </summary>
        public string Download_Directory { get; set; }

        /// <summary>
        /// Folder of the installers' log files.
        /// </summary>
        public string LogFile_Directory { get; set; }

        /// <summary>
        /// Time in milliseconds a download waits for the server's response.
        /// </summary>
        public int ResponseTimeout { get; set; } = 10000;
    }
}
