using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using DriverInfoNamespace;
using IDUUDetection;
using Microsoft.Win32;
using Xunit;

namespace Tests.IDUU
{
    /// <summary>
    /// Detection and installation against a WMI repository written here (WMI_REPOSITORY) and the
    /// test installer (tests/IDUU/Installer), which changes a device's DriverVersion in it.
    /// </summary>
    public class IduuTests : IDisposable
    {
        /// <summary>
        /// Signature prefix only; the repository's HardWareID extends it with SUBSYS and REV parts,
        /// and detection still finds the device.
        /// </summary>
        const string NetId = @"PCI\VEN_8086&DEV_1503";
        const string NetClass = "{4d36e972-e325-11ce-bfc1-08002be10318}";

        readonly string _dir = Path.Combine(Path.GetTempPath(), "iduu-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Fresh GUID so tests never see each other's package values in the registry.
        /// </summary>
        readonly string _subkey = @"SOFTWARE\IDUUTests\" + Guid.NewGuid().ToString("N");
        readonly string _oldRepository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");

        string Repository => Path.Combine(_dir, "wmi");
        string Package => Path.Combine(_dir, "package");

        public IduuTests()
        {
            Directory.CreateDirectory(Repository);
            Directory.CreateDirectory(Package);
            // Set before any detection or install, so both those classes and the installer process
            // read this repository.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Repository);
            Board("Intel Corporation", "DZ77GA-70K");
            // DriverDate uses the WMI datetime form, which detection reports as 2012-09-20.
            new XElement("Win32_PnPSignedDriver",
                new XElement("Instance", new XAttribute("HardWareID", NetId + @"&SUBSYS_20368086&REV_04"), new XAttribute("DeviceName", "Intel(R) 82579V Gigabit Network Connection"),
                    new XAttribute("DriverVersion", "12.2.45.0"), new XAttribute("DriverDate", "20120920000000.******+000"), new XAttribute("ClassGuid", NetClass),
                    new XAttribute("Manufacturer", "Intel"), new XAttribute("InfName", "oem7.inf"))).Save(Path.Combine(Repository, "Win32_PnPSignedDriver.xml"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", _oldRepository);
            // Passing false means no exception when a test never created the subkey.
            Registry.LocalMachine.DeleteSubKeyTree(_subkey, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Overwrites the baseboard file, so a test can switch boards partway through.
        /// </summary>
        void Board(string manufacturer, string product) =>
            new XElement("Win32_BaseBoard", new XElement("Instance", new XAttribute("Manufacturer", manufacturer), new XAttribute("Product", product)))
                .Save(Path.Combine(Repository, "Win32_BaseBoard.xml"));

        /// <summary>Writes the installer into folder as exeName; run, it sets the device's driver to version.</summary>
        void Installer(string folder, string exeName, string version)
        {
            Directory.CreateDirectory(folder);
            // Installer.exe is expected in the test output folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe"), Path.Combine(folder, exeName));
            // Environment variables set here are inherited by the installer process that
            // InstallDriver starts.
            Environment.SetEnvironmentVariable("INSTALLER_DEVICE", NetId);
            Environment.SetEnvironmentVariable("INSTALLER_VERSION", version);
        }

        /// <summary>
        /// 29.1 and 2024-05-01 are the values the zip test later expects in the subkey.
        /// </summary>
        DriverInfo Driver(string packageName) => new DriverInfo
        {
            availablePackageName = packageName, availablePackagePath = Package, availablePackageDate = "2024-05-01",
            availablePackageVersion = "29.1", hwSignature = NetId, DriverClassGUID = NetClass, logFileDirectory = _dir, registrySubkey = _subkey,
        };

        DriverInfo InstallZip(string version, bool withSubkey)
        {
            string content = Path.Combine(_dir, "content");
            Installer(Path.Combine(content, "PRO1000"), "setup.exe", version);
            // The zip holds PRO1000/setup.exe and is placed in Package as driver.zip.
            ZipFile.CreateFromDirectory(content, Path.Combine(Package, "driver.zip"));
            // Without the subkey, the failing-install test expects none to be created.
            if (withSubkey)
            {
                Registry.LocalMachine.CreateSubKey(_subkey).Dispose();
            }
            return new IDUUInstall.IDUUInstall().InstallDriver(Driver("driver.zip"), "", "");
        }

        static List<DriverInfo> Detect(params string[] signatures)
        {
            // Wraps each signature in an otherwise empty DriverInfo, and GetDriverData fills these
            // in place.
            var drivers = signatures.Select(s => new DriverInfo { hwSignature = s }).ToList();
            Assert.True(new IduuDetection().GetDriverData(ref drivers));
            return drivers;
        }

        [Fact]
        public void Detection_FindsTheIntelBoardAndThePresentDeviceOnly()
        {
            // Pre-seeded package values that detection reads back as currentPackageVersion and
            // currentPackageDate.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_subkey))
            {
                key.SetValue("PackageVersion", "28.0");
                key.SetValue("PackageDate", "2023-01-01");
            }
            var drivers = new List<DriverInfo>
            {
                new DriverInfo { hwSignature = @"PCI\VEN_8086&DEV_15B8|" + NetId, registrySubkey = _subkey },
                new DriverInfo { hwSignature = @"PCI\VEN_8086&DEV_0152" },
            };

            Assert.True(new IduuDetection().GetDriverData(ref drivers));

            Assert.Equal("DZ77GA-70K", new IduuDetection().GetMotherboardModelIfIntel());
            Assert.True(drivers[0].hardwareFound);
            Assert.Equal("12.2.45.0", drivers[0].currentDriverVersion);
            Assert.Equal(new DateTime(2012, 9, 20), Convert.ToDateTime(drivers[0].currentDriverDate));
            Assert.Equal(NetClass, drivers[0].DriverClassGUID);
            Assert.Equal("28.0", drivers[0].currentPackageVersion);
            Assert.Equal("2023-01-01", drivers[0].currentPackageDate);
            Assert.False(drivers[1].hardwareFound);
            Assert.Null(drivers[1].currentDriverVersion);

            // With a different manufacturer, the board model comes back as "N/A".
            Board("ASUSTeK COMPUTER INC.", "P8Z77-V");
            Assert.Equal("N/A", new IduuDetection().GetMotherboardModelIfIntel());
        }

        [Fact]
        public void Detection_MatchesAnyOfTheJoinedSignatures()
        {
            // The lowercased NetId still matches, so matching ignores case; two absent signatures
            // and an empty one are not found.
            var drivers = Detect(NetId.ToLowerInvariant() + "|" + @"PCI\VEN_8086&DEV_1E22", @"PCI\VEN_8086&DEV_0152|PCI\VEN_8086&DEV_1E22", "");

            Assert.Equal(new[] { true, false, false }, drivers.Select(d => d.hardwareFound));
        }

        [Fact]
        public void InstallZip_RunsSetupRemovesTheExtractAndWritesPackageData()
        {
            DriverInfo di = InstallZip("12.15.22.3", true);

            Assert.True(di.IsInstallSuccessful);
            Assert.Equal("12.2.45.0", di.VersionBeforeInstallation);
            Assert.Equal("12.15.22.3", di.VersionAfterInstallation);
            Assert.False(Directory.Exists(Path.Combine(Package, "extract")));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_subkey))
            {
                Assert.Equal("29.1", key.GetValue("PackageVersion"));
                Assert.Equal("2024-05-01", key.GetValue("PackageDate"));
            }
        }

        [Fact]
        public void InstallZip_WithoutSubkey_FailsWhenTheDriverVersionWentDown()
        {
            DriverInfo di = InstallZip("11.0.5.0", false);

            Assert.Equal("11.0.5.0", di.VersionAfterInstallation);
            Assert.False(di.IsInstallSuccessful);
            Assert.Null(Registry.LocalMachine.OpenSubKey(_subkey));
        }

        [Fact]
        public void InstallExe_RunsThePackageAndSucceedsOnANewerDriver()
        {
            // An .exe package is run directly, with nothing extracted.
            Installer(Package, "PRO1000.exe", "12.15.22.3");

            DriverInfo di = new IDUUInstall.IDUUInstall().InstallDriver(Driver("PRO1000.exe"), "", "");

            Assert.Equal("12.15.22.3", di.VersionAfterInstallation);
            Assert.True(di.IsInstallSuccessful);
        }

        [Fact]
        public void InstallExe_FindsTheDeviceByAnyOfTheJoinedSignatures()
        {
            Installer(Package, "PRO1000.exe", "12.15.22.3");
            DriverInfo di = Driver("PRO1000.exe");
            // The absent signature comes first, so the version lookup must try the later one.
            di.hwSignature = @"PCI\VEN_8086&DEV_15B8|" + NetId;

            new IDUUInstall.IDUUInstall().InstallDriver(di, "", "");

            Assert.Equal("12.2.45.0", di.VersionBeforeInstallation);
            Assert.True(di.IsInstallSuccessful);
        }

        [Fact]
        public void Install_ThrowsWhenTheInstallerCannotStart()
        {
            // Not a valid program, so starting it throws a Win32Exception or a subclass.
            File.WriteAllText(Path.Combine(Package, "broken.exe"), "not a program");

            Assert.ThrowsAny<Win32Exception>(() => new IDUUInstall.IDUUInstall().InstallDriver(Driver("broken.exe"), "", ""));
        }
    }
}
