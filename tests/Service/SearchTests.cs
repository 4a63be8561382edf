/*
 * Tests the search side of DriverManager against the local service. This covers API availability,
 * lookup, download and install of the newest updater, automatic detection on several kinds of
 * machine, and the manual line, board and OS search. TwoLines writes a catalogue of two product
 * lines, three boards and three OS entries plus the given drivers. Machine writes the WMI data the
 * detection reads. Automatic detection runs through the example program, and ServiceFixture.Listed
 * turns its printed lists into short comparable strings.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;
using static Tests.Service.ServiceFixture;

namespace Tests.Service
{
    [Collection("Service"), Trait("Category", "Service")]
    public class SearchTests
    {
        private readonly ServiceFixture _service;

        public SearchTests(ServiceFixture service)
        {
            _service = service;
            _service.Reset();
        }

        /// <summary>
        /// Besides the devices the DownloadTests machine has, these add a second graphics id, a
        /// second network id and a wireless id, so some tests can have devices without drivers or
        /// drivers without devices.
        /// </summary>
        private const string Gfx = @"PCI\VEN_8086&DEV_0152", Gfx2 = @"PCI\VEN_8086&DEV_0412", Smbus = @"PCI\VEN_8086&DEV_1E22",
                             Lan = @"PCI\VEN_8086&DEV_1503", Lan2 = @"PCI\VEN_8086&DEV_153A", Wlan = @"PCI\VEN_8086&DEV_08B1";

        /// <summary>
        /// OS 1 carries the running system's version, so it is the OS that automatic search picks.
        /// Board 100 has two aliases, given space-separated.
        /// </summary>
        private void TwoLines(params System.Xml.Linq.XElement[] drivers)
        {
            _service.Catalogue(new[] {
                Line(10, "7 Series", Board(100, "Intel Desktop Board DH77EB", "DH77EB DH77EB-B3"), Board(101, "Intel Desktop Board DQ77MK", "DQ77MK")),
                Line(20, "NUC", Board(200, "Intel NUC Kit NUC5i5RYK", "NUC5i5RYB")),
                Os(1, "This OS", OsVersion), Os(2, "Windows 10, 64-bit", "10.0"), Os(3, "Windows 7, 64-bit", "6.1") }.Concat(drivers).ToArray());
        }

        [Fact]
        public void IsApiAvailable_IsTrueWithTheServiceUpAndFalseWithItDown()
        {
            TwoLines();
            using (var manager = _service.NewDriverManager())
            {
                Assert.True(manager.IsApiAvailable());
                // The service restarts in finally so that later tests in the collection still have
                // it when the assertion fails.
                _service.Stop();
                try
                {
                    Assert.False(manager.IsApiAvailable());
                }
                finally
                {
                    _service.Start();
                }
            }
        }

        [Fact]
        public void LatestIduu_IsTheNewestVersion_DownloadedIntoTheFolderAndInstalled()
        {
            _service.Catalogue(new[] { "3.2.0.1", "3.10.0.0", "3.9.5.7" }.Select(v => new System.Xml.Linq.XElement("IduuVersion",
                new System.Xml.Linq.XAttribute("Version", v), new System.Xml.Linq.XAttribute("IsCriticalUpdate", v == "3.10.0.0"),
                new System.Xml.Linq.XAttribute("DownloadUrl", $"{Mirror}/iduu/{v}/IDUU_Setup.exe"),
                new System.Xml.Linq.XAttribute("LaunchFilePath", "IDUU.exe"), new System.Xml.Linq.XAttribute("Is32BitApp", true))).ToArray());
            var setup = Path.Combine(_service.CatalogueDir, "files", "iduu", "3.10.0.0", "IDUU_Setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(setup));
            // The compiled setup writes its command-line arguments to installed.txt beside itself,
            // so the test can see that it ran and with which arguments.
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = setup },
                "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"installed.txt\"), string.Join(\" \", a)); } }");
            Assert.False(compiled.Errors.HasErrors);
            // The trailing slash matters because the test joins folder and file name by plain
            // concatenation.
            var folder = Path.Combine(_service.Dir, "update") + "/";

            using (var manager = _service.NewDriverManager())
            {
                var latest = manager.GetLatestIduuDetails();
                Assert.Equal(new Version(3, 10, 0, 0), latest.VersionNumber);
                Assert.True(latest.IsCriticalUpdate);

                // This URL is not in the catalogue, so the download must report failure.
                Assert.False(manager.DownloadLatestIduu("https://downloads.example.com/iduu/IDUU_Setup.exe", folder));
                Assert.True(manager.DownloadLatestIduu(latest.DownloadUrl, folder));
                Assert.Equal(File.ReadAllBytes(setup), File.ReadAllBytes(folder + "IDUU_Setup.exe"));

                Assert.True(manager.InstallNewIduu(latest.DownloadUrl, folder));
                // These are the switches InstallNewIduu passes to the setup program.
                Assert.Equal("/norestart /s /v /qn /min", File.ReadAllText(folder + "installed.txt").Trim());
            }
        }

        [Fact]
        public void AutoDetect_OnAnIntelBoard_FindsTheBoardsDriversForPresentDevicesAndSelectsTheOutdated()
        {
            // A unique key per run holding PackageVersion 20.1.0. The lan.exe driver points at it
            // through registrySubkey, and finally deletes it.
            var packageKey = @"SOFTWARE\DriverUpdateTests\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.LocalMachine.CreateSubKey(packageKey))
                key.SetValue("PackageVersion", "20.1.0");
            try
            {
                TwoLines(
                    Driver("100", "Graphics", "15.28.24.4229", Mirror + "/1/gfx.zip", signatures: new[] { Gfx }),
                    Driver("100", "Graphics", "15.28.24.4229", Mirror + "/2/gfx-b.zip", signatures: new[] { Gfx2 }),
                    Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/SetupChipset.zip", signatures: new[] { Smbus }),
                    Driver("100", "Chipset", "9.4.0.1030", Mirror + "/4/SetupChipset.zip", signatures: new[] { Smbus }),
                    Driver("100", "Ethernet", "20.4.0", Mirror + "/5/lan.exe", signatures: new[] { Lan }, registrySubkey: packageKey),
                    Driver("100", "Graphics", "9.17.10.2000", Mirror + "/6/gfx-old.zip", current: false, signatures: new[] { Gfx }),
                    Driver("100", "Wireless", "19.10.0", Mirror + "/7/wlan.exe", signatures: new[] { Wlan }),
                    Driver("100", "BIOS", "0110", Mirror + "/8/bios.exe"),
                    Driver("100", "Ethernet", "21.0.0", Mirror + "/9/lan-w10.exe", os: new[] { 2 }, signatures: new[] { Lan }),
                    Driver("200", "Graphics", "15.40.0.4000", Mirror + "/10/nuc-gfx.zip", signatures: new[] { Gfx }));
                // The device ids carry extra SUBSYS and REV suffixes beyond the catalogue
                // signatures, yet the listed drivers show they are still matched.
                _service.Machine("Intel Corporation", "DH77EB", "Intel(R) Core(TM) i5-3470 CPU @ 3.20GHz",
                    Gfx + "&SUBSYS_20368086&REV_09=9.17.10.2932", Gfx2 + "&REV_06=9.18.10.4300", Smbus + "&REV_04=9.3.0.1019", Lan + "&REV_04=99.0.0");

                var output = _service.RunExample();

                Assert.Contains("Automatic search: OS This OS (1), board Intel Desktop Board DH77EB (100), Intel board True", output);
                // graphics compares the last number only (2932 < 4229, 4300 > 4229); the network
                // driver's package version 20.1.0 counts before its driver version 99.0.0; the
                // second SetupChipset.zip is skipped.
                Assert.Equal(new[] { "x gfx.zip", "- gfx-b.zip", "x SetupChipset.zip", "x lan.exe" }, Listed(output, "Available drivers"));
                // The chipset device is offered the first SetupChipset.zip, the 9.4.0.1027 one.
                Assert.Contains(", device " + Smbus + ": " + Mirror + "/3/SetupChipset.zip", output);
                // The non-current graphics driver is listed separately and is not selected.
                Assert.Equal(new[] { "- gfx-old.zip" }, Listed(output, "Older drivers"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(packageKey);
            }
        }

        [Fact]
        public void AutoDetect_OnATabletProcessor_SkipsTheChipsetDriver()
        {
            // The board product matches board 200's alias. The chipset driver fits both the board
            // and a present device, so only the processor explains why it is left out.
            TwoLines(
                Driver("200", "Chipset", "9.4.0.1027", Mirror + "/3/SetupChipset.zip", signatures: new[] { Smbus }),
                Driver("200", "Graphics", "15.28.24.4229", Mirror + "/1/gfx.zip", signatures: new[] { Gfx }));
            _service.Machine("Intel Corporation", "NUC5i5RYB", "Intel(R) Atom(TM) x5-Z8350 CPU @ 1.44GHz",
                Gfx + "=9.17.10.2932", Smbus + "=9.3.0.1019");

            var output = _service.RunExample();

            Assert.Contains("board Intel NUC Kit NUC5i5RYK (200)", output);
            Assert.Equal(new[] { "x gfx.zip" }, Listed(output, "Available drivers"));
        }

        [Fact]
        public void AutoDetect_OnAnotherMakersBoard_OffersTheIntelComponentsOfPresentDevices()
        {
            // Only lan.exe and gfx.zip can be offered here. wlan.exe is not a component, the
            // chipset driver supports only OS 2, and lan-x.exe's signature matches no present
            // device.
            TwoLines(
                Driver("", "Ethernet", "20.4.0", Mirror + "/5/lan.exe", intelComponent: true, signatures: new[] { Lan, Lan2 }),
                Driver("100", "Graphics", "15.28.24.4229", Mirror + "/1/gfx.zip", intelComponent: true, signatures: new[] { Gfx }),
                Driver("", "Wireless", "19.10.0", Mirror + "/7/wlan.exe", signatures: new[] { Wlan }),
                Driver("", "Chipset", "9.4.0.1027", Mirror + "/3/SetupChipset.zip", intelComponent: true, os: new[] { 2 }, signatures: new[] { Smbus }),
                Driver("", "Ethernet", "21.0.0", Mirror + "/9/lan-x.exe", intelComponent: true, signatures: new[] { @"PCI\VEN_8086&DEV_15B8" }));
            // A board from another maker is not in the catalogue, so detection falls back to board
            // 0.
            _service.Machine("ASUSTeK COMPUTER INC.", "P8H77-M", "Intel(R) Core(TM) i5-3470 CPU @ 3.20GHz",
                Lan2 + "=12.2.45.0", Gfx + "=9.17.10.2932", Wlan + "=18.0.0", Smbus + "=9.3.0.1019");

            _service.Package(Mirror + "/5/lan.exe");
            _service.Package(Mirror + "/1/gfx.zip");
            var output = _service.RunExample(_service.Downloads);

            Assert.Contains("board N/A (0), Intel board False", output);
            // lan.exe is listed against Lan2, the network id actually present, although its
            // signatures also include Lan.
            Assert.Equal(new[] { "x lan.exe " + Lan2, "x gfx.zip " + Gfx }, Listed(output, "Available drivers", device: true));
            // Component downloads go to a components folder under the download folder, not to a
            // board folder.
            Assert.Equal(new[] { "gfx.zip", "lan.exe" }, Directory.GetFiles(Path.Combine(_service.Downloads, "Intel Components")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void ManualSearch_ListsLinesBoardsTheBoardsOperatingSystemsAndItsDrivers()
        {
            TwoLines(
                Driver("100 101", "Graphics", "15.28.24.4229", Mirror + "/1/gfx.zip", os: new[] { 1, 2 }, signatures: new[] { Gfx }),
                Driver("100", "BIOS", "0110", Mirror + "/8/bios.exe", os: new[] { 2 }),
                Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/SetupChipset.zip", os: new[] { 1 }, signatures: new[] { Smbus }),
                Driver("100", "Graphics", "9.17.10.2000", Mirror + "/6/gfx-old.zip", current: false, os: new[] { 2 }, signatures: new[] { Gfx }),
                Driver("200", "Graphics", "15.40.0.4000", Mirror + "/10/nuc-gfx.zip", os: new[] { 2, 3 }, signatures: new[] { Gfx }));

            using (var manager = _service.NewDriverManager())
            {
                Assert.Equal(new[] { "10 7 Series", "20 NUC" }, manager.GetProductLines().Select(l => l.Id + " " + l.Name));
                Assert.Equal(new[] { 100, 101 }, manager.GetMotherboards(10).Select(b => b.Id));
                // OS 3 is missing because only board 200's driver supports it; board 100's drivers
                // support OS 1 and 2.
                Assert.Equal(new[] { "1 This OS", "2 Windows 10, 64-bit" }, manager.GetOperatingSystems(100).Select(o => o.Id + " " + o.Name));

                var drivers = manager.GetSupportedDrivers(2, 100, false);

                // SetupChipset.zip is OS 1 only and drops out. With preselection off, nothing is
                // selected, the non-current gfx-old.zip included, and catalogue order is kept.
                Assert.Equal(new[] { "gfx.zip False", "bios.exe False", "gfx-old.zip False" }, drivers.Select(d => d.File_Name + " " + d.IsSelectedForDownload));
            }
        }
    }
}
