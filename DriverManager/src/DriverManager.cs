using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Net;
using System.Threading;
using System.Reflection;
using System.Data;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

using IDUUDetection;
using IDUUInstall;
using DriverInfoNamespace;
using Microsoft.Win32;

namespace Driver_Manager
{
    /// <summary>
    /// The DriverManager class provides the necessary functionality for Auto Detect and Manual Search driver detection, selection,
    /// and installation. This class essentially acts as an Artifact Manager since it is not limited to just driver artifacts.
    /// This class utilizes the <see cref="IDUUDetection"/> library for artifact detection and the <see cref="IDUUInstall"/> library for
    /// artifact installation. The Driver Manager is designed to support complex logic for application installation while remaining as
    /// agnostic as possible to the environment.
    /// 
    /// The <see cref="AutoDetectDrivers"/> data flow is as follows:
    /// 1. Retrieve the current host OS version.
    /// 2. Retrieve the current host motherboard model.
    ///     .The motherboard is used to determine if the current host is an Intel Motherboard.
    ///	3. Retrieve a list of drivers supported for the current host OS and MB from the website.
    ///     .Communications with the driver xml web service occurs here.
    ///	4. Pass this list to the detection library to determine which drivers are required.
    ///     .It is in this step that the base for the auto detect functionality is performed.
    ///     .The base of this functionality is detecting drivers that are out of the auto detect jurisdiction, full detection mode.
    ///     .Next, the FDM filtered list is scanned for auto detect drivers.
    ///     .FDM is designed to detect possible hardware mismatches with its current capabilities or lack of.
    ///     .AutoDetectDrivers.exe has no interaction with FDM.
    ///	5. Upon the successful retrieval of the detected drivers list, that list is filtered and formatted to fit the data structure used in Driver_Manager.dll.
    /// 
    /// During the manual search phase, the host current OS and MB are no longer checked; the drivers list for the selected OS and MB are downloaded and used
    /// without the assistance of the detection library.  The detection library is used to resolve any dependencies and conflicts with the installed drivers,
    /// mismatched drivers, commonly related drivers, etc.
    /// 
    /// All driver downloads are handled by the <see cref="DownloadDrivers"/> method.  All driver downloads are added to a driver download queue. The driver
    /// download queue keeps track of the current driver download state: Downloading, Paused, and Finished.
    /// 
    /// The Pause and Stop functionality is not really in use, here and in the UI; the team decided to not disclose this functionality.  The Driver Manager provides this kind of
    /// functionality for flexibility when using the Driver Manager's API.
    /// 
    /// Whenever the DriverManager is instantiatated, it is up to the instansiating program to use the currently downloaded state to compare each
    /// driver object's Release date: DriverManager.Driver.Release_Date vs. DriverHistoryManager.HistoryRecord.releaseDate. If the driver's release date and download
    /// folder aren't the same as what is listed as already downloaded in the DriverHistoryManager then the driver should not be considered downloaded.  The Driver Manager
    /// provides this kind of functionality for flexibility when using the Driver Manager's API.
    /// </summary>
    public class DriverManager : IDisposable
    {
        #region Constants

        /// <summary>
        /// Matched case-insensitively against the model that detection reports for other boards.
        /// </summary>
        private const string NotApplicable = "N/A";
        private const string Unknown = "UNKNOWN";
        private const string Graphics = "graphics";
        /// <summary>
        /// VerifyDownloadUrl appends "/" to this prefix before matching.
        /// </summary>
        private const string DCMirrorURL = "https://downloadmirror.intel.com";
        private const string Chipset = "chipset";
        private const string Wireless = "wireless";
        private const string IntelComponents = "Intel Components";
        private const string BIOS = "BIOS";

        #endregion

        #region Fields        

        //Host Environment Info
        private Motherboard _motherboard;
        private readonly Chipset _chipset;
        private OS _OS;

        /// <summary>
        /// Passed by ref to SHGetKnownFolderPath, which a readonly field would not allow outside a
        /// constructor.
        /// </summary>
        private static Guid FolderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        /// <summary>
        /// Sequential layout keeps the fields in declared order, so reordering or retyping them
        /// changes what the native call writes where.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private extern static int SHGetKnownFolderPath(ref Guid id,
            int flags, IntPtr token, out IntPtr path);

        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        #region API's

        /// <summary>
        /// Folder for storing driver data and downloading.
        /// </summary>
        private readonly string downloadFolder = "Intel_Drivers";

        /// <summary>
        /// API call to retrieve the Intel Chipset list.
        /// </summary>
        private readonly string apiGetChipsets = "GetProductGroups";

        /// <summary>
        /// API call to retrieve the Intel Chipset's Motherboard list.
        /// </summary>
        private readonly string apiGetMotherboards = "GetProductsByGroup?id=";

        /// <summary>
        /// API call to retrieve the Intel Motherboard's ID.
        /// </summary>
        private readonly string apiGetMotherboardId = "GetProductsByAlias/?alias=";

        /// <summary>
        /// API call to retrieve the current Motherboard's driver list.
        /// </summary>
        private readonly string apiGetByMotherboardId = "GetByProductId/?id=";

        /// <summary>
        /// API call to retrieve all driver files.
        /// </summary>
        private readonly string apiGetAllDownloads = "GetAllDownloads";

        /// <summary>
        /// API call to retrieve all operating systems supported.
        /// </summary>
        private readonly string apiGetOperatingSystems = "OSList.xml";

        /// <summary>
        /// API call to retrieve the IDUU version details.
        /// </summary>
        private readonly string apiIduuVersionDetails = "IDUU_Version.xml";


        /// <summary>
        ///API Keys
        /// </summary>
        private readonly string apiChipset = "Chipset";
        private readonly string apiChipset_ID = "Chipset_ID";
        private readonly string apiChipset_Name = "Chipset_Name";

        private readonly string apiDesktopBoard = "DesktopBoard";
        private readonly string apiMotherboard_ID = "Motherboard_ID";
        private readonly string apiMotherboard_Name = "Motherboard_Name";

        private readonly string apiOperatingSystemElement = "OperatingSystem";
        private readonly string apiOperatingSystem_Name = "Name";
        private readonly string apiOperatingSystem_EPM_ID = "EPMID";
        private readonly string apiOperatingSystem_Is64_Bit = "Is64";
        private readonly string apiOperatingSystem_IsServer = "IsServer";
        private readonly string apiOperatingSystem_Version = "Version";


        private readonly string apiIduuVersionDetailsElement = "IDUU_Version_Detail";
        private readonly string apiVersionElement = "Version";
        private readonly string apiIsCriticalUpdateElement = "IsCriticalUpdate";
        private readonly string apiDownloadUrlElement = "DownloadUrl";
        private readonly string apiLaunchFilePathElement = "LaunchFilePath";
        private readonly string apiIs32BitAppElement = "Is32BitApp";
        #endregion

        /// <summary>
        /// A Driver Manager object used to retrieve and manipulate the driver download history.
        /// </summary>
        private readonly DriverManagerHistory _downloadHistory = new DriverManagerHistory();

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private Dictionary<string, Driver> _drivers = new Dictionary<string, Driver>();

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private readonly Dictionary<string, Driver> _driverDownloadQueue = new Dictionary<string, Driver>();

        /// <summary>
        /// This object houses the Driver Manager settings for the instance
        /// </summary>
        public Settings DriverManagerSettings = new Settings();

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private readonly Dictionary<string, Driver> _driverInstallQueue = new Dictionary<string, Driver>();

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>s
        private readonly List<Motherboard> _chipsetMotherboards = new List<Motherboard>();

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        public ManualResetEvent threadMaxNumLimitEvent = new ManualResetEvent(true);

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private readonly ManualResetEvent pauseInstallEvent = new ManualResetEvent(true);

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private readonly object _currentNumberOfThreadsLock = new object();

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private int currentNumberOfThreads = 0;

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private bool DoesDownloadLoopRestart = false;

        /// <summary>
        /// This object houses the internals of the Driver_Manager.DriverManager class instance
        /// </summary>
        private string currentlyInstallingDriverId = "";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the detected Operating System name.
        /// </summary>
        public string DetectedOperatingSystem => _OS.Name;

        /// <summary>
        /// Gets the detected Operating System ID.
        /// </summary>
        public int OSID => _OS.Id;

        /// <summary>
        /// Gets the detected Motherboard name.
        /// </summary>
        public string DetectedMotherboard => string.IsNullOrWhiteSpace(_motherboard.Name) ? _motherboard.Model : _motherboard.Name;

        /// <summary>
        /// Gets the detected Motherboard iD.
        /// </summary>
        public int DetectedMotherboardId => _motherboard.Id;

        /// <summary>
        /// Gets the detected Chipset name.
        /// </summary>
        public string DetectedChipset => _chipset.Name;

        /// <summary>
        /// Gets the detected Motherboard type.
        /// </summary>
        public Boolean IsMotherboardIntel { get; private set; } = false;

        /// <summary>
        /// Gets the history list containing information about the previously installed drivers.
        /// Each HistoryRecord object contains information about the driver that was installed using for the number of
        /// extremly useful pourposes such as:
        /// 1. the driver name and file
        /// 2. the name of the file on the local system
        /// 3. the folder that the driver was installed in.
        /// </summary>
        public List<HistoryRecord> DownloadHistory => _downloadHistory.GetDownloadHistory();

        /// <summary>
        /// Gets a list of Drivers, which contains information about the drivers that were detected as installed from the system
        /// or just a collection of drivers that were manually selected for various OS and host environments.
        /// This will return null or an empty list if no drivers are detected or if no drivers were selected using a driver search of any kind.
        /// </summary>
        public List<Driver> Drivers
        {
            get
            {
                // Each read builds a new list, so changing the list leaves _drivers untouched
                // while the Driver objects are shared. It is never null.
                List<Driver> drivers = new List<Driver>();
                if (_drivers.Count > 0)
                    foreach (KeyValuePair<string, Driver> driver in _drivers)
                    {
                        drivers.Add(driver.Value);
                    }
                return drivers;
            }
        }

        /// <summary>
        /// Gets a list of Drivers, which contains information about the drivers that were detected as installed from the system
        /// or just a collection of drivers that were manually selected for various OS and host environments.
        /// This will return an empty list if no drivers are queued for install (see LoadInstallQueueDrivers), whatever a later search found.
        /// </summary>
        public List<Driver> InstallQueue
        {
            get
            {
                // Same rule as Drivers: a new list on each read, never null, with shared Driver
                // objects.
                List<Driver> drivers = new List<Driver>();
                if (_driverInstallQueue.Count > 0)
                    foreach (KeyValuePair<string, Driver> driver in _driverInstallQueue)
                    {
                        drivers.Add(driver.Value);
                    }
                return drivers;
            }
        }

        /// <summary>
        /// Gets the key value pair that represents the OS ID and OS details
        /// </summary>
        public Dictionary<int, OS> OSDataList { get; set; }

        /// <summary>
        /// Gets a list of Drivers, which contains information about only the drivers considered 'current'. A 'current' driver is a driver
        /// no older than three years.
        /// </summary>
        public List<Driver> AvailableDrivers => GetAvailableDrivers(true);

        /// <summary>
        /// Gets a list of Drivers, which contains information about only the drivers considered 'other'. An 'other' driver is a
        /// driver considered older than 3 years.
        /// </summary>
        public List<Driver> OlderDrivers => GetAvailableDrivers(false);

        /// <summary>
        /// Gets a list of Drivers, which contains information about only the drivers queued for download during the selection process.
        /// This method is used when invoking the Download Driver process after the driver selection, which is marked <b>IsSelectedForDownload</b>.
        /// </summary>
        public List<Driver> DriverDownloadList => _driverDownloadQueue.Values.ToList();

