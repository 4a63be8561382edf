using DriverInfoNamespace;
using IDUUDetection;

namespace Driver_Manager
{
    /// <summary>
    /// Records the result of every install: to the error reporting service (when turned on) and to
    /// the journal.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Address the error reports are posted to. No file names the service, so a host sets it.
        /// </summary>
        public static string ErrorReportingUrl { get; set; }

        /// <summary>
        /// Whether error reports are sent; off unless a host turns it on.
        /// </summary>
        public static bool ErrorReportingEnabled { get; set; }

        /// <summary>
        /// Sends the install result to the error reporting service.
        /// </summary>
        public static void Log(DriverInfo info, bool success)
        {
            ErrorReporting.SendError(ToError(info, success), ErrorReportingUrl, ErrorReportingEnabled);
        }

        /// <summary>
        /// Writes the install result to the journal.
        /// </summary>
        public static void LogToJournal(DriverInfo info, bool success)
        {
            var e = ToError(info, success);
            var line = $"Install result: {e.InstallResult}, success {e.InstallSuccess}, file {e.FileName}, installer {e.InstallerName}, type {e.Type}, version {e.Version}, installed version {e.InstalledVersion}, OS {e.OS} {e.Bitness}, region {e.Region}";
            if (success)
                Journal.TraceInformation(line);
            else
                Journal.TraceError(line);
        }

        private static DriverError ToError(DriverInfo info, bool success)
        {
            return new DriverError
            {
                Region = info.Region,
                InstallerName = info.InstallerName,
                InstallResult = info.InstallResult,
                FileName = info.FileName,
                OS = info.OS,
                Bitness = info.Bitness,
                Version = info.availablePackageVersion,
                InstalledVersion = string.IsNullOrEmpty(info.VersionAfterInstallation) ? info.currentDriverVersion : info.VersionAfterInstallation,
                Type = info.Type,
                InstallSuccess = success
            };
        }
    }
}
