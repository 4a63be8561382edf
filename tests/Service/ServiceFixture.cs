/*
 * Owns the local download service process and the temporary folder tree that every Service test
 * writes. The constructor points WMI_REPOSITORY at the wmi folder and starts the service. Reset
 * gives each test new history and download folders and empties the served and received files. The
 * remaining helpers write catalogue.xml, WMI class files and package files, and RunExample runs
 * the example program under the same environment. All state lives in folders and process
 * environment variables, which is why the collection runs its tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Driver_Manager;
using Xunit;

namespace Tests.Service
{
    /// <summary>
    /// xUnit creates one ServiceFixture for all classes in the "Service" collection and disposes it
    /// after the last of them.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    /// <summary>
    /// Runs the driver download service stand-in (stubs/service/serve.py) on 127.0.0.1:443 over a
    /// catalogue folder that each test writes. test.sh runs these tests under the service's lock.
    /// Reset gives a test a new history (XDG_CONFIG_HOME) and download folder, an installer that
    /// changes no device (INSTALLER_DEVICE, see tests/IDUU/Installer), and empties the
    /// service's files and received folder.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// FileOf keeps only a URL's path, so any host maps into the same files folder. For
        /// example, Mirror + "/3/chipset.exe" maps to catalogue/files/3/chipset.exe.
        /// </summary>
        public const string Mirror = "https://downloadmirror.intel.com";
        /// <summary>
        /// A unique folder for the fixture's lifetime, deleted by Dispose.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "service-tests-" + Guid.NewGuid().ToString("N"));
        public string CatalogueDir => Path.Combine(Dir, "catalogue");
        public string ReceivedDir => Path.Combine(Dir, "received");
        public string WmiDir => Path.Combine(Dir, "wmi");
        public string Downloads { get; private set; }
        /// <summary>
        /// Written into catalogue.xml by Catalogue and set to 0 by Reset. Tests must change it
        /// before calling Catalogue for it to take effect.
        /// </summary>
        public int FileRate;
        /// <summary>
        /// Drivers and PnP instances share this class GUID, so catalogue drivers and device records
        /// agree on it.
        /// </summary>
        public const string ClassGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";
        private Process _service;

        /// <summary>The major.minor that DriverManager matches against the OS list.</summary>
        public static readonly string OsVersion = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;

        public ServiceFixture()
        {
            Directory.CreateDirectory(WmiDir);
            // Set before anything reads WMI, for the service and for DriverManager in this
            // process; RunExample passes it on explicitly as well.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", WmiDir);
            Start();
        }

        public void Reset()
        {
            // Each test gets a new subfolder; earlier ones stay until Dispose deletes Dir.
            var test = Path.Combine(Dir, Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(test, "config"));
            Downloads = Path.Combine(test, "downloads");
            Environment.SetEnvironmentVariable("INSTALLER_DEVICE", "none");
            // Setting the variable to null removes it, so no version from an earlier test reaches
            // the installer.
            Environment.SetEnvironmentVariable("INSTALLER_VERSION", null);
            FileRate = 0;
            // catalogue.xml is not deleted; the next Catalogue call overwrites it.
            foreach (var folder in new[] { Path.Combine(CatalogueDir, "files"), ReceivedDir })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>Path of a URL's file in the catalogue.</summary>
        public string FileOf(string url)
        {
            var path = Path.Combine(CatalogueDir, "files", new Uri(url).AbsolutePath.TrimStart('/'));
            // The directory is created so callers can write to the returned path directly.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>A package at the URL: the tests' installer (tests/IDUU/Installer) as it is, or as setup.exe in a .zip.</summary>
        public void Package(string url)
        {
            // Installer.exe is expected next to the test assembly.
            var installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe");
            if (!url.EndsWith(".zip"))
                File.Copy(installer, FileOf(url));
            else
                using (var zip = System.IO.Compression.ZipFile.Open(FileOf(url), System.IO.Compression.ZipArchiveMode.Create))
                    System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, installer, "setup.exe");
        }

        /// <summary>
        /// Throws if the service has not written the named file.
        /// </summary>
        public string Received(string name) => File.ReadAllText(Path.Combine(ReceivedDir, name));

        public void Start()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the base directory until a folder holds the server script. TrimEnd
            // makes GetDirectoryName drop a whole folder even when the path ends in a slash.
            while (!File.Exists(Path.Combine(root, "stubs", "service", "serve.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            _service = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "service", "serve.py")}\" \"{CatalogueDir}\" \"{ReceivedDir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the service prints its first line; any other line means it failed to
            // start.
            if (_service.StandardOutput.ReadLine() != "listening")
                throw new InvalidOperationException("The service stand-in did not start (is 127.0.0.1:443 taken, or stubs/service/setup.sh not run?)");
        }

        public void Stop()
        {
            // WaitForExit makes sure the process is gone before Start or Dispose continues.
            _service.Kill();
            _service.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Dir, true);
        }

        /// <summary>A DriverManager with the service's URLs, as the window's settings give them.</summary>
        public DriverManager NewDriverManager()
        {
            // Tests pass _service.Downloads to the download calls; the Download_Directory set here
            // points elsewhere.
            var manager = new DriverManager();
            manager.DriverManagerSettings.ApiUrl = "https://downloadcenter.intel.com/iduu/";
            manager.DriverManagerSettings.IduuXmlUrl = "https://downloadmirror.intel.com/IDUU/";
            manager.DriverManagerSettings.Download_Directory = Path.Combine(Dir, "downloads");
            return manager;
        }

        /// <summary>Runs the example program (examples/DriverManagerExample) with the test's WMI repository; returns what it prints.</summary>
        public string RunExample(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "DriverManagerExample.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            // The child gets the test's WMI folder and history folder explicitly. MONO_IOMAP=all
            // makes mono forgiving of path case and separators.
            start.EnvironmentVariables["WMI_REPOSITORY"] = WmiDir;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            using (var example = Process.Start(start))
            {
                // Reading to the end before WaitForExit avoids a deadlock when the output fills
                // the pipe.
                var output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                // On a nonzero exit the printed output becomes the failure message.
                Assert.True(example.ExitCode == 0, output);
                return output;
            }
        }

        /// <summary>The drivers the example lists under a title, as "x file" (selected) or "- file", with " device" when asked.</summary>
        public static string[] Listed(string output, string title, bool device = false) =>
            output.Split('\n').SkipWhile(l => !l.StartsWith(title + ":")).Skip(1).TakeWhile(l => l.StartsWith("  ["))
                .Select(l => (l[3] == 'x' ? "x " : "- ") + l.Substring(l.LastIndexOf('/') + 1).Trim() +
                             (device ? " " + l.Substring(l.IndexOf(", device ") + 9, l.LastIndexOf(": ") - l.IndexOf(", device ") - 9) : ""))
                .ToArray();

        /// <summary>Writes catalogue.xml from its parts (ProductLine, OperatingSystem, IduuVersion, Driver elements).</summary>
        public void Catalogue(params XElement[] parts)
        {
            // Non-driver parts go straight under the root, and drivers are grouped under a Drivers
            // element, both in the order given; FileRate becomes a root attribute.
            new XElement("Catalogue", new XAttribute("FileRate", FileRate), parts.Where(p => p.Name != "Driver"),
                new XElement("Drivers", parts.Where(p => p.Name == "Driver"))).Save(Path.Combine(CatalogueDir, "catalogue.xml"));
        }

        /// <summary>Writes the WMI repository: one file a class, one element an instance.</summary>
        public void Wmi(params XElement[] classes)
        {
            // Every class file is removed first, including any Win32_PnPSignedDriver.xml the
            // installer changed, so nothing from an earlier machine remains.
            foreach (var file in Directory.GetFiles(WmiDir))
                File.Delete(file);
            foreach (var c in classes)
                c.Save(Path.Combine(WmiDir, c.Name + ".xml"));
        }

        public static XElement Line(int id, string name, params XElement[] boards) =>
            new XElement("ProductLine", new XAttribute("Id", id), new XAttribute("Name", name), boards);

        public static XElement Board(int id, string name, string aliases) =>
            new XElement("Board", new XAttribute("Id", id), new XAttribute("Name", name), new XAttribute("Aliases", aliases));

        /// <summary>
        /// The id goes into EPMID, and Is64 follows the running system.
        /// </summary>
        public static XElement Os(int id, string name, string version) =>
            new XElement("OperatingSystem", new XAttribute("Name", name), new XAttribute("EPMID", id),
                new XAttribute("Is64", Environment.Is64BitOperatingSystem ? 1 : 0), new XAttribute("IsServer", 0), new XAttribute("Version", version));

        /// <summary>A driver node as Driver reads it, for the boards listed (space separated).</summary>
        public static XElement Driver(string boards, string type, string version, string url, bool current = true, bool intelComponent = false,
                                      int[] os = null, string[] signatures = null, string registrySubkey = @"SOFTWARE\DriverUpdateTests\None", string reboot = "None") =>
            new XElement("Driver", new XAttribute("Boards", boards),
                new XElement("Driver_Name", type + " driver"),
                new XElement("Type", type),
                new XElement("Version", version),
                new XElement("Release_Date", "2016-05-01"),
                new XElement("IsCurrent", current),
                new XElement("IntelComponent", intelComponent),
                new XElement("File_Url", url),
                new XElement("Supported_OS_ID", (os ?? new[] { 1 }).Select(i => new XElement("ID", i))),
                new XElement("HardwareSignatures", (signatures ?? new string[0]).Select(s => new XElement("Signature", s))),
                new XElement("InstallRebootFlag", reboot),
                new XElement("DriverClassGUID", ClassGuid),
                new XElement("registrySubkey", registrySubkey));

        /// <summary>An Intel board (or another maker's), a desktop processor and the given PnP devices (hardware id, driver version).</summary>
        public void Machine(string manufacturer, string product, string processor, params string[] devices)
        {
            // Each device string is "hardware id=version", split at '='. ProductType 1 is a
            // workstation in Win32_OperatingSystem.
            Wmi(new XElement("Win32_BaseBoard", Instance(("Manufacturer", manufacturer), ("Product", product))),
                new XElement("Win32_Processor", Instance(("Name", processor))),
                new XElement("Win32_OperatingSystem", Instance(("ProductType", "1"))),
                new XElement("Win32_BIOS", Instance(("SMBIOSBIOSVersion", "EBH7710H.86A.0099"))),
                new XElement("Win32_PnPSignedDriver", devices.Select(d => d.Split('=')).Select(d =>
                    Instance(("HardWareID", d[0]), ("DriverVersion", d[1]), ("DriverDate", "20120101000000.******+000"), ("ClassGuid", ClassGuid)))));
        }

        /// <summary>
        /// Each property becomes one attribute of a single instance element.
        /// </summary>
        private static XElement Instance(params (string name, string value)[] properties) =>
            new XElement("Instance", properties.Select(p => new XAttribute(p.name, p.value)));
    }
}
