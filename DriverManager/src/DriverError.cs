/*
 * Holds one driver install attempt's details as plain properties; ErrorReporting.SendError
 * serializes it to JSON, so these names become the sent keys.
 */
namespace Driver_Manager {
    public class DriverError {

        public string Region { get; set; }
        public string InstallerName { get; set; }
        public string InstallResult { get; set; }
        public string FileName { get; set; }
        public string OS { get; set; }
        public string Bitness { get; set; }
        public string Version { get; set; }
        public string InstalledVersion { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// The only non-string field, serialized as a JSON boolean.
        /// </summary>
        public bool InstallSuccess { get; set; }

    }
}