        /// <summary>
        /// Gets or sets the list of IDUU value for the drivers to be installed
        /// </summary>
        public List<String> DriversToInstallList { get; set; } = null;

        #endregion

        #region events
        /// <summary>
        /// This event occurs when starting a driver download, and it is raised after each new chunk of data is received while downloading a driver through the DCL.
        /// </summary>
        public event DataReceivedEvent DriverDownloadProgress;

        /// <summary>
        /// This event is raised when the download was stopped whether it has been completed or cancelled or failed during download.
        /// </summary>
        public event DownloadStoppedEvent DownloadStopped;

        /// <summary>
        /// This event is raised after the download queue has completed all downloads or canceled the downloads.
        /// </summary>
        public event AllDownloadsStoppedEvent AllDownloadsStopped;

        /// <summary>
        /// This event occurs when starting a driver install, and it is raised when an install action has been initiated on the target system.
        /// </summary>
        public event InstallStartedEvent InstallStarted;

        /// <summary>
        /// This event occurs when starting a driver install, and it is raised when an install action has been finished on the target system successfully or had an error.
        /// </summary>
        public event InstallCompletedEvent InstallCompleted;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverManager"/> class.
        /// </summary>
        public DriverManager()
        {
            LoadSettings();
            // DefaultConnectionLimit is process-wide and applies to HTTP connections created after
            // this point, not only those made by this instance.
            ServicePointManager.DefaultConnectionLimit = 5;
        }

        /// <summary>
        /// Registers the driver object to inner event handling
        /// </summary>
        /// <param name="driver">driver object to which events have to be registered</param>
        private void AddlistenForDriverEvent(Driver driver)
        {
            // Each call adds another subscription, so calling it twice for one object makes each
            // event fire twice.
            driver.DownloadProgress += DriverProgressHandler;
            driver.DownloadStopped += DriverStoppedDownloadingHandler;
        }
        #region Functions
        /// <summary>
        /// This method detects the Windows Host OS.  
        /// </summary>
        private void GetCurrentOS()
        {
            Journal.TraceInformation("Trying to detect current OS");

            //initializing version info structure to get current OS version

            var tOsVersion = Environment.OSVersion;
            // Only major and minor are matched, so a 10.0 build of any number becomes "10.0".
            // Builds sharing major and minor map to the same list entry.
            string currentOSVersion = tOsVersion.Version.Major + "." + tOsVersion.Version.Minor;
            Journal.TraceInformation($"Detected current OS version: {currentOSVersion}");

            bool isWindowsServer = CurrentOS.IsWindowsServer();
            Journal.TraceInformation($"Is the current OS a server version? {isWindowsServer}");

            // The OS list comes from the service, so an unreachable endpoint leaves an empty list
            // and no match.
            var listOS = GetOperatingSystems();
            // An entry must match version, OS bitness and server flag together; the first such
            // entry wins.
            _OS = listOS.FirstOrDefault(W => W.Version == currentOSVersion && W.Is64Bit == Environment.Is64BitOperatingSystem && W.IsServer == isWindowsServer);

            Journal.TraceInformation($"Detected OS as: {_OS.Name ?? "Current OS not in IDUU supported OS list"}");
            Journal.TraceInformation("OS detection ended");

            Journal.LogElement("Software/OS", "Name", _OS.Name ?? "Not in support OS list");
            Journal.LogElement("Software/OS", "Version", currentOSVersion);
            Journal.LogElement("Software/OS", "IsServer", isWindowsServer.ToString());
        }

        public bool IsApiAvailable()
        {
            string operatingSystemsAPI = Path.Combine(DriverManagerSettings.IduuXmlUrl, apiGetOperatingSystems);
            string chipsetsAPI = Path.Combine(DriverManagerSettings.ApiUrl, apiGetChipsets);
            return TestApiPath(operatingSystemsAPI) && TestApiPath(chipsetsAPI);
        }
        /// <summary>
        /// GetMotherboard queries the motherboard and returns the model name.  It is important when using this method
        /// to determine if the motherboard queried is an Intel motherboard or not. It is safest to assume that the motherboard
        /// is an OEM motherboard.  As such, this method will query the motherboard and if the motherboard is not an
        /// Intel motherboard then it will have a model value of <b>N/A</b>. Knowing where this
        /// information has to be handled in the project is key to getting the information needed to install an Intel motherboard.
        /// As such, the IsMotherboardIntel value will be set based on the model name.
        /// </summary>
        private void GetMotherboard()
        {
            _motherboard = new Motherboard();

            // GetMotherboardModelIfIntel returns "N/A" for other boards. The comparison below
            // ignores case.
            _motherboard.Model = new IDUUDetection.IduuDetection().GetMotherboardModelIfIntel();

            if (_motherboard.Model.Equals(NotApplicable, StringComparison.OrdinalIgnoreCase))
            {
                IsMotherboardIntel = false;
                return;
            }

            IsMotherboardIntel = true;
            // Id and Name only come from the service for matched boards; for others they keep
            // their defaults.
            GetCurrentMotherboardDetails();
        }

        private void LoadSettings()
        {
            GetDefaultDirectories();
            // The language is stored lowercased, so "en-US" becomes "en-us".
            DriverManagerSettings.PreferedLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
            // This is the download thread limit used by DownloadDrivers and StartDownloadThread.
            DriverManagerSettings.MaximumDownloadThreads = 3;
        }

        private void GetDefaultDirectories()
        {
            string downloadsPath = null;

            // Version 6 and later use the known-folder API. Older systems use the parent of the
            // desktop folder, which is the profile folder.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                // Zero means success. On any other result, downloadsPath stays null and so does
                // Download_Directory.
                if (SHGetKnownFolderPath(ref FolderDownloads, 0, IntPtr.Zero, out var ptr) == 0)
                {
                    downloadsPath = Marshal.PtrToStringUni(ptr);
                    // The shell allocates the returned string, so it is freed with FreeCoTaskMem
                    // once copied.
                    Marshal.FreeCoTaskMem(ptr);
                    downloadsPath = Path.Combine(downloadsPath, downloadFolder);
                }
            }
            else
            {
                downloadsPath = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                downloadsPath = Path.Combine(downloadsPath, downloadFolder);
            }

            DriverManagerSettings.Download_Directory = downloadsPath;
            DriverManagerSettings.LogFile_Directory = Path.Combine(Path.GetTempPath(), "IntelDLM");

