/*
 * Tests DriverManager work that runs offline: default settings, reading one catalogue node into a
 * Driver, history saved and reloaded across manager instances, and cancelling the install queue.
 * Node builds catalogue XML for a given URL, and Record builds a completed history record whose
 * file name comes from that URL. Because history is saved under XDG_CONFIG_HOME, a new
 * DriverManager or DriverManagerHistory reads what an earlier one saved. The install test places
 * drivers in the manager's private _drivers map by reflection and then drives the queue from the
 * saved history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Driver_Manager;
using Xunit;

namespace Tests.DriverManagerTests
{
    /// <summary>
    /// The driver manager's jobs that need no download service. Each test gets its own download
    /// folder (XDG_DOWNLOAD_DIR, read by the shell32 stand-in) and history file (XDG_CONFIG_HOME).
    /// </summary>
    public class DriverManagerTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance; the constructor does not create it, and later steps create it
        /// on demand.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "drivermanager-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can restore the variable; restoring a null value removes it again.
        /// </summary>
        readonly string _oldDownloads = Environment.GetEnvironmentVariable("XDG_DOWNLOAD_DIR");
        readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public DriverManagerTests()
        {
            Environment.SetEnvironmentVariable("XDG_DOWNLOAD_DIR", Path.Combine(_dir, "Downloads"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DOWNLOAD_DIR", _oldDownloads);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            // Tests that never write files leave no folder behind, hence the check.
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Catalogue node for one driver; the '&amp;' in hardware signatures is escaped as
        /// &amp;amp; so it reads back as a single '&amp;'.
        /// </summary>
        static string Node(string url, string rebootFlag = "Deferred") =>
            "<Driver><Driver_Name>Graphics Driver</Driver_Name><Driver_Details>Details</Driver_Details>" +
            "<Type>Graphics</Type><Version>15.28.24.4229</Version><Release_Date>2015-06-10</Release_Date>" +
            "<IsCurrent>true</IsCurrent><IntelComponent>1</IntelComponent>" +
            $"<File_Url>{url}</File_Url><Installer_Name>setup.exe</Installer_Name>" +
            $"<Installer_Result_Key>SOFTWARE\\Intel\\Graphics</Installer_Result_Key><InstallRebootFlag>{rebootFlag}</InstallRebootFlag>" +
            "<Supported_OS_ID><ID>3490</ID><ID>9618</ID></Supported_OS_ID>" +
            "<HardwareSignatures><Signature>PCI\\VEN_8086&amp;DEV_0152</Signature><Signature>PCI\\VEN_8086&amp;DEV_0162</Signature></HardwareSignatures>" +
            "<registrySubkey>SOFTWARE\\Intel\\GFX</registrySubkey></Driver>";

        /// <summary>
        /// fileName is the text after the last '/', e.g. ".../1/a.exe" gives "a.exe", matching the
        /// file the install test writes into folder.
        /// </summary>
        HistoryRecord Record(string id, string folder) => new HistoryRecord
        {
            driverID = id, driverName = "Driver " + id, fileName = id.Substring(id.LastIndexOf('/') + 1), downloadFolder = folder,
            status = DownloadStoppedEventArgs.Status.Complete, downloadDate = DateTime.Now, ReleaseDate = new DateTime(2015, 6, 10)
        };

        [Fact]
        public void NewDriverManagerTakesTheUsersDownloadsFolderAndMakesTheLogFolder()
        {
            var manager = new DriverManager();

            // The download directory is a subfolder of the Downloads folder named by
            // XDG_DOWNLOAD_DIR.
            Assert.Equal(Path.Combine(_dir, "Downloads", "Intel_Drivers"), manager.DriverManagerSettings.Download_Directory);
            Assert.True(Directory.Exists(manager.DriverManagerSettings.LogFile_Directory));
            // Default maximum of 3 download threads.
            Assert.Equal(3, manager.DriverManagerSettings.MaximumDownloadThreads);
        }

        [Fact]
        public void DriverReadsACatalogueNode()
        {
            // The file URL doubles as the driver's Id, and its last segment becomes File_Name.
            var driver = new Driver(Node("https://downloadmirror.intel.com/24974/eng/win64_152824.zip"));

            Assert.Equal("https://downloadmirror.intel.com/24974/eng/win64_152824.zip", driver.Id);
            Assert.Equal("win64_152824.zip", driver.File_Name);
            Assert.Equal(new DateTime(2015, 6, 10), driver.Release_Date);
            Assert.True(driver.IsCurrent);
            Assert.True(driver.IntelComponent);
            Assert.Equal(Driver.RebootFlag.Deferred, driver.InstallRebootFlag);
            Assert.Equal(new List<int> { 3490, 9618 }, driver.Supported_OS_ID);
            Assert.Equal(new List<string> { "PCI\\VEN_8086&DEV_0152", "PCI\\VEN_8086&DEV_0162" }, driver.HardwareSignatures);
            // Detection info is seeded from the node: the package name is the file name, the
            // version is Version, and the subkey is registrySubkey.
            Assert.Equal("win64_152824.zip", driver.detectionInfo.availablePackageName);
            Assert.Equal("15.28.24.4229", driver.detectionInfo.availablePackageVersion);
            Assert.Equal("SOFTWARE\\Intel\\GFX", driver.detectionInfo.registrySubkey);
            Assert.Equal(Driver.State.Unstarted, driver.DriverState);

            // Until a version is set, the installed version is the one detection found.
            driver.detectionInfo.currentDriverVersion = "9.17.10.3347";
            Assert.Equal("9.17.10.3347", driver.Installed_Version);
        }

        [Fact]
        public void HistorySavedByOneManagerIsReadByANewOneAndCanBeHidden()
        {
            // Saves to the history file under XDG_CONFIG_HOME, which the new DriverManager below
            // loads in insertion order.
            var earlier = new DriverManagerHistory();
            earlier.Add(Record("https://downloadmirror.intel.com/1/a.exe", _dir));
            earlier.Add(Record("https://downloadmirror.intel.com/2/b.zip", _dir));
            earlier.Save();

            var manager = new DriverManager();
            Assert.Equal(new[] { "https://downloadmirror.intel.com/1/a.exe", "https://downloadmirror.intel.com/2/b.zip" },
                manager.DownloadHistory.Select(r => r.driverID));

            manager.HideDriverInHistory("https://downloadmirror.intel.com/1/a.exe");
            // Hiding is persisted, so a fresh manager no longer lists the hidden record.
            Assert.Equal(new[] { "https://downloadmirror.intel.com/2/b.zip" }, new DriverManager().DownloadHistory.Select(r => r.driverID));

            manager.ClearHistory();
            // ClearHistory empties the saved file too, as a fresh manager finds nothing.
            Assert.Empty(new DriverManager().DownloadHistory);
        }

        [Fact]
        public void HistoryKeepsOneRecordADriverAndResumesOnlyPartialDownloads()
        {
            var history = new DriverManagerHistory();
            var partial = Record("https://downloadmirror.intel.com/1/a.exe", _dir);
            partial.status = DownloadStoppedEventArgs.Status.Partial;
            partial.bytesDownloaded = 1000;
            history.Add(partial);
            // A partial record resumes at its bytesDownloaded, here 1000.
            Assert.Equal(1000, history.GetResumeLocation("https://downloadmirror.intel.com/1/a.exe"));

            // Adding the same driverID replaces the record; the complete one resumes at 0, and
            // Single confirms only one record remains.
            history.Add(Record("https://downloadmirror.intel.com/1/a.exe", _dir));
            history.AddInstallDate("https://downloadmirror.intel.com/1/a.exe", new DateTime(2020, 1, 2));
            Assert.Equal(0, history.GetResumeLocation("https://downloadmirror.intel.com/1/a.exe"));
            Assert.Equal(new DateTime(2020, 1, 2), history.GetDownloadHistory().Single().installDate);
            // An unknown id yields a record whose driverID is null rather than a null record.
            Assert.Null(history.GetDownloadHistoryRecord("https://downloadmirror.intel.com/9/none.exe").driverID);
        }

        [Fact]
        public void CancelInstallCancelsEveryQueuedDriverAndInstallDriversInstallsNone()
        {
            var urls = new[] { "https://downloadmirror.intel.com/1/a.exe", "https://downloadmirror.intel.com/2/b.zip" };
            var history = new DriverManagerHistory();
            foreach (var url in urls)
            {
                history.Add(Record(url, _dir));
                // Each history record gets its downloaded file in its downloadFolder, so the
                // install queue can be loaded from history.
                Directory.CreateDirectory(_dir);
                File.WriteAllText(Path.Combine(_dir, url.Substring(url.LastIndexOf('/') + 1)), "package");
            }
            history.Save();

            var manager = new DriverManager();
            // A search fills the manager's drivers from the download service; here they are put in place.
            typeof(DriverManager).GetField("_drivers", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(manager, urls.ToDictionary(u => u, u => new Driver(Node(u))));
            var started = new List<string>();
            var completed = new List<InstallCompletedEventArgs>();
            manager.InstallStarted += (s, e) => started.Add(e.driver_ID);
            manager.InstallCompleted += (s, e) => completed.Add(e);

            manager.LoadInstallQueueDrivers();
            Assert.Equal(urls, manager.InstallQueue.Select(d => d.Id));
            // An empty id cancels every queued driver, and each one raises InstallCompleted with
            // Canceled.
            Assert.True(manager.CancelInstall(""));

            Assert.All(manager.InstallQueue, d => Assert.Equal(Driver.State.Cancelled, d.DriverState));
            Assert.Equal(urls, completed.Select(e => e.driver_ID));
            Assert.All(completed, e => Assert.Equal(InstallCompletedEventArgs.Status.Canceled, e.stoppedState));

            completed.Clear();
            // Once the queue is cancelled, InstallDrivers starts nothing and reports both drivers
            // as Canceled again.
            manager.InstallDrivers(urls.ToList());
            Assert.Empty(started);
            Assert.Equal(2, completed.Count(e => e.stoppedState == InstallCompletedEventArgs.Status.Canceled));
            Assert.All(manager.InstallQueue, d => Assert.False(d.IsInstalled));
        }
    }
}
