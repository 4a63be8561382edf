namespace DriverInfoNamespace
{
    /// <summary>
    /// One driver package and the device it is meant for: what the catalogue offers (available*),
    /// what detection found on this machine (current*, hardwareFound) and what an install did.
    /// </summary>
    public class DriverInfo
    {
        public string availablePackageDate;
        public string availablePackageName;
        public string availablePackagePath;
        public string availablePackageVersion;
        public string currentDriverDate;
        public string currentDriverDescription;
        public bool currentDriverInstalled;
        public string currentDriverManufacturer;
        public string currentDriverVersion;
        public string currentPackageDate;
        public string currentPackageVersion;
        public bool hardwareFound;
        public string hwDescription;
        /// <summary>One hardware id, or several joined by '|'.</summary>
        public string hwSignature;
        public string installErrorInfo;
        public string registrySubkey;
        public string registrySuccessValue;
        public string registryVersionValue;
        public string infFile;
        public string DriverClassGUID;
        public string VersionBeforeInstallation;
        public string VersionAfterInstallation;
        public bool IsInstallSuccessful;
        public string logFileDirectory;
        public bool is4ID;
        public string DownloadedURL;
        public string Region;
        public string InstallerName;
        public string InstallResult;
        public string FileName;
        public string OS;
        public string Bitness;
        public string Type;
    }
}