            // Only the log folder is created here; the download folder is left to the download
            // code.
            if (!Directory.Exists(DriverManagerSettings.LogFile_Directory))
            {
                Directory.CreateDirectory(DriverManagerSettings.LogFile_Directory);
            }
        }

        /// <summary>
        /// This method tests the API call given an API call string.
        /// </summary>
        /// <param name="APICall">APICall is a string that represents the target API call.</param>
        /// <returns>bool</returns>
        private bool TestApiPath(string APICall)
        {
            //test API call path here
            var results = true;
            var tRequest = WebRequest.CreateHttp(APICall);
            // A HEAD request checks that the endpoint answers without downloading the body. The
            // timeout is 20000 ms, so an unreachable host can hold the caller for 20 seconds per
            // probe.
            tRequest.Method = "Head";
            tRequest.Timeout = 20000;
            tRequest.UserAgent = Driver.iduuUserAgent;

            // The host is checked before any request is sent. A failure throws instead of
            // returning false, so callers see an exception rather than "unavailable".
            if (!Driver.ValidateHttpWebRequest(tRequest))
            {

                Journal.TraceError($"Invalid domain name for URL - {APICall}");
                throw new Exception("Invalid domain in URL");
            }

            try
            {
                var xReqResp = tRequest.GetResponse();
                // ResponseUri is the address reached after redirects, so a redirect to another
                // host throws here. Only WebException is caught below, so this exception reaches
                // the caller.
                if (!IsIntelHost(xReqResp.ResponseUri.Host))
                {
                    throw new Exception("Incorrect domain");
                }

                xReqResp.Close();
            }
            catch (WebException)
            {
                // Any WebException, including a timeout or an error status, reads as unavailable.
                results = false;
            }

            return results;
        }

        /// <summary>
        /// Checks whether the host name is intel.com or one of its subdomains.
        /// </summary>
        /// <param name="host">Host name to check.</param>
        /// <returns>True if the host belongs to the intel.com domain.</returns>
        private static bool IsIntelHost(string host)
        {
            // Accepts the exact domain or any subdomain of it. The leading dot in the suffix test
            // stops a host that only ends in the same letters, with no dot before them, from
            // matching. Null or empty hosts are rejected.
            return !string.IsNullOrEmpty(host) &&
                   (host.Equals("intel.com", StringComparison.OrdinalIgnoreCase) ||
                    host.EndsWith(".intel.com", StringComparison.OrdinalIgnoreCase));
        }

        #region DriverManager exposed methods
        /// <summary>
        /// This method is the driver host search for the entire Driver_Manager object and is the initial method for supplying the program with
        /// the host information.
        /// </summary>
        public void AutoDetectDrivers()
        {
            // Results and the download queue from any earlier search are discarded before the new
            // scan.
            if (_drivers.Count > 0)
                _drivers.Clear();
            if (_driverDownloadQueue.Count > 0)
                _driverDownloadQueue.Clear();

            // The OS has to be resolved before any driver query, because both branches filter on
            // _OS.Id.
            GetCurrentOS();
            GetMotherboard();
            var DMAppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            Journal.TraceInformation($"Driver Manager: {DateTime.Now.ToShortDateString()} Running an Autodetect on {_OS.Name} with build {DMAppVersion}");
            Journal.LogElement("IDUU", "Version", DMAppVersion);

            var supportedDrivers = new List<Driver>();
            var detectedDevices = new List<DriverInfo>();

            Journal.LogElement("Hardware/Motherboard", "IsIntel", IsMotherboardIntel.ToString());

            if (IsMotherboardIntel)
            {
                Journal.TraceInformation("Intel Board is True");
                GetCurrentMotherboardDetails();
                supportedDrivers = GetSupportedDrivers(_OS.Id, _motherboard.Id, true);
                foreach (var supportedDriver in supportedDrivers)
                    detectedDevices.Add(supportedDriver.detectionInfo);
            }
            else
            {
                Journal.TraceInformation("Intel Board is False");
                supportedDrivers = GetSupportedDriversForIntelComponents();
                foreach (var supportedDriver in supportedDrivers)
                    detectedDevices.Add(supportedDriver.detectionInfo);
            }

            try
            {
                Journal.TraceInformation($"Calling IDUUDetection.IDUUDetection().getDriverData with {detectedDevices.Count} driverInfos");
                // GetDriverData works on detectedDevices by reference. On false, nothing is
                // formatted and _drivers keeps whatever was loaded before.
                if (new IduuDetection().GetDriverData(ref detectedDevices))
                {
                    Journal.TraceInformation("IDUUDetection.IDUUDetection().getDriverData returned true");
                    // For other boards, _drivers is filled only here from the detection results.
                    // Matched boards already loaded _drivers through GetSupportedDrivers.
                    if (!IsMotherboardIntel)
                        UpdateDriversListForIntelComponents(supportedDrivers, detectedDevices);

                    FormatDataInDriversDictionary();
                }
                else
                {
                    Journal.TraceError("IDUUDetection.IDUUDetection().getDriverData returned false");
                }
            }
            catch (Exception ex)
            {
                Journal.TraceError("Unexpected exception occurred: {0} " + ex);
                // The exception is logged and rethrown unchanged so callers still see the original
                // type.
                throw;
            }
        }

        /// <summary>
        /// Formats data in drivers dictionary
        /// </summary>
        private void FormatDataInDriversDictionary()
        {
            // One pass builds a new dictionary that replaces _drivers at the end. Any entry not
            // copied into tScanResults disappears from Drivers, AvailableDrivers and OlderDrivers.
            bool isCurrentBoardTablet = IduuDetection.IsTabletProc();
            var tScanResults = new Dictionary<string, Driver>();
            foreach (KeyValuePair<string, Driver> pair in _drivers)
            {
                #region Set Driver Object
                Journal.TraceInformation($"DriverManager: key is {pair.Key}");
                // The file name is the text after the last '/' in the key, lowercased; a key
                // ending "/pkg/Setup.EXE" gives "setup.exe". A key with no '/' is used whole,
                // since LastIndexOf returns -1.
                var currentFileName = pair.Key.Substring(pair.Key.LastIndexOf('/') + 1).ToLower();
                // Duplicates are judged by file name across different keys. The first driver met
                // in dictionary order wins and later ones are dropped.
                bool isDuplicateFile = tScanResults.Select(S => S.Value.File_Name.ToLower()).Contains(currentFileName);

                Journal.TraceInformation($"DriverManager: Is file name: {currentFileName} already exists in scan results: {isDuplicateFile}");
                if (!isDuplicateFile)
                {
                    Driver currentDriver = pair.Value;
                    DriverInfo currentDriverInfo = currentDriver.detectionInfo;
                    if (currentDriver.detectionInfo.hardwareFound)
                    {
                        Journal.TraceInformation($"DriverManager: Found hardware - Driver id {currentDriver.Id}, Hardware Signature {currentDriverInfo.hwSignature}, Current Driver Version {currentDriverInfo.currentDriverVersion}, Current Package Version {currentDriverInfo.currentPackageVersion}, 4ID Detected {currentDriverInfo.is4ID}\n");

                        // Chipset drivers are left out entirely on tablet processors, even when
                        // their hardware was found.
                        if (isCurrentBoardTablet && currentDriver.Type.Equals(Chipset, StringComparison.OrdinalIgnoreCase))
                        {
                            Journal.TraceInformation($"DriverManager: Chipset driver in a Tablet so skipping this in results. Driver Id: {currentDriver.Id}");
                        }
                        else
                        {
                            #region Fill InstalledVersion Value
                            if (currentDriver.Type.Equals(Wireless, StringComparison.OrdinalIgnoreCase))
                            {
                                Journal.TraceInformation($"DriverManager: Driver is of Wireless type so trying to get the PROSet version from registry path: {currentDriver.Installer_Result_Key} for Driver Id: {currentDriver.Id}");
                                // Installed_Version is replaced before the comparisons below, so
                                // wireless and BIOS drivers are judged on the registry or firmware
                                // value.
                                currentDriver.Installed_Version = GetProsetPackageVersion(currentDriver);
                            }
                            if (currentDriver.Type.Equals(BIOS, StringComparison.OrdinalIgnoreCase))
                            {
                                Journal.TraceInformation($"DriverManager: Driver is of BIOS type so trying to get the BIOS version for Driver Id: {currentDriver.Id}");
                                var tBiosVersion = IduuDetection.GetBiosVersion();
                                // An empty BIOS version becomes UNKNOWN. If it is compared on the
                                // non-graphics path, it parses as 0, so any numbered release is
                                // newer.
                                currentDriver.Installed_Version = string.IsNullOrWhiteSpace(tBiosVersion) ? Unknown : tBiosVersion;
                            }
                            #endregion

                            #region Get Latest Driver Version and Push data to Json Result
                            // Selection order is: the package version from detection, then
                            // Installed_Version, then dates. Only a strictly older installed
                            // version (result below 0) preselects a driver. Equal or newer leaves
                            // IsSelectedForDownload as it was.
                            if (currentDriver.IsCurrent)
                            {
                                if (!String.IsNullOrEmpty(currentDriverInfo.currentPackageVersion))
                                {
                                    Journal.TraceInformation($"Comparing currentDriverInfo.currentPackageVersion {currentDriverInfo.currentPackageVersion} vs currentDriver.Version {currentDriver.Version} for currentDriver.Type {currentDriver.Type}");
                                    if (CompareVersions(currentDriverInfo.currentPackageVersion, currentDriver.Version, currentDriver.Type) < 0)
                                        currentDriver.IsSelectedForDownload = true;

                                }
                                else if (!String.IsNullOrEmpty(currentDriver.Installed_Version))
                                {
                                    Journal.TraceInformation($"Comparing currentDriver.Installed_Version {currentDriver.Installed_Version} vs currentDriver.Version {currentDriver.Version} for currentDriver.Type {currentDriver.Type}");
                                    if (CompareVersions(currentDriver.Installed_Version, currentDriver.Version, currentDriver.Type) < 0)
                                        currentDriver.IsSelectedForDownload = true;

                                }
                                else
                                {
                                    Journal.TraceInformation($"Compairing currentDriver.Release_Date {currentDriver.Release_Date} vs currentDriverInfo.currentDriverDate {currentDriverInfo.currentDriverDate}");
                                    // With no version to compare, a release date on or after the
                                    // installed driver's date preselects the driver.
                                    // Installed_Version is then shown as UNKNOWN.
                                    if (currentDriver.Release_Date >= Convert.ToDateTime(currentDriverInfo.currentDriverDate))
                                        currentDriver.IsSelectedForDownload = true;

                                    currentDriver.Installed_Version = Unknown;
                                }

                                tScanResults[pair.Key] = currentDriver;
                            }
                            else
                            {
                                // Drivers that are not current are kept in the results but never
                                // preselected here.
                                tScanResults[pair.Key] = currentDriver;
                            }
                            #endregion
                        }
                    }
                    // Hack to added NUC back into scan results since it should have matched the manual search results.
                    else if (this._motherboard.Name.ToLower().Contains("compute stick") || this._motherboard.Name.ToLower().Contains("nuc kit") || this._motherboard.Name.ToLower().Contains("nuc board"))
                    {
                        Journal.TraceError($"DriverManager: The driver's Hardware ID was not found on the system but adding this driver to result list as this is a NUC or Compute Stick ({this._motherboard.Name}) and results should match with Manual Search. Driver Id: {currentDriver.Id}, HardwareSignature {currentDriverInfo.hwSignature}");
                        currentDriver.Installed_Version = Unknown;
                        tScanResults[pair.Key] = currentDriver;
                    }
                    else
                    {
                        Journal.TraceError($"DriverManager: Hardware was not found on the system. Driver Id: {currentDriver.Id}, HardwareSignature {currentDriverInfo.hwSignature}");
                    }
                }
                else
                {
                    Journal.TraceError($"DriverManager: Same file name: {currentFileName} already exists for another Driver Id within the current scan results so skipping this Driver {pair.Key} as duplicate");
                }
                #endregion
            }

            // Event subscriptions made by AddlistenForDriverEvent stay on the driver objects
            // carried into tScanResults.
            this._drivers.Clear();
            this._drivers = tScanResults;
        }

        /// <summary>
        /// Gets prosetPackage version
        /// </summary>
        /// <param name="currentDriver">driver object from which installer result key registry path is fetched</param>
        /// <returns></returns>
        private string GetProsetPackageVersion(Driver currentDriver)
        {
            string driverVersion = currentDriver.Installed_Version;
            try
            {
                string installerResultKey = currentDriver.Installer_Result_Key;
                // The registry view follows the OS bitness, not the process. A 32-bit process on
                // 64-bit Windows therefore still reads the 64-bit hive.
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey software64bit = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    using (RegistryKey key = software64bit.OpenSubKey(installerResultKey))
                    {
                        // Falls back to the existing Installed_Version when the key or its
                        // "version" value is missing.
                        driverVersion = key?.GetValue("version") != null ? key.GetValue("version").ToString() : currentDriver.Installed_Version;
                    }
                }
                else
                {
                    RegistryKey software32bit = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    using (RegistryKey key = software32bit.OpenSubKey(installerResultKey))
                    {
                        driverVersion = key?.GetValue("version") != null ? key.GetValue("version").ToString() : currentDriver.Installed_Version;
                    }
                }

                if (driverVersion.Split('.').Length > 3)
                {
                    int i = driverVersion.IndexOf('.');
                    i = driverVersion.IndexOf('.', i + 1);
                    i = driverVersion.IndexOf('.', i + 1);
                    driverVersion = driverVersion.Substring(0, i);
                }

                Journal.TraceInformation($"Found version or Installed_version after searching registry is {driverVersion}");
            }
            catch (Exception ex)
            {
                // Any failure, such as a null version reaching Split, is logged. The value held at
                // that point is returned.
                Journal.TraceError(ex.ToString());
            }
            return driverVersion;
        }

        /// <summary>
        /// Compares versions based on exceptional case for graphics drivers
        /// "installedVersion" as "19.30.1.0" 
        /// "latestVersion" as "19.10.2.3"
        /// "driverType" as "graphics"
        /// 
        /// case "graphics" where above is the exception taken to compare only the last number.
        /// 
        /// else
        /// comparsion will be made number by number.
        /// 
        /// </summary>
        /// <param name="installedVersion">Installed version string</param>
        /// <param name="latestVersion">Latest version string</param>
        /// <param name="driverType">Driver type</param>
        /// <returns>1 if the installed version is newer, -1 if it is older, else 0</returns>
        private int CompareVersions(string installedVersion, string latestVersion, string driverType)
        {
            int result = 0;

            string[] instVersionArray = installedVersion.Split('.');
            string[] lateVersionArray = latestVersion.Split('.');
            if (driverType.Equals(Graphics, StringComparison.OrdinalIgnoreCase))
            {
                // The graphics branch parses with Convert.ToInt32, so a non-numeric last part
                // throws FormatException, unlike the TryParse path below.
                if (Convert.ToInt32(instVersionArray[instVersionArray.Length - 1]) > Convert.ToInt32(lateVersionArray[lateVersionArray.Length - 1]))
                {
                    result = 1;
                }
                else if (Convert.ToInt32(instVersionArray[instVersionArray.Length - 1]) < Convert.ToInt32(lateVersionArray[lateVersionArray.Length - 1]))
                {
                    result = -1;
                }
            }
            else
            {
                // Only the common prefix is compared, stopping at the first part that differs.
                // "1.2" against "1.2.5" returns 0, so extra parts on either side never mark a
                // driver for download. A part that fails to parse counts as 0, so "1.x" equals
                // "1.0".
                for (int i = 0; i < Math.Min(instVersionArray.Length, lateVersionArray.Length) && result == 0; i++)
                {
                    if (!int.TryParse(instVersionArray[i], out int parsedInstVersion))
                    {
                        parsedInstVersion = 0;
                    }
                    if (!int.TryParse(lateVersionArray[i], out int parsedLateVersion))
                    {
                        parsedLateVersion = 0;
                    }

                    if (parsedInstVersion > parsedLateVersion)
                    {
                        result = 1;
                    }
                    else if (parsedInstVersion < parsedLateVersion)
                    {
                        result = -1;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method updates the drivers data structure for the local host hardware that was not found using the IDUU driver api.
        /// </summary>
        /// <param name="availableDrivers">List of Drivers that were retrieved for the Intel components.</param>
        /// <param name="foundSignatures">List of DriverInfo objects.</param>
        private void UpdateDriversListForIntelComponents(List<Driver> availableDrivers, List<DriverInfo> foundSignatures)
        {
            // At most one 4ID graphics driver is added per call, and only a current one. The first
            // match in foundSignatures order wins.
            bool graphicsDriver4IDExists = false;
            foreach (var availableSignature in foundSignatures)
            {
                // Entries whose hardware was not found are ignored, so their drivers never reach
                // _drivers.
                if (availableSignature.hardwareFound)
                {
                    Journal.TraceInformation($"DriverManager: Adding device {availableSignature.hwSignature}, Is4ID {availableSignature.is4ID}\n");

                    foreach (var currentDriver in availableDrivers)
                    {
                        // Each found entry is paired back to its driver through detectionInfo. The
                        // break statements stop at the first paired driver.
                        if (currentDriver.detectionInfo == availableSignature)
                        {
                            // Entries are keyed by File_Url, so the per-signature copies of one
                            // package collapse into one entry. A later copy replaces the earlier
                            // one unless the stored entry is a 4ID graphics driver.
                            if (_drivers.ContainsKey(currentDriver.File_Url) && _drivers[currentDriver.File_Url].Type.Equals(Graphics, StringComparison.OrdinalIgnoreCase) && _drivers[currentDriver.File_Url].Is4ID)
                            {
                                Journal.TraceInformation($"DriverManager: 4ID Device already detected for Driver ID {currentDriver.detectionInfo.hwSignature}, Skipping Device {currentDriver.File_Url}\n");
                                break;
                            }
                            else
                            {
                                Journal.TraceInformation($"DriverManager: Device {currentDriver.detectionInfo.hwSignature} Added to Driver ID {currentDriver.File_Url}, Is4ID {currentDriver.detectionInfo.is4ID}\n");

                                if (currentDriver.Type.Equals(Graphics, StringComparison.OrdinalIgnoreCase) && currentDriver.Is4ID)
                                {
                                    if (currentDriver.IsCurrent && !graphicsDriver4IDExists)
                                    {
                                        _drivers[currentDriver.File_Url] = currentDriver;
                                        // Each copy stored here is a distinct object, so each gets
                                        // its own single subscription.
                                        AddlistenForDriverEvent(_drivers[currentDriver.File_Url]);
                                        graphicsDriver4IDExists = true;
                                        break;
                                    }
                                    else
                                    {
                                        Journal.TraceInformation($"DriverManager: Driver ID {currentDriver.Id} for 4ID device {currentDriver.detectionInfo.hwSignature} is not current, Skipping Driver\n");
                                        break;
                                    }
                                }
                                else
                                {
                                    _drivers[currentDriver.File_Url] = currentDriver;
                                    AddlistenForDriverEvent(_drivers[currentDriver.File_Url]);

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetCurrentMotherboardDetails checks if the current motherboard is an Intel motherboard and sets the necessary information. If not an Intel
        ///  motherboard then we need to set the current left to null.  If an Intel motherboard we need to set the two fields important for this method,
        ///  the _motherboard.Id and _motherboard.Name.
        /// </summary>
        private void GetCurrentMotherboardDetails()
        {
            Journal.TraceInformation($"Getting motherboard details for {this._motherboard.Model}");

            Journal.TraceInformation($"Getting _DMSettings.ApiUrl for {this.DriverManagerSettings.ApiUrl}");
            Journal.TraceInformation($"Getting apiGetMotherboardId for {this.apiGetMotherboardId}");
            // The model is lowercased and appended after the query key, so model "ABC12" is sent
            // as "abc12".
            var apiPath = Path.Combine(DriverManagerSettings.ApiUrl, apiGetMotherboardId) + this._motherboard.Model.ToLower();
            Journal.TraceInformation($"Getting apiPath for {apiPath}");

            // With an unreachable endpoint, Id and Name stay as they were; they are still logged
            // below.
            if (TestApiPath(apiPath))
            {
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);
                if (!Driver.ValidateUri(urlPath))
                {
                    Journal.TraceError($"Invalid domain name for URL - {urlPath}");
                    throw new Exception("Invalid domain in URL");
                }

                var client = new WebClient();
                Driver.AddUserAgentToWebClient(ref client);
                Stream stream = null;

                try
                {
                    stream = client.OpenRead(urlPath);
                    var xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(stream);

                    var xmlRoot = xmlDoc.DocumentElement;
                    if (xmlRoot != null)
                    {
                        // Convert.ToInt32 throws on a missing or non-numeric id. The exception is
                        // logged and rethrown.
                        _motherboard.Id = Convert.ToInt32(xmlRoot[apiMotherboard_ID].InnerText);
                        _motherboard.Name = xmlRoot[apiMotherboard_Name].InnerText;
                    }

                    stream.Close();
                }
                catch (WebException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Journal.TraceError(ex.ToString());
                    throw;
                }
                finally
                {
                    // The stream is closed on every path, including a load failure.
                    stream?.Close();
                    client.Dispose();
                }
            }
            Journal.TraceInformation($"Motherboard Name = {this._motherboard.Name}, Motherboard Id = {this._motherboard.Id}");
            Journal.LogElement("Hardware/Motherboard", "Model", this._motherboard.Model);
            Journal.LogElement("Hardware/Motherboard", "Id", this._motherboard.Id.ToString());
            Journal.LogElement("Hardware/Motherboard", "Name", this._motherboard.Name);
        }

        /// <summary>
        /// This method gets all product lines available, i.e. all of the highest level chipsets available.  Usually, this
        /// method is used for the Manual Search mode, but it can be used for other purposes.
        /// </summary>
        /// <returns>Chipset has generic information about a given Intel chipset product line.  This method returns a List of Chipsets.</returns>
        public List<Chipset> GetProductLines()
        {
            // get chipsets for the host local platform
            var results = new List<Chipset>();
            var apiPath = Path.Combine(DriverManagerSettings.ApiUrl, apiGetChipsets);

            if (TestApiPath(apiPath))
            {
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);

                try
                {
                    var xDataTable = Driver.ReadDataTableFromUrl(urlPath, apiChipset);

                    if (null != xDataTable)
                        for (var i = 0; i < xDataTable.Rows.Count; i++)
                        {
                            var chipset = new Chipset();

                            // A non-numeric chipset id throws FormatException, which is not caught
                            // here.
                            chipset.Id = Convert.ToInt32(xDataTable.Rows[i][apiChipset_ID].ToString());
                            chipset.Name = xDataTable.Rows[i][apiChipset_Name].ToString();

                            results.Add(chipset);
                        }
                }
                catch (WebException)
                {
                    throw;
                }
            }

            return results;
        }

        /// <summary>
        /// GetMotherboards takes the chipset ID which directly corelates with Intel chipset
        /// and uses the chipset ID to get motherboards associated with it since some chipsets can be seen
        /// in multiple motherboards. This method also fills the chipsetMotherboards list so that it can be
        /// returned to the caller.
        /// </summary>
        /// <param name="chipset_ID">Chipset_ID is the parameter that should be gotten from a targeted Chipset selection, i.e. the Chipset.Id</param>
        /// <returns>List of Motherboard.</returns>
        public List<Motherboard> GetMotherboards(int chipset_ID)
        {
            // The list is cleared on each call and returned by reference, so a list a caller holds
            // changes on the next call. GetSupportedDrivers also reads it.
            _chipsetMotherboards.Clear();
            // get motherboards for the host local platform
            var apiPath = Path.Combine(DriverManagerSettings.ApiUrl, apiGetMotherboards) + chipset_ID;
            Journal.TraceInformation($"GetMotherboards for Chipset {chipset_ID}, Path {apiPath}");

            if (TestApiPath(apiPath))
            {
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);

                try
                {
                    var xDataTable = Driver.ReadDataTableFromUrl(urlPath, apiDesktopBoard);
                    if (null != xDataTable)
                    {
                        Journal.TraceInformation($"GetMotherboards found {xDataTable.Rows.Count} Motherboards");
                        for (var i = 0; i < xDataTable.Rows.Count; i++)
                        {
                            var mb = new Motherboard();

                            mb.Id = Convert.ToInt32(xDataTable.Rows[i][apiMotherboard_ID].ToString());
                            mb.Name = xDataTable.Rows[i][apiMotherboard_Name].ToString();

                            this._chipsetMotherboards.Add(mb);
                        }
                    }
                }
                catch (WebException)
                {
                    throw;
                }
            }

            return _chipsetMotherboards;
        }

        /// <summary>
        /// It gets all the OS Ids and updates OSDataList.
        /// </summary>
        public void GetOsDetails()
        {
            Dictionary<int, OS> osDataList = new Dictionary<int, OS>();
            // get operating systems for driver selection purposes.  Since most Intel Desktop platform board support multiple OSes
            // I decided to treat these as a separate part of teh driver selection for Manual Search mode.  If you don't like that
            // functionality then you simply reorder this so that we only query the Operation System information after the motherboard
            // selection is made.  Again, this is just my preference.
            var apiPath = Path.Combine(DriverManagerSettings.IduuXmlUrl, apiGetOperatingSystems);

            if (TestApiPath(apiPath))
            {
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);

                try
                {
                    var xDataTable = Driver.ReadDataTableFromUrl(urlPath, apiOperatingSystemElement);
                    if (null != xDataTable)
                        for (var i = 0; i < xDataTable.Rows.Count; i++)
                        {
                            OS winOS = new OS();

                            winOS.Name = xDataTable.Rows[i][apiOperatingSystem_Name].ToString();
                            // Only the text "1" counts as true for the bitness and server flags.
                            winOS.Is64Bit = xDataTable.Rows[i][apiOperatingSystem_Is64_Bit].ToString() == "1";
                            winOS.IsServer = xDataTable.Rows[i][apiOperatingSystem_IsServer].ToString() == "1";
                            winOS.Version = xDataTable.Rows[i][apiOperatingSystem_Version].ToString();
                            winOS.Id = Convert.ToInt32(xDataTable.Rows[i][apiOperatingSystem_EPM_ID].ToString());
                            // Dictionary.Add throws ArgumentException when two rows share an
                            // EPMID.
                            osDataList.Add(winOS.Id, winOS);
                        }
                }
                catch (WebException)
                {
                    throw;
                }
            }
            // OSDataList is replaced even when the endpoint is unreachable, leaving it empty.
            this.OSDataList = osDataList;
        }

        /// <summary>
        /// GetOperatingSystems method is used to get all the available Operating Systems that
        /// the callers can select from.  Most of the time this method is called when querying for the 
        /// motherboards; however, this can be done at any time during the driver selection phase.
        /// </summary>
        /// <returns>List of OS.</returns>
        public List<OS> GetOperatingSystems()
        {
            var results = new List<OS>();
            // get operating systems for driver selection purposes.  Since most Intel Desktop platform board support multiple OSes
            // I decided to treat these as a separate part of teh driver selection for Manual Search mode.  If you don't like that
            // functionality then you simply reorder this so that we only query the Operation System information after the motherboard
            // selection is made.  Again, this is just my preference.
            var apiPath = Path.Combine(DriverManagerSettings.IduuXmlUrl, apiGetOperatingSystems);

            if (TestApiPath(apiPath))
            {
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);

                try
                {
                    var xDataTable = Driver.ReadDataTableFromUrl(urlPath, apiOperatingSystemElement);
                    if (null != xDataTable)
                        for (var i = 0; i < xDataTable.Rows.Count; i++)
                        {
                            var winOS = new OS();

                            winOS.Name = xDataTable.Rows[i][apiOperatingSystem_Name].ToString();
                            winOS.Is64Bit = xDataTable.Rows[i][apiOperatingSystem_Is64_Bit].ToString() == "1";
                            winOS.IsServer = xDataTable.Rows[i][apiOperatingSystem_IsServer].ToString() == "1";
                            winOS.Version = xDataTable.Rows[i][apiOperatingSystem_Version].ToString();
                            winOS.Id = Convert.ToInt32(xDataTable.Rows[i][apiOperatingSystem_EPM_ID].ToString());

                            results.Add(winOS);
                        }
                }
                catch (WebException)
                {
                    throw;
                }
            }

            return results;
        }

		/// <summary>
		/// This method returns the OS's supported by the drivers of the given motherboard
		/// This will be used to auto populate the available OS check boxes
		/// </summary>
		/// <param name="motherboard_ID"></param>
		/// <returns></returns>
        public List<OS> GetOperatingSystems(int motherboard_ID)
        {
            var results = new List<OS>();

            // This call also reloads _drivers for the board, which manual search then uses in
            // GetSupportedDrivers.
            var osIDs = GetSupportedDriversAndOperatingSystems(motherboard_ID);

            if (osIDs != null)
            {
                // The join keeps only OS entries whose id some driver supports, in the order of
                // the OS list, and builds new OS objects for them.
                results = GetOperatingSystems().Join(osIDs, os => os.Id,
                                                                os_epm_id => os_epm_id,
                                                                (os, os_epm_id) => new OS
                                                                {   
                                                                    Id = os.Id,
                                                                    Is64Bit = os.Is64Bit,
                                                                    IsServer = os.IsServer,
                                                                    Name = os.Name,
                                                                    Version = os.Version
                                                                }).ToList();
            }

            return results;
        }

        /// <summary>
        /// This method refreshes the total data available.  It also generates a List of HashSet of all operating systems available for the given motherboard_ID
        /// The resulting HashSet contains only the IntegerHashString, i.e. it contains only the IDs of the operating systems available for the provided motherboard_ID.
        /// </summary>
        /// <param name="motherboard_ID">Used to get the driver results.</param>
        /// <returns>IEnumerable containing the OS Id's for the drivers that support the given motheboard_ID</returns>
        private IEnumerable<int> GetSupportedDriversAndOperatingSystems(int motherboard_ID)
        {
            Journal.TraceInformation($"GetSupportedDrivers for Motherboard {motherboard_ID}");
            // _drivers is emptied even when the endpoint turns out to be unreachable, leaving an
            // empty set.
            if (_drivers.Count > 0)
                _drivers.Clear();

            var apiPath = Path.Combine(DriverManagerSettings.ApiUrl, apiGetByMotherboardId) + motherboard_ID;

            if (TestApiPath(apiPath))
            {
                // Validate URL before using it
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);
                if (!Driver.ValidateUri(urlPath))
                {
                    Journal.TraceError($"Invalid domain name for URL - {urlPath}");
                    throw new Exception("Invalid domain in URL");
                }

                var client = new WebClient();
                Driver.AddUserAgentToWebClient(ref client);

                try
                {
                    var stream = client.OpenRead(apiPath);
                    var xmlDoc = new XmlDocument();
                    // A null XmlResolver stops the document from fetching external DTDs or
                    // entities while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(stream);

                    var xmlRoot = xmlDoc.DocumentElement;
                    if (null != xmlRoot)
                        for (var node = xmlRoot.FirstChild; null != node; node = node.NextSibling)
                            try
                            {
                                // node is a RemoteDriver object
                                var driver = new Driver(node.OuterXml);
                                driver.PreferedLanguage = DriverManagerSettings.PreferedLanguage;

                                if (driver.HardwareSignatures.Any())
                                {
                                    // All signatures are joined with '|' into one detection
                                    // string; signatures "A" and "B" give "A|B". A driver with
                                    // none keeps whatever the XML gave it.
                                    driver.HardwareSignature = driver.detectionInfo.hwSignature = string.Join("|", driver.HardwareSignatures);
                                }

                                // Keyed by File_Url, so a second node with the same URL is ignored
                                // and the first one stays.
                                if (!_drivers.ContainsKey(driver.File_Url))
                                {
                                    Journal.TraceInformation($"Found driver in api. Driver Id {driver.Id}");
                                    _drivers.Add(driver.File_Url, driver);
                                    AddlistenForDriverEvent(driver);
                                }
                            }
                            catch (Exception e)
                            {
                                Journal.TraceError("Error Loading one or more of the support DLL's. Exception Reported: " + e.Message);
                                if (e.InnerException != null)
                                    Journal.TraceError(e.InnerException.Message);
                                Journal.TraceError("Stack Trace: " + e.StackTrace);
                                // The first node that fails to build stops the walk; later nodes
                                // are not loaded.
                                break;
                            }
                    stream.Close();
                }
                catch (WebException)
                {
                    throw;
                }
            }

            var tListOfInts = new List<int>();
            if (_drivers.Values.Count > 0)
                tListOfInts = _drivers.Values.SelectMany(S => S.Supported_OS_ID).ToList();

            // Each OS id appears once. Drivers supporting {1,2} and {2,3} give 1, 2, 3.
            return tListOfInts.Distinct();
        }

        /// <summary>
        /// GetSupportedDrivers queries the API and downloads all drivers (their details) supported for the given OS and motherboard context. This method assumes
        /// that the motherboard supplied is an Intel motherboard and that the motherboard_ID supplied is a correct Id based on the return values from GetMotherboards or 
        /// GetCurrentMotherboardDetails. The Id needed is the Id returned from the Motherboard.Id and not the WindowsVersion.Id.  Also, the OS.Id must be properly
        /// supplied as well, which is from a return OS.Id from GetOperatingSystems.
        /// </summary>
        /// <param name="os_ID">int value indicating which operating system to use, usually from the OS list returned from GetOsData.
        ///  This method no longer assumes anything about the OS table, if you want to do something else with the OS Id list then you need to check before you call this method.
        /// </param>
        /// <param name="motherboard_ID">int value indicating which motherboard ID to use, which can be gotten from the Motherboard.Id</param>
        /// <returns>List of Drivers.</returns>
        public List<Driver> GetSupportedDrivers(int os_ID, int motherboard_ID, bool IsAutoScan)
        {

            Journal.TraceInformation($"GetSupportedDrivers for OS: {os_ID}, Motherboard {motherboard_ID}");

            // Auto scan reloads _drivers for the board. Manual search uses whatever
            // GetOperatingSystems(int) last loaded, so that call must come first for the same
            // board.
            if (IsAutoScan)
            {
                GetSupportedDriversAndOperatingSystems(motherboard_ID);
            }


            // Any pending download queue is dropped when a new driver list is produced.
            if (_driverDownloadQueue.Count > 0)
                _driverDownloadQueue.Clear();

            if (_motherboard.Id != motherboard_ID)
            {
                // _motherboard becomes the GetMotherboards entry with this id. When several
                // entries match, the last one wins; with no match, the current board stays.
                foreach (var item in _chipsetMotherboards)
                    if (item.Id == motherboard_ID) _motherboard = item;
            }
            var availableDrivers = new List<Driver>();
            foreach (Driver eachDriver in _drivers.Values)
            {
                if (eachDriver.Supported_OS_ID.Contains(os_ID))
                {
                    // Auto scan only offers drivers that carry hardware signatures, since only
                    // those can be checked by detection. Manual search offers every driver for the
                    // OS.
                    if (!IsAutoScan || eachDriver.HardwareSignatures.Any())
                    {
                        availableDrivers.Add(eachDriver);
                    }
                }
            }
            return availableDrivers;
        }

        /// <summary>
        /// Returns list of drivers for a successful result when the board is not Intel
        /// </summary>
        /// <returns>Returns list of drivers for Non Intel Boards</returns>
        private List<Driver> GetSupportedDriversForIntelComponents()
        {
            // get the details for every driver supported for this OS and motherboard
            var results = new List<Driver>();
            var apiPath = System.IO.Path.Combine(DriverManagerSettings.ApiUrl, apiGetAllDownloads);

            if (TestApiPath(apiPath))
            {
                // Validate URL before using it
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);
                if (!Driver.ValidateUri(urlPath))
                {
                    Journal.TraceError($"Invalid domain name for URL - {urlPath}");
                    throw new Exception("Invalid domain in URL");
                }

                var client = new WebClient();
                Driver.AddUserAgentToWebClient(ref client);
                try
                {
                    var stream = client.OpenRead(urlPath);
                    var xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(stream);
                    var xmlRoot = xmlDoc.DocumentElement;
                    if (null != xmlRoot)
                        for (var node = xmlRoot.FirstChild; null != node; node = node.NextSibling)
                        {
                            // node is a RemoteDriver object
                            var driver = new Driver(node.OuterXml);

                            // Only drivers flagged IntelComponent and listed for _OS.Id are kept,
                            // so GetCurrentOS must have run first.
                            if (driver.IntelComponent && driver.Supported_OS_ID.Contains(_OS.Id))
                            {
                                // One copy is made per hardware signature so that detection can
                                // answer for each signature separately. A driver with signatures
                                // A, B and C yields three entries with one signature each; a
                                // driver with none yields no entry.
                                for (int i = 0; i < driver.HardwareSignatures.Count; i++)
                                {
                                    // The copy is parsed again from the same XML so each entry has
                                    // its own detectionInfo rather than sharing one.
                                    Driver driverCopy = new Driver(node.OuterXml);
                                    driverCopy.HardwareSignature = driverCopy.detectionInfo.hwSignature = driver.HardwareSignatures[i];
                                    driverCopy.PreferedLanguage = DriverManagerSettings.PreferedLanguage;
                                    results.Add(driverCopy);
                                }
                            }
                        }
                    stream.Close();
                }
                catch (WebException)
                {
                    throw;
                }
            }

            return results;
        }

        /// <summary>
        /// DownloadDrivers takes the drivers selected from AvailableDrivers or OlderDrivers, queues them for download, and downloads the set
        /// of drivers selected. This may be developed and and updated in future version to handle a "handshake", i.e. a download queue is created
        /// that is fed to a secondary loop please see the Manual configuration of the driver manager.
        /// </summary>
        public void DownloadDrivers(List<string> driverIDs, string downloadDirectory)
        {
            // Release the pause event of all drivers already in the queue
            foreach (var activeDriverID in _driverDownloadQueue)
            {
                // Every driver already queued has its pause event released before new ones are
                // added. Requesting more downloads therefore also lets earlier held downloads
                // continue.
                activeDriverID.Value.pauseDownloadEvent.Set();
            }

            // Queue all selected drivers
            foreach (var driverID in driverIDs)
            {
                // Unknown ids and ids already queued are skipped. An id stays queued until
                // AutoDetectDrivers or GetSupportedDrivers clears the queue, so calling this again
                // for it does nothing.
                if (_drivers.ContainsKey(driverID) && !_driverDownloadQueue.ContainsKey(driverID))
                {
                    // A URL outside the mirror prefix only marks the driver Unavailable. It is
                    // still queued, and IsDownloadQueueFinished counts Unavailable as finished.
                    if (!VerifyDownloadUrl(_drivers[driverID].File_Url))
                    {
                        _drivers[driverID]._driverState = Driver.State.Unavailable;
                    }

                    _drivers[driverID].DownloadDirectory = downloadDirectory;
                    // This is the same lock the snapshot in StartDownloadThread and
                    // IsDownloadQueueFinished take, since both read the queue from other threads.
                    lock (_driverDownloadQueue)
                        _driverDownloadQueue.Add(driverID, _drivers[driverID]);
                }
            }

            // The first time a driver is queued for download should start the loop. After this point
            // the loop should be managed by this class instance - don't require developer to manage
            // the thread or understand how to manage one. Drivers queued while all download threads
            // run make the waiting loop walk the queue again.
            lock (_currentNumberOfThreadsLock)
            {
                // The queue count and the thread count are read under _currentNumberOfThreadsLock,
                // the lock StartDownloadThread uses to raise the count. At most one loop is
                // started per call, and only while a slot is free. Otherwise the running loop is
                // told to rescan.
                if (_driverDownloadQueue.Count > 0 && currentNumberOfThreads < DriverManagerSettings.MaximumDownloadThreads)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(StartDownloadThread), downloadDirectory);
                else if (_driverDownloadQueue.Count > 0)
                    DoesDownloadLoopRestart = true;
            }
        }

        /// <summary>
        /// This method is used to ensure the file is being downloaded from a trusted source. The file URL is checked to see if it is being downloaded from a DC mirror server.
        /// </summary>
        /// <param name="downloadURL">The File URL of a file that is about to be downloaded using the Driver Manager</param>
        /// <returns>A boolean value indicating if the download URL is from a DC mirror or not.</returns>
        private bool VerifyDownloadUrl(string downloadURL)
        {
            // The trailing "/" makes the prefix test end at the host, so a host that merely begins
            // with the mirror's name does not pass. The comparison ignores case, and a null URL
            // returns false.
            if (downloadURL != null && downloadURL.StartsWith(DCMirrorURL + "/", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            Journal.TraceError($"DriverManager: Skipping download from {downloadURL} as it is not from a verified source!");
            return false;
        }

        /// <summary>
        /// This method checks for the current driver state and if the driver state
        /// is "Unstarted" then the driver download is initiated using a new thread.
        /// </summary>
        /// <param name="driverID">Driver Id of the driver to be downloaded.</param>
        public void RetryDownloadDriverImpl(string driverID)
        {
            if (_drivers.ContainsKey(driverID))
            {
                _drivers[driverID].pauseDownloadEvent.Set();
                // Returning to Unstarted is what lets the download loop pick the driver up again.
                _drivers[driverID].DriverState = Driver.State.Unstarted;
                if (currentNumberOfThreads < DriverManagerSettings.MaximumDownloadThreads)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(StartDownloadThread), _drivers[driverID].DownloadDirectory);
                }
                else
                    DoesDownloadLoopRestart = true;
            }
        }

        /// <summary>
        /// This method loops through each of the queued drivers for download if the driver state
        /// is marked as Unstarted and it isn't already downloaded then it starts the driver download.
        /// </summary>
        /// <param name="downloadDirectory">downloadDirectory is used to check the downloaded file is already downloaded on the local system at the specified location.</param>
        private void StartDownloadThread(object downloadDirectory)
        {
            if (currentNumberOfThreads != 0)
                Journal.TraceWarning("currentNumberOfThreads is not 0 - " + currentNumberOfThreads);
            // The loop walks a copy: drivers may be queued while it waits for a download thread.
            List<KeyValuePair<string, Driver>> queuedDrivers;
            lock (_driverDownloadQueue)
                queuedDrivers = _driverDownloadQueue.ToList();
            // Enumerating _driverDownloadQueue directly would throw InvalidOperationException when
            // DownloadDrivers adds an entry while this loop is blocked on threadMaxNumLimitEvent.
            foreach (KeyValuePair<string, Driver> currentDriver in queuedDrivers)
            {
                // DownloadDrivers and RetryDownloadDriverImpl set this flag when every slot is
                // busy. The nested call takes a fresh snapshot so that newly queued or retried
                // drivers are reached. Entries already past Unstarted fail the state check below,
                // so a second walk does not start them again.
                if (DoesDownloadLoopRestart)
                {
                    DoesDownloadLoopRestart = false;
                    StartDownloadThread(downloadDirectory);
                }

                // A driver whose file and release date already match the history is reported
                // Complete without a request. It may be the last unfinished entry, so the
                // queue-finished check and history save run here as well as in the stop handler.
                if (IsDriverAlreadyDownloaded(currentDriver, (string)downloadDirectory))
                {
                    currentDriver.Value.DriverState = Driver.State.Downloaded;
                    DownloadStopped?.Invoke(this, new DownloadStoppedEventArgs(currentDriver.Value.Id, DownloadStoppedEventArgs.Status.Complete, ""));
                    if (IsDownloadQueueFinished())
                    {
                        _downloadHistory.Save();
                        AllDownloadsStopped?.Invoke(this);
                    }
                }
                else if (Driver.State.Unstarted == currentDriver.Value.DriverState)
                {
                    // A driver cancelled before its turn is finished off here and never started.
                    if (currentDriver.Value.IsCanceled)
                    {
                        currentDriver.Value.CancelDownloading();
                    }
                    else
                    {
                        // The state moves to Downloading before StartDownload runs. This keeps
                        // IsDownloadQueueFinished from treating the driver as done while its
                        // transfer is starting.
                        currentDriver.Value.DriverState = Driver.State.Downloading;
                        if (!currentDriver.Value.IsDownloaded)
                        {
                            // The resume offset comes from the history, keyed by File_Url, so a
                            // partial file continues rather than restarting from zero.
                            currentDriver.Value.resumeLocation = _downloadHistory.GetResumeLocation(currentDriver.Value.File_Url);
                            currentDriver.Value.responseTimeout = DriverManagerSettings.ResponseTimeout;
                            // RootDirectory is only filled when empty. A later retry keeps the
                            // first directory even if a different downloadDirectory is passed.
                            if (currentDriver.Value.RootDirectory == null)
                            {
                                currentDriver.Value.RootDirectory = (string)downloadDirectory;
                            }
                            string downloadLocation = GetSubDirectoryPath(currentDriver.Value.RootDirectory);
                            currentDriver.Value.StartDownload(downloadLocation);
                            lock (_currentNumberOfThreadsLock)
                            {
                                currentNumberOfThreads++;

                                // The reset happens inside the same lock that raises the count.
                                // Because of that, DisposeDownloadThread cannot set the event
                                // between the increment and the reset, which would leave the loop
                                // blocked with a slot free.
                                if (DriverManagerSettings.MaximumDownloadThreads <= currentNumberOfThreads)
                                    threadMaxNumLimitEvent.Reset();
                            }
                        }
                        // Blocks this loop once MaximumDownloadThreads downloads are running.
                        // DisposeDownloadThread sets the event again when a download stops, so one
                        // pass never has more than that many downloads at once. With the limit of
                        // 3, a fourth queued driver waits here until one of the first three ends.
                        // Below the limit the event is already set and the wait returns at once.
                        threadMaxNumLimitEvent.WaitOne();
                    }
                }
            }
            // Catches a restart request that arrived after the last restart check inside the loop.
            // Without it, drivers queued during the final download would never start.
            if (DoesDownloadLoopRestart)
            {
                DoesDownloadLoopRestart = false;
                StartDownloadThread(downloadDirectory);
            }
        }

        /// <summary>
        /// For the provided root directory or folder path appends a sub directory to the path according to the O.E.M. or ODM partner model or name.
        /// For manufacturers, the sub folder appended is the model's name e.g. DQ67SW and for Non Intel, the sub folder is "Intel Components".
        /// If both the parameters for O.E.M./ODM model or name are not available then the folder path will remain unchanged.
        /// </summary>
        /// <param name="RootDirectory">Root Directory or Path to which the subfolder needs to be appended to.</param>
        /// <returns>Returns the folder path with the subdirectory appended to it</returns>
        private string GetSubDirectoryPath(string RootDirectory)
        {
            // Boards taken from GetMotherboards carry only Id and Name, so Name is used. Root
            // "D:\Drivers" with model "ABC12" gives "D:\Drivers\ABC12".
            if (string.IsNullOrEmpty(_motherboard.Model))
            {
                return Path.Combine(RootDirectory, _motherboard.Name);
            }
            else if (_motherboard.Model.Equals(NotApplicable, StringComparison.OrdinalIgnoreCase))
            {
                // Boards reported as "N/A" share the IntelComponents folder.
                return Path.Combine(RootDirectory, IntelComponents);
            }
            else
            {
                return Path.Combine(RootDirectory, _motherboard.Model);
            }
        }

        /// <summary>
        /// This method is used to verify the driver is already downloaded by checking the folder, file name and release date of the driver.
        /// To initiate the check, it requires the driver object to map its details and download folder to check for driver verification.
        /// Considers driver downloaded if and only if the folder structure and its required file name exists and the release date is same
        /// as that of server otherwise it will ignore the check for driver being stored locally.
        /// </summary>
        /// <param name="currentDriver">Driver object containing the driver details fetched from the API.</param>
        /// <param name="downloadDirectory">Root or Download Folder.</param>
        /// <returns>Returns boolean value whether the driver was previously downloaded indicating a confirm state of previous download in the folder structure.</returns>
        private bool IsDriverAlreadyDownloaded(KeyValuePair<string, Driver> currentDriver, string downloadDirectory)
        {
            if (currentDriver.Value.RootDirectory == null)
            {
                currentDriver.Value.RootDirectory = downloadDirectory;
            }
            string driverLocation = GetSubDirectoryPath(currentDriver.Value.RootDirectory);
            // A driver counts as downloaded only when the file exists and the history release date
            // equals the current Release_Date. A newer release of the same file name is downloaded
            // again.
            if (Directory.Exists(driverLocation) && File.Exists(Path.Combine(driverLocation, currentDriver.Value.File_Name)))
            {
                // The record is read through a new DriverManagerHistory rather than
                // _downloadHistory.
                var downloadHistory = new DriverManagerHistory();
                HistoryRecord history = downloadHistory.GetDownloadHistoryRecord(currentDriver.Value.Id);

                if (history.ReleaseDate.Equals(currentDriver.Value.Release_Date))
                {
                    // DownloadDirectory is pointed at the board subfolder, where the installer
                    // later looks for the package.
                    currentDriver.Value.DownloadDirectory = driverLocation;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method is used to pause a driver whether in the queue or the current downloading driver.  If we have an ID to pause then pause that,
        /// we do this by passing in an empty or null string in that case we pause all or a specific driver download.
        /// </summary>
        /// <param name="driverID">String driver ID to target a download device for processing a Pause command.</param>
        public void PauseDownload(string driverID)
        {
            // A null or empty id pauses every queued driver.
            if (string.IsNullOrEmpty(driverID))
            {
                foreach (KeyValuePair<string, Driver> driver in _driverDownloadQueue)
                {
                    driver.Value.PauseDownload();
                }
            }
            else if (_driverDownloadQueue.ContainsKey(driverID))
            {
                _driverDownloadQueue[driverID].PauseDownload();
            }
        }

        /// <summary>
        /// This method is used to resume a driver whether in the queue or the current driver that is paused. We pass in either
        /// an empty or null string to do a resume all.
        /// </summary>
        /// <param name="driverID">String driver ID to target a download device for processing a Resume command.</param>
        public void ResumeDownload(string driverID)
        {
            // Pause events of drivers marked wasQueued are released first, so queued drivers can
            // continue as well as the targeted one.
            foreach (KeyValuePair<string, Driver> currentDriver in _driverDownloadQueue)
            {
                if (currentDriver.Value.wasQueued)
                {
                    currentDriver.Value.pauseDownloadEvent.Set();
                }
            }
            // Pass in an empty or null string to resume all drivers that are paused
            if (string.IsNullOrEmpty(driverID))
            {
                foreach (KeyValuePair<string, Driver> driver in _driverDownloadQueue)
                {
                    driver.Value.ResumeDownload();
                }
            }
            else if (_driverDownloadQueue.ContainsKey(driverID))
            {
                _driverDownloadQueue[driverID].pauseDownloadEvent.Set();
                _driverDownloadQueue[driverID].ResumeDownload();
            }
        }

        /// <summary>
        /// This method is used to stop a driver whether in the queue or the current driver to download.  This is similar to cancel feature. We pass an empty or null strig
        /// to do a stop all.
        /// </summary>
        /// <param name="driverID">String driver ID to target a download device for processing a Stop command.</param>
        public void StopDownload(string driverID)
        {
            if (string.IsNullOrEmpty(driverID))
            {
                foreach (KeyValuePair<string, Driver> driver in _driverDownloadQueue)
                {
                    // The pause event is released before stopping, so a download waiting on it is
                    // not left held.
                    driver.Value.pauseDownloadEvent.Set();
                    driver.Value.StopDownload();
                }
            }
            else if (_driverDownloadQueue.ContainsKey(driverID))
            {
                _driverDownloadQueue[driverID].pauseDownloadEvent.Set();
                _driverDownloadQueue[driverID].StopDownload();
            }
        }

        /// <summary>
        /// This method is used to retry a driver whether in the queue or the current driver to download.  This is similar to cancel feature and we pass a driver id that can
        /// be used to restart the download process of a given driver.
        /// </summary>
        /// <param name="driverID">String driver ID to target a download device for processing a Stop command.</param>
        public void RetryDownloadDriver(string driverID)
        {
            if (_driverDownloadQueue.ContainsKey(driverID))
            {
                // Clearing IsCanceled keeps the loop from cancelling the driver instead of
                // restarting it.
                _driverDownloadQueue[driverID].IsCanceled = false;
                RetryDownloadDriverImpl(driverID);
            }
        }
        #endregion

        // These are notification event methods
        private void DriverProgressHandler(object Sender, DataReceivedEventArgs driverDownloadData)
        {

            DriverDownloadProgress?.Invoke(this, driverDownloadData);
        }

        private void DriverStoppedDownloadingHandler(object sender, DownloadStoppedEventArgs driverStoppedData)
        {
            HistoryRecord record = new HistoryRecord();
            record.driverID = driverStoppedData.driver_ID;
            // The driver is looked up in the download queue, so only drivers added through
            // DownloadDrivers can raise this event.
            record.driverName = _driverDownloadQueue[driverStoppedData.driver_ID].Driver_Name;
            record.fileName = _driverDownloadQueue[driverStoppedData.driver_ID].File_Name;
            record.downloadFolder = _driverDownloadQueue[driverStoppedData.driver_ID].DownloadDirectory;
            record.driverVersion = _driverDownloadQueue[driverStoppedData.driver_ID].Installed_Version;
            record.packageVersion = _driverDownloadQueue[driverStoppedData.driver_ID].Version;
            record.status = driverStoppedData.stoppedState;
            if (driverStoppedData.stoppedState == DownloadStoppedEventArgs.Status.Partial)
            {
                record.bytesDownloaded = _driverDownloadQueue[driverStoppedData.driver_ID].resumeLocation;
                record.HWSig = _driverDownloadQueue[driverStoppedData.driver_ID].HardwareSignature;
            }
            record.OS_ID = OSID;
            record.productNameId = _motherboard.Id;
            record.isHidden = false;

            // Only completed downloads are written to the history; other statuses are passed on
            // without a record.
            if (driverStoppedData.stoppedState == DownloadStoppedEventArgs.Status.Complete)
            {
                record.downloadDate = DateTime.Now;
                record.ReleaseDate = _driverDownloadQueue[driverStoppedData.driver_ID].Release_Date;
                _downloadHistory.Add(record);
            }

            DownloadStopped?.Invoke(this, driverStoppedData);

            // A download slot is freed only when the event does not report WasQueued.
            if (!driverStoppedData.WasQueued)
            {
                DisposeDownloadThread();
            }

            // Since this method is called after every download event, we can check to see if there are no remaining downloads
            bool isComplete = IsDownloadQueueFinished();

            // We are now done with all downloads and can notify of this situation; the history holds
            // the completed ones whichever way the last download stopped
            if (isComplete)
            {
                // The history is saved and the end is reported once no driver is waiting,
                // downloading, paused or installing, whatever the last status was.
                _downloadHistory.Save();
                AllDownloadsStopped?.Invoke(this);
            }

        }

        /// <summary>
        /// True when no driver in the download queue is still waiting, downloading, paused or installing.
        /// </summary>
        private bool IsDownloadQueueFinished()
        {
            bool isComplete = true;
            lock (_driverDownloadQueue)
                foreach (var driverInQueue in _driverDownloadQueue)
                {
                    // Any other state, such as Downloaded, Unavailable or Cancelled, counts as
                    // finished. An empty queue is finished.
                    if (Driver.State.Unstarted == driverInQueue.Value.DriverState || Driver.State.Queued == driverInQueue.Value.DriverState ||
                        Driver.State.Downloading == driverInQueue.Value.DriverState ||
                        Driver.State.Paused == driverInQueue.Value.DriverState ||
                        Driver.State.Installing == driverInQueue.Value.DriverState)
                    {
                        isComplete = false;
                        break;
                    }
                }
            return isComplete;
        }
        private void DisposeDownloadThread()
        {
            lock (_currentNumberOfThreadsLock)
            {
                // The count never goes below 0. The event is released as soon as the count drops
                // under the limit.
                currentNumberOfThreads--;
                if (currentNumberOfThreads < 0)
                    currentNumberOfThreads = 0;
                if (DriverManagerSettings.MaximumDownloadThreads > currentNumberOfThreads)
                    threadMaxNumLimitEvent.Set();
            }

        }

        /// <summary>
        /// InstallDrivers takes a List of driver Ids. These drivers are matched against the driver install queue. If the id is found the driver
        /// is installed by calling the internal InstallDriver operation that handles the processing of the installation. If the id isn't found
        /// then installation is skipped. Note that the parameter driverList needs to have the existing driver ids, this can only come from the
        /// Driver.Driver_ID in the Driver object.
        /// </summary>
        /// <param name="driverList"></param>
        public void InstallDrivers(List<string> driverList)
        {
            // Only ids present in both the install queue and driverList are kept. OrderBy is
            // stable, so drivers keep queue order within one InstallRebootFlag value. An id listed
            // twice installs twice.
            var sortedInstallQueue = _driverInstallQueue
                                    .Join(driverList, queue => queue.Key,
                                                      driver => driver,
                                                      (queue, driver) => new { queue.Value })
                                    .OrderBy(o => o.Value.InstallRebootFlag)
                                    .Select(S => S.Value);

            foreach (Driver nextDriver in sortedInstallQueue)
            {
                // Note: a single driver installation cannot be done as a background thread.  You must let invoked to complete to ensure that the installer completes in a proper way before invoking the driver installation the next driver.
                try
                {
                    InstallDriver(nextDriver.Id);
                    // Waits while CancelInstall holds the event reset, so cancellations are marked
                    // before the next driver starts.
                    pauseInstallEvent.WaitOne();
                }
                catch (ImmediateRebootException)
                {
                    // An immediate reboot ends the batch. Remaining drivers are not installed and
                    // the method returns normally.
                    return;
                }
            }
        }

        /// <summary>
        /// InstallDriver is executed from the InstallDrivers method. This method is not thread safe and must be used in a blocking wait until it returns.
        /// Innovation spec 3.31 shows that we do not CURRENTLY support installing more than one driver at a time.
        /// </summary>
        /// <param name="driverID">driverID indicates the selection, assumes the driver is in the install queue</param>
        private void InstallDriver(string driverID)
        {
            if (_driverInstallQueue.ContainsKey(driverID))
            {
                // A cancelled driver reports Canceled and is skipped without touching the
                // installer.
                if (_driverInstallQueue[driverID]._driverState == Driver.State.Cancelled)
                {
                    Journal.TraceError($"Install has been canceled for driverId {driverID}");
                    NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.Canceled);
                    return;
                }
                // A driver that is not downloaded falls through to the Failed report at the end.
                if (_driverInstallQueue[driverID].IsDownloaded)
                {
                    currentlyInstallingDriverId = driverID;
                    try
                    {
                        // These fields tell the install library where to log and where the
                        // downloaded package lies.
                        _driverInstallQueue[driverID].detectionInfo.logFileDirectory = DriverManagerSettings.LogFile_Directory;
                        _driverInstallQueue[driverID].detectionInfo.availablePackagePath = _driverInstallQueue[driverID].DownloadDirectory;
                        _driverInstallQueue[driverID].detectionInfo.DownloadedURL = _driverInstallQueue[driverID].File_Url;

                        InstallStarted?.Invoke(this, new InstallStartedEventArgs(driverID));

                        Journal.TraceInformation("Driver Info In:");
                        Journal.TraceInformation(_driverInstallQueue[driverID].detectionInfo.ToDebugString());
                        var driverInfo = new IDUUInstall.IDUUInstall().InstallDriver(_driverInstallQueue[driverID].detectionInfo, _driverInstallQueue[driverID].Installed_Version, _driverInstallQueue[driverID].Version);

                        if (driverInfo.IsInstallSuccessful)
                        {
                            Journal.TraceInformation("Driver Info Out:");
                            Journal.TraceInformation(_driverInstallQueue[driverID].detectionInfo.ToDebugString());
                            _driverInstallQueue[driverID].IsInstalled = true;
                            // The install date is saved right away, so a reboot that follows still
                            // leaves it in the history.
                            _downloadHistory.AddInstallDate(driverID, DateTime.Now);
                            _downloadHistory.Save();
                            Journal.TraceInformation("Install driver returned true for driverId " + driverID);

                            driverInfo.Region = _driverInstallQueue[driverID].PreferedLanguage;
                            driverInfo.InstallerName = _driverInstallQueue[driverID].Installer_Name;
                            driverInfo.InstallResult = "Success";
                            driverInfo.FileName = _driverInstallQueue[driverID].File_Name;
                            driverInfo.OS = _OS.Name;
                            driverInfo.Bitness = _OS.Is64Bit ? "64-bit" : "32-bit";
                            driverInfo.Type = _driverInstallQueue[driverID].Type;
                            driverInfo.DownloadedURL = driverID;

                            Logger.Log(driverInfo, true);
                            Logger.LogToJournal(driverInfo, true);
                            // A deferred reboot lets the batch continue. An immediate one throws
                            // to stop InstallDrivers after the event is raised.
                            if (_driverInstallQueue[driverID].InstallRebootFlag == Driver.RebootFlag.Deferred)
                            {
                                Journal.TraceInformation("Install has completed and a deferred reboot is required.");
                                NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.AwaitingReboot);
                                _driverInstallQueue[driverID].IsWatingReboot = true;
                            }
                            else if (_driverInstallQueue[driverID].InstallRebootFlag == Driver.RebootFlag.Immediate)
                            {
                                NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.AwaitingReboot);
                                _driverInstallQueue[driverID].IsWatingReboot = true;
                                Journal.TraceInformation("Install has completed but an immediate reboot is required.");
                                throw new ImmediateRebootException();
                            }
                            else
                            {
                                Journal.TraceInformation("Install has completed and no reboot is required.");
                                NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.Success);
                                currentlyInstallingDriverId = "";
                            }
                        }
                        else
                        {
                            Journal.TraceInformation("Driver Info Out:");
                            Journal.TraceInformation(_driverInstallQueue[driverID].detectionInfo.ToDebugString());
                            NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.Failed);

                            driverInfo.Region = _driverInstallQueue[driverID].PreferedLanguage;
                            driverInfo.InstallerName = _driverInstallQueue[driverID].Installer_Name;
                            driverInfo.InstallResult = _driverInstallQueue[driverID].detectionInfo.installErrorInfo;
                            driverInfo.FileName = _driverInstallQueue[driverID].File_Name;
                            driverInfo.OS = _OS.Name;
                            driverInfo.Bitness = _OS.Is64Bit ? "64-bit" : "32-bit";
                            driverInfo.Type = _driverInstallQueue[driverID].Type;
                            driverInfo.DownloadedURL = driverID;

                            Logger.Log(driverInfo, false);
                            Logger.LogToJournal(driverInfo, false);

                            Journal.TraceError($"Install driver returned false for driverId {driverID}");
                            Journal.TraceError($"Installer result was {_driverInstallQueue[driverID].detectionInfo.installErrorInfo}");
                            currentlyInstallingDriverId = "";
                        }
                    }
                    catch (ImmediateRebootException)
                    {
                        // Rethrown so the general handler below does not report the reboot as a
                        // failed install.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is reported as Failed and logged, and the batch
                        // moves on to the next driver.
                        NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.Failed);

                        DriverInfo driverInfo = _driverInstallQueue[driverID].detectionInfo;
                        driverInfo.Region = _driverInstallQueue[driverID].PreferedLanguage;
                        driverInfo.InstallerName = _driverInstallQueue[driverID].Installer_Name;
                        driverInfo.InstallResult = "Exception Thrown!: " + ex.Message;
                        driverInfo.FileName = _driverInstallQueue[driverID].File_Name;
                        driverInfo.OS = _OS.Name;
                        driverInfo.Bitness = _OS.Is64Bit ? "64-bit" : "32-bit";
                        driverInfo.Type = _driverInstallQueue[driverID].Type;
                        driverInfo.DownloadedURL = driverID;

                        Logger.Log(driverInfo, false);
                        Logger.LogToJournal(driverInfo, false);

                        Journal.TraceError("Failed to install for driverId " + driverID);
                        Journal.TraceError(ex.ToString());
                        currentlyInstallingDriverId = "";
                    }
                    return;
                }
            }

            // Also reached when the id is not in the install queue.
            Journal.TraceError("Install can not proceed as driver is not downloaded for driverId " + driverID);
            NotifyInstallCompleted(driverID, InstallCompletedEventArgs.Status.Failed);
            return;
        }
        private void NotifyInstallCompleted(string driverId, InstallCompletedEventArgs.Status status)
        {
            InstallCompleted?.Invoke(this, new InstallCompletedEventArgs(driverId, status));
        }

        /// <summary>
        /// CancelInstall is a method that stops the current Install that is in progress. Just like download, we do not support several canceling type, thus
        /// we simply mark the current driver to cancel or we just cancel all drivers to be installed by passing in an empty or null string.
        /// </summary>
        /// <param name="Driver_ID">String driver ID to target a download device for processing a Cancel command.</param>
        /// <returns>Boolean value indicating the cancellation went well.</returns>
        public bool CancelInstall(string Driver_ID)
        {
            // Pause the install so that we can cancel
            pauseInstallEvent.Reset();

            // Only the exact empty string cancels everything. The driver in
            // currentlyInstallingDriverId is never marked, so an install already running goes to
            // its end.
            if ("" == Driver_ID)
            {
                foreach (KeyValuePair<string, Driver> driver in _driverInstallQueue)
                {
                    if (currentlyInstallingDriverId != driver.Key)
                    {
                        _driverInstallQueue[driver.Key]._driverState = Driver.State.Cancelled;
                        NotifyInstallCompleted(driver.Key, InstallCompletedEventArgs.Status.Canceled);
                    }
                }
                Journal.TraceInformation("Install has been requested to cancel for all remaining drivers.");
            }
            else if (_driverInstallQueue.ContainsKey(Driver_ID) && currentlyInstallingDriverId != Driver_ID)
            {
                // Cancellation takes effect when InstallDriver reaches this driver. The method
                // returns true whether or not an id matched.
                _driverInstallQueue[Driver_ID]._driverState = Driver.State.Cancelled;
                NotifyInstallCompleted(Driver_ID, InstallCompletedEventArgs.Status.Canceled);
                Journal.TraceInformation("Install has been requested to cancel for driverId " + Driver_ID);
            }

            // Restart the install thread
            pauseInstallEvent.Set();

            return true;
        }

        /// <summary>
        /// ShowLog opens the log path in file explorer.
        /// </summary>
        public void ShowLogFiles()
        {
            Process.Start(DriverManagerSettings.LogFile_Directory);
        }

        /// <summary>
        /// This method filters the driver dictionary for either current or older drivers and returns a list of Drivers available for
        /// download. The value passed to currentDrivers determines which group of drivers shall be used, true for currentDrivers and false
        /// for older Drivers, this is a list of Driver that have been filtered by currentDrivers.
        /// </summary>
        /// <param name="currentDrivers"></param>
        /// <returns>List of Driver.</returns>
        private List<Driver> GetAvailableDrivers(bool currentDrivers)
        {
            var results = new List<Driver>();

            if (0 < _drivers.Count)
                foreach (KeyValuePair<string, Driver> driver in _drivers)
                {
                    if (currentDrivers == driver.Value.IsCurrent)
                        results.Add(driver.Value);
                }

            return results;
        }

        /// <summary>
        /// HideDriverInHistory is a method used to hide a given driver in the history list.
        /// </summary>
        /// <param name="Driver_ID">String driver ID to target a download device for processing a Hide command.</param>
        public void HideDriverInHistory(string Driver_ID)
        {

            _downloadHistory.HideDriver(Driver_ID);
            _downloadHistory.Save();
        }

        /// <summary>
        /// This method is used to mark all drivers in the history list as hidden.
        /// </summary>
        public void ClearHistory()
        {
            _downloadHistory.HideAllDrivers();
            _downloadHistory.Save();
        }

        public void CancelPendingInstalls()
        {
            throw new NotSupportedException("CancelPendingInstalls is never implemented");
        }

        public void LoadInstallQueueDrivers()
        {
            // The queue is rebuilt from scratch on each call.
            _driverInstallQueue.Clear();

            // Only history for the detected OS and board is used, so detection must have run
            // first.
            IEnumerable<HistoryRecord> currentBoardDrivers = DownloadHistory.Where(u => u.OS_ID == this.OSID &&
                                                                                  u.productNameId == this.DetectedMotherboardId);
            foreach (var currentBoardDriver in currentBoardDrivers)
            {
                // Records whose file is no longer on disk are skipped.
                if (File.Exists(Path.Combine(currentBoardDriver.downloadFolder, currentBoardDriver.fileName)))
                {
                    if (Drivers != null)
                    {
                        // The history's driverID is matched against File_Url, the key used in
                        // _drivers.
                        var driver = Drivers.FirstOrDefault(u => u.File_Url == currentBoardDriver.driverID);

                        if (driver != null)
                        {
                            // A clone is queued, so install state changes do not alter the driver
                            // in _drivers.
                            Driver editedDriver = (Driver)driver.Clone();
                            editedDriver.IsInstalled = currentBoardDriver.installDate != null;
                            editedDriver._driverState = Driver.State.Downloaded;
                            editedDriver.DownloadDirectory = currentBoardDriver.downloadFolder;
                            // A null DriversToInstallList means every matching driver is queued.
                            if (DriversToInstallList == null || DriversToInstallList.Contains(editedDriver.File_Url))
                            {
                                _driverInstallQueue.Add(editedDriver.File_Url, editedDriver);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the XML data for iduu supported version, download and launch file details.
        /// </summary>
        /// <returns>The list of the latest supported iduu details as per the xml list</returns>
        private List<IduuVersionDetails> GetIduuVersionDetails()
        {
            var lstIduuVersion = new List<IduuVersionDetails>();
            var apiPath = System.IO.Path.Combine(DriverManagerSettings.IduuXmlUrl, apiIduuVersionDetails);
            if (TestApiPath(apiPath))
            {
                var urlPath = new Uri(apiPath, UriKind.RelativeOrAbsolute);
                try
                {
                    var xDataTable = Driver.ReadDataTableFromUrl(urlPath, apiIduuVersionDetailsElement);
                    if (null != xDataTable)
                    {
                        for (var i = 0; i < xDataTable.Rows.Count; i++)
                        {
                            var iduuVersion = new IduuVersionDetails();
                            // Convert.ToBoolean accepts "true" or "false" in any case, while "1"
                            // throws FormatException.
                            iduuVersion.IsCriticalUpdate = Convert.ToBoolean(xDataTable.Rows[i][apiIsCriticalUpdateElement].ToString());
                            iduuVersion.VersionNumber = new Version(xDataTable.Rows[i][apiVersionElement].ToString());
                            iduuVersion.DownloadUrl = xDataTable.Rows[i][apiDownloadUrlElement].ToString();
                            iduuVersion.LaunchFilePath = xDataTable.Rows[i][apiLaunchFilePathElement].ToString();
                            iduuVersion.Is32BitApp = Convert.ToBoolean(xDataTable.Rows[i][apiIs32BitAppElement].ToString());

                            lstIduuVersion.Add(iduuVersion);
                        }
                    }
                }
                catch (WebException)
                {
                    throw;
                }
            }

            return lstIduuVersion;
        }

        /// <summary>
        /// Gets the version number, download and launch file locations of the latest IDUU version
        /// </summary>
        /// <returns>Returns the IDUU version details corresponding to the latest IDUU version.</returns>
        public IduuVersionDetails GetLatestIduuDetails()
        {
            // Returns the entry with the highest version, or the default when the list is empty or
            // the endpoint is unreachable.
            return GetIduuVersionDetails().OrderByDescending(O => O.VersionNumber).FirstOrDefault();
        }

        /// <summary>
        /// Downloads the latest IDUU setup from the download URL and stores in the directory path
        /// </summary>
        /// <param name="URL">URL to download the Latest IDUU setup.</param>
        /// <param name="FolderPath">File Path to download file on step Environment.</param>
        /// <returns>Returns true for successful download</returns>
        public bool DownloadLatestIduu(string URL, string FolderPath)
        {
            try
            {
                // An unparsable URL or a host outside the allowed domain throws, and the catch
                // below turns that into false.
                if (!Uri.TryCreate(URL, UriKind.Absolute, out var downloadUri) || !IsIntelHost(downloadUri.Host))
                {
                    Journal.TraceError($"Invalid domain name for URL - {URL}");
                    throw new Exception("Invalid domain in URL");
                }

                if (!Directory.Exists(FolderPath))
                {
                    Journal.TraceInformation($"Driver Manager: Creating a new folder to download latest IDUU. Folder Path: {FolderPath}");
                    Directory.CreateDirectory(FolderPath);
                }

                using (var webClient = new WebClient())
                {
                    Journal.TraceInformation($"Driver Manager: Started Downloading Latest Installer from URL: {URL}");
                    webClient.Headers.Add("User-Agent", Driver.iduuUserAgent);
                    // FolderPath is joined by plain concatenation, so it must end with a
                    // separator. A URL ending "/setup.exe" and "C:\Temp\" give
                    // "C:\Temp\setup.exe".
                    webClient.DownloadFile(URL, FolderPath + URL.Substring(URL.LastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1));
                }
            }
            catch (Exception ex)
            {
                Journal.TraceError($"Driver Manager: Error while downloading latest IDUU Installer for upgrade from URL: {URL} to Folder path: {FolderPath}");
                Journal.TraceError(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Installs the latest downloaded IDUU setup
        /// </summary>
        /// <param name="URL">URL from which the Latest IDUU setup is downloaded.</param>
        /// <param name="FolderPath">File Path on windows from where the step environment is downloading.</param>
        /// <returns>True for successful installation</returns>
        public bool InstallNewIduu(string URL, string FolderPath)
        {
            try
            {
                Journal.TraceInformation($"Driver Manager: Started Installing process..");
                // The file path is built the same way as in DownloadLatestIduu, so both calls must
                // get the same URL and FolderPath.
                Process proc = new Process
                {
                    StartInfo =
                    {
                        Arguments = "/norestart /s /v /qn /min ",
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = FolderPath + URL.Substring(URL.LastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1),
                        UseShellExecute = false,
                        Verb = "runas"
                    }
                };
                proc.Start();
                // Returns true whenever the installer starts and exits, whatever its exit code.
                proc.WaitForExit();
                Journal.TraceInformation($"Driver Manager: Installation process exited without any exceptions");
                return true;
            }
            catch (Exception ex)
            {
                Journal.TraceError($"Driver Manager: Error installing latest IDUU Installer from Folder path: {FolderPath}");
                Journal.TraceError(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The Dispose implments the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            pauseInstallEvent.Dispose();
        }
    }
    #endregion
}
