/*
 * Tests DriverManager's download, pause and resume, install and error-report paths against the
 * local service that ServiceFixture runs. The catalogue has one board and the machine has three
 * PCI devices. Each test writes the catalogue and the served files, and builds a manager by
 * replaying the manual search. It then hooks a Recorder to the manager's events, starts downloads,
 * and polls the Recorder until the expected entry appears. Downloads raise events from other
 * threads, so Recorder locks its log and WaitFor polls against a time limit instead of relying on
 * when events arrive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Driver_Manager;
using Xunit;
using static Tests.Service.ServiceFixture;

namespace Tests.Service
{
    /// <summary>
    /// The "Service" collection is shared with SearchTests, so xUnit runs these tests one after
    /// another over one fixture instance; they share its process, its folders and the process
    /// environment variables it sets.
    /// </summary>
    [Collection("Service"), Trait("Category", "Service")]
    public class DownloadTests
    {
        private readonly ServiceFixture _service;
        /// <summary>
        /// The same hardware ids serve as the drivers' signatures in the catalogue and as the
        /// machine's PnP devices, which is how a catalogue driver lines up with a present device.
        /// </summary>
        private const string Gfx = @"PCI\VEN_8086&DEV_0152", Smbus = @"PCI\VEN_8086&DEV_1E22", Lan = @"PCI\VEN_8086&DEV_1503";

        public DownloadTests(ServiceFixture service)
        {
            _service = service;
            // xUnit builds a new instance for each test, so this gives every test a fresh history
            // folder, download folder and file store.
            _service.Reset();
            // Logger is static, so this also turns off the error reporting that
            // AFailedInstall_IsReportedToTheErrorService turns on, keeping later failed installs
            // from posting reports.
            Logger.ErrorReportingEnabled = false;
        }

        /// <summary>The download and install events of a driver manager, by file name, in order.</summary>
        private class Recorder
        {
            /// <summary>
            /// Entries look like "progress gfx.zip", "Complete chipset.exe", "install def.exe" or
            /// "all stopped", in the order the handlers ran.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            public Recorder(DriverManager manager)
            {
                // Events carry the driver's URL as driver_ID; Name cuts it to the file name so
                // entries stay short and independent of Mirror.
                manager.DriverDownloadProgress += (s, e) => Add("progress " + Name(e.driver_ID));
                // The stopped state is printed through its ToString, giving entries such as
                // "Complete", "Paused", "Canceled" or "Partial" before the file name.
                manager.DownloadStopped += (s, e) => Add(e.stoppedState + " " + Name(e.driver_ID));
                manager.AllDownloadsStopped += s => Add("all stopped");
                manager.InstallStarted += (s, e) => Add("install " + Name(e.driver_ID));
                // Install results print the same way, for example "Success", "AwaitingReboot" or
                // "Failed".
                manager.InstallCompleted += (s, e) => Add(e.stoppedState + " " + Name(e.driver_ID));
            }
            /// <summary>
            /// For ".../3/chipset.exe", LastIndexOf finds the last slash and +1 starts just after
            /// it, giving "chipset.exe"; with no slash the index is -1, so the whole string is
            /// kept.
            /// </summary>
            private static string Name(string url) => url.Substring(url.LastIndexOf('/') + 1);
            private void Add(string entry)
            {
                // Handlers fire on download threads while the test thread reads, so every access
                // to Log goes through this lock.
                lock (Log)
                    Log.Add(entry);
            }
            /// <summary>
            /// Returns a copy taken under the lock, so callers can enumerate it while more events
            /// arrive; the default empty prefix keeps every entry.
            /// </summary>
            public string[] Entries(string prefix = "")
            {
                lock (Log)
                    return Log.Where(e => e.StartsWith(prefix)).ToArray();
            }
            /// <summary>
            /// Counts exact matches only, since Entries filters by prefix. For example,
            /// WaitFor("all stopped", 2) returns once the second walk of the queue has ended.
            /// </summary>
            public void WaitFor(string entry, int count = 1)
            {
                var watch = Stopwatch.StartNew();
                // Fails the test after 60 seconds with every entry in the message, and otherwise
                // polls every 20 ms.
                while (Entries(entry).Count(e => e == entry) < count)
                {
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "no " + entry + " in " + string.Join(", ", Entries()));
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Machine reports a board product equal to board 100's alias, plus each device's installed
        /// driver version. Callers must set FileRate before this, because the service's Catalogue
        /// writes the current FileRate into catalogue.xml.
        /// </summary>
        private void Catalogue(params System.Xml.Linq.XElement[] drivers)
        {
            _service.Catalogue(new[] { Line(10, "7 Series", Board(100, "Intel Desktop Board DH77EB", "DH77EB")),
                Os(1, "This OS", OsVersion) }.Concat(drivers).ToArray());
            _service.Machine("Intel Corporation", "DH77EB", "Intel(R) Core(TM) i5-3470 CPU @ 3.20GHz", Gfx + "=9.17.10.2932", Smbus + "=9.3.0.1019", Lan + "=12.2.45.0");
        }

        /// <summary>A manual search for board 100 and OS 1, as the window's manual search screen makes it.</summary>
        private DriverManager Searched()
        {
            var manager = _service.NewDriverManager();
            manager.GetMotherboards(10);
            manager.GetOperatingSystems(100);
            manager.GetSupportedDrivers(1, 100, false);
            return manager;
        }

        /// <summary>
        /// The manager saves files in a folder named after the board's full name inside the
        /// download folder, as the tests' file checks show.
        /// </summary>
        private string BoardFolder => Path.Combine(_service.Downloads, "Intel Desktop Board DH77EB");

        /// <summary>
        /// Seeding Random with the size makes the content repeatable. The bytes are returned so a
        /// test can compare them with the downloaded copy.
        /// </summary>
        private byte[] RandomFile(string url, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(_service.FileOf(url), bytes);
            return bytes;
        }

        /// <summary>Chipset drivers named a, b, ... whose 150000-byte files the service sends at 200000 bytes a second.</summary>
        private string[] SlowFiles(params string[] names)
        {
            // At 200000 bytes a second, a 150000-byte file takes about 0.75 s. That keeps
            // downloads open long enough to overlap and to raise progress events before they
            // complete. It is set before Catalogue, which writes it out.
            _service.FileRate = 200000;
            var urls = names.Select(n => $"{Mirror}/{n}/{n}.exe").ToArray();
            Catalogue(urls.Select(u => Driver("100", "Chipset", "9.4.0.1027", u)).ToArray());
            foreach (var url in urls)
                RandomFile(url, 150000);
            return urls;
        }

        [Fact]
        public void Example_DownloadsTheSelectedDriversIntoTheBoardsFolderAndInstallsThem()
        {
            Catalogue(
                Driver("100", "Graphics", "15.28.24.4229", Mirror + "/1/gfx.zip", signatures: new[] { Gfx }, reboot: "Deferred"),
                Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/chipset.exe", signatures: new[] { Smbus }),
                Driver("100", "Ethernet", "12.0.0", Mirror + "/5/lan.exe", signatures: new[] { Lan }));
            _service.Package(Mirror + "/1/gfx.zip");
            _service.Package(Mirror + "/3/chipset.exe");
            // The test installer gives device DEV_0152 driver version 9.17.10.4229. The last
            // assertion finds that version in the WMI file.
            Environment.SetEnvironmentVariable("INSTALLER_DEVICE", "DEV_0152");
            Environment.SetEnvironmentVariable("INSTALLER_VERSION", "9.17.10.4229");

            // Passing the download folder makes the example download and install. It saves files
            // in a folder named after the board product, not the board name.
            var output = _service.RunExample(_service.Downloads).Split('\n');

            Assert.True(File.Exists(Path.Combine(_service.Downloads, "DH77EB", "gfx.zip")));
            Assert.True(File.Exists(Path.Combine(_service.Downloads, "DH77EB", "chipset.exe")));
            Assert.Contains(output, l => l.StartsWith("Progress ") && l.EndsWith("/1/gfx.zip"));
            var stops = output.Where(l => l.StartsWith("Download stopped") || l.StartsWith("All downloads")).ToArray();
            Assert.Equal(3, stops.Length);
            Assert.All(stops.Take(2), l => Assert.StartsWith("Download stopped Complete", l));
            Assert.Equal("All downloads stopped", stops[2]);
            // Installs run in reboot-flag order: the chipset driver (none) before graphics (deferred).
            Assert.Equal(new[] { "Install started: " + Mirror + "/3/chipset.exe", "Install completed Success: " + Mirror + "/3/chipset.exe",
                                 "Install started: " + Mirror + "/1/gfx.zip", "Install completed AwaitingReboot: " + Mirror + "/1/gfx.zip" },
                output.Where(l => l.StartsWith("Install ")));
            // "driver" is the device's version before the install and "package" is the catalogue
            // version of the downloaded file.
            Assert.Contains($"History: gfx.zip in {_service.Downloads}/DH77EB, Complete, driver 9.17.10.2932, package 15.28.24.4229, OS 1, board 100, installed yes", output);
            Assert.Contains("DriverVersion=\"9.17.10.4229\"", File.ReadAllText(Path.Combine(_service.WmiDir, "Win32_PnPSignedDriver.xml")));
        }

        [Fact]
        public void DownloadDrivers_NeverFetchesAnUnavailableUrlNorAFileAlreadyDownloaded()
        {
            // lan.exe lives on a host other than Mirror. The test expects it to be marked
            // Unavailable and never requested, even though the service has a file for it.
            Catalogue(
                Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/chipset.exe", signatures: new[] { Smbus }),
                Driver("100", "Ethernet", "12.0.0", "https://downloadcenter.intel.com/5/lan.exe", signatures: new[] { Lan }));
            var content = RandomFile(Mirror + "/3/chipset.exe", 5000);
            RandomFile("https://downloadcenter.intel.com/5/lan.exe", 5000);
            var ids = new List<string> { Mirror + "/3/chipset.exe", "https://downloadcenter.intel.com/5/lan.exe" };

            using (var manager = Searched())
            {
                var events = new Recorder(manager);
                manager.DownloadDrivers(ids, _service.Downloads);
                events.WaitFor("all stopped");

                Assert.Equal(Driver_Manager.Driver.State.Unavailable, manager.Drivers.Single(d => d.File_Name == "lan.exe").DriverState);
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(BoardFolder, "chipset.exe")));
                Assert.False(File.Exists(Path.Combine(BoardFolder, "lan.exe")));
            }
            // The second manager shares this test's history and download folder. The chipset file
            // is already in the board folder, so it is reported Complete with no progress event
            // and no second GET.
            using (var manager = Searched())
            {
                var events = new Recorder(manager);
                manager.DownloadDrivers(ids, _service.Downloads);
                events.WaitFor("all stopped");

                Assert.Equal(new[] { "Complete chipset.exe", "all stopped" }, events.Entries());
            }
            // Exactly one GET for chipset.exe across both managers proves the second run did not
            // fetch it again.
            Assert.Equal(1, _service.Received("requests.log").Split('\n').Count(l => l.StartsWith("GET") && l.Contains("/3/chipset.exe")));
            Assert.DoesNotContain("lan.exe", _service.Received("requests.log"));
        }

        [Fact]
        public void DownloadDrivers_RunsAtMostMaximumDownloadThreadsAtOnce()
        {
            // Four slow files with two threads means each one waits for a slot before starting.
            var urls = SlowFiles("a", "b", "c", "d");

            using (var manager = Searched())
            {
                manager.DriverManagerSettings.MaximumDownloadThreads = 2;
                var events = new Recorder(manager);
                manager.DownloadDrivers(urls.ToList(), _service.Downloads);
                events.WaitFor("all stopped");

                // A file counts as running from its first progress entry until its Complete entry.
                // The substrings work because "progress " and "Complete " are both nine characters
                // long.
                var running = new HashSet<string>();
                var most = 0;
                foreach (var entry in events.Entries())
                {
                    if (entry.StartsWith("progress "))
                        running.Add(entry.Substring(9));
                    else if (entry.StartsWith("Complete "))
                        running.Remove(entry.Substring(9));
                    most = Math.Max(most, running.Count);
                }
                // A peak of 2 shows that both slots were used and never exceeded.
                Assert.Equal(2, most);
                Assert.Equal(4, events.Entries("Complete ").Length);
                Assert.Equal("all stopped", events.Entries().Last());
            }
        }

        [Fact]
        public void DriversQueuedWhileOthersDownload_AreDownloadedToo()
        {
            // Five slow files with two threads let the test queue new drivers while earlier ones
            // are still downloading.
            var urls = SlowFiles("a", "b", "c", "d", "e");

            using (var manager = Searched())
            {
                manager.DriverManagerSettings.MaximumDownloadThreads = 2;
                var events = new Recorder(manager);
                // c is queued while the download loop waits for a free thread after starting a and b ...
                manager.DownloadDrivers(urls.Take(2).ToList(), _service.Downloads);
                // Waiting for b's progress means c's DownloadDrivers call lands while both slots
                // are busy.
                events.WaitFor("progress b.exe");
                manager.DownloadDrivers(new List<string> { urls[2] }, _service.Downloads);
                events.WaitFor("all stopped");
                // ... e while d downloads alone, after the loop's walk.
                manager.DownloadDrivers(new List<string> { urls[3] }, _service.Downloads);
                events.WaitFor("progress d.exe");
                manager.DownloadDrivers(new List<string> { urls[4] }, _service.Downloads);
                // The second "all stopped" marks the end of the walk that picked up d and e.
                events.WaitFor("all stopped", 2);

                // A new walk of the queue reports the files already downloaded as Complete again.
                Assert.Equal(new[] { "a.exe", "b.exe", "c.exe", "d.exe", "e.exe" }, events.Entries("Complete ").Select(e => e.Substring(9)).Distinct().OrderBy(n => n));
                // Each board-folder copy must match the served file byte for byte; the file name
                // is cut from the URL as in Recorder.Name.
                Assert.All(urls, u => Assert.Equal(File.ReadAllBytes(_service.FileOf(u)), File.ReadAllBytes(Path.Combine(BoardFolder, u.Substring(u.LastIndexOf('/') + 1)))));
            }
        }

        [Fact]
        public void HistoryOfCompletedDownloadsIsSaved_WhenTheLastDownloadToStopFails()
        {
            Catalogue(
                Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/chipset.exe", signatures: new[] { Smbus }),
                Driver("100", "Ethernet", "12.0.0", Mirror + "/5/lan.exe", signatures: new[] { Lan }));
            RandomFile(Mirror + "/3/chipset.exe", 5000);
            // The service has no lan.exe; one download thread fetches chipset.exe first, then fails on lan.exe.

            using (var manager = Searched())
            {
                // With one thread the order is fixed: chipset.exe finishes before lan.exe starts.
                manager.DriverManagerSettings.MaximumDownloadThreads = 1;
                var events = new Recorder(manager);
                manager.DownloadDrivers(new List<string> { Mirror + "/3/chipset.exe", Mirror + "/5/lan.exe" }, _service.Downloads);
                events.WaitFor("all stopped");

                // The missing file makes lan.exe stop as Partial, and it is the last download to
                // stop before "all stopped".
                Assert.Equal(new[] { "Complete chipset.exe", "Partial lan.exe", "all stopped" }, events.Entries().Where(e => !e.StartsWith("progress")));
                // The history read back from this test's config folder still holds the chipset
                // record, even though the final download failed.
                Assert.Equal(new[] { "chipset.exe" }, new DriverManagerHistory().GetDownloadHistory().Select(r => r.fileName));
            }
        }

        [Fact]
        public void PauseResumesWithARangeRequest_StopCancels_RetryFetchesAgain()
        {
            // At 100000 bytes a second, each 300000-byte file takes about three seconds, leaving
            // time to pause or stop mid-transfer.
            _service.FileRate = 100000;
            Catalogue(
                Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/chipset.exe", signatures: new[] { Smbus }),
                Driver("100", "Ethernet", "12.0.0", Mirror + "/5/lan.exe", signatures: new[] { Lan }));
            var chipset = RandomFile(Mirror + "/3/chipset.exe", 300000);
            var lan = RandomFile(Mirror + "/5/lan.exe", 300000);

            using (var manager = Searched())
            {
                var events = new Recorder(manager);
                manager.DownloadDrivers(new List<string> { Mirror + "/3/chipset.exe" }, _service.Downloads);
                events.WaitFor("progress chipset.exe");
                manager.PauseDownload(Mirror + "/3/chipset.exe");
                events.WaitFor("Paused chipset.exe");
                manager.ResumeDownload(Mirror + "/3/chipset.exe");
                events.WaitFor("Complete chipset.exe");

                Assert.Equal(chipset, File.ReadAllBytes(Path.Combine(BoardFolder, "chipset.exe")));
                // Exactly one request for chipset.exe carries a byte range, namely the resume
                // request.
                var range = _service.Received("requests.log").Split('\n').Single(l => l.Contains("/3/chipset.exe bytes="));
                // For a log entry ending "bytes=120000-", the offset parsed is 120000. It must lie
                // strictly inside the file, which shows the resume continued from a partial
                // download.
                Assert.InRange(long.Parse(range.Substring(range.IndexOf("bytes=") + 6).TrimEnd('-')), 1, chipset.Length - 1);

                manager.DownloadDrivers(new List<string> { Mirror + "/5/lan.exe" }, _service.Downloads);
                events.WaitFor("progress lan.exe");
                manager.StopDownload("");
                events.WaitFor("Canceled lan.exe");
                // A canceled download leaves no file behind in the board folder.
                Assert.False(File.Exists(Path.Combine(BoardFolder, "lan.exe")));

                // The retry fetches the whole file again; the content comparison below checks that
                // it arrived complete.
                manager.RetryDownloadDriver(Mirror + "/5/lan.exe");
                events.WaitFor("Complete lan.exe");
                Assert.Equal(lan, File.ReadAllBytes(Path.Combine(BoardFolder, "lan.exe")));
            }
        }

        [Fact]
        public void InstallDrivers_InstallsTheQueueInRebootFlagOrderAndStopsAfterAnImmediateReboot()
        {
            // Each tuple is a file name and its reboot flag. "gone" is deleted after download, and
            // "left" falls outside the install list, so neither is queued.
            var drivers = new[] { ("imm1", "Immediate"), ("def", "Deferred"), ("none", "None"), ("imm2", "Immediate"), ("gone", "None"), ("left", "None") };
            Catalogue(drivers.Select(d => Driver("100", "Chipset", "9.4.0.1027", $"{Mirror}/{d.Item1}/{d.Item1}.exe", signatures: new[] { Smbus }, reboot: d.Item2)).ToArray());
            foreach (var d in drivers)
                _service.Package($"{Mirror}/{d.Item1}/{d.Item1}.exe");
            var ids = drivers.Select(d => $"{Mirror}/{d.Item1}/{d.Item1}.exe").ToList();

            using (var manager = Searched())
            {
                var events = new Recorder(manager);
                manager.DownloadDrivers(ids, _service.Downloads);
                events.WaitFor("all stopped");
                // Queued: the downloaded drivers whose files are still there, of those listed.
                File.Delete(Path.Combine(BoardFolder, "gone.exe"));
                // Take(5) leaves out "left", so only drivers that were both downloaded and listed
                // can enter the queue.
                manager.DriversToInstallList = ids.Take(5).ToList();
                manager.LoadInstallQueueDrivers();
                Assert.Equal(new[] { "def.exe", "imm1.exe", "imm2.exe", "none.exe" }, manager.InstallQueue.Select(d => d.File_Name).OrderBy(n => n));

                // The whole id list is passed, but only queued drivers are installed, as the
                // entries below show.
                manager.InstallDrivers(ids);

                // The two immediate-reboot drivers come last; whichever is first stops the other.
                var installs = events.Entries().SkipWhile(e => !e.StartsWith("install")).ToArray();
                // No-reboot drivers install first, then deferred ones, then immediate ones.
                Assert.Equal(new[] { "install none.exe", "Success none.exe", "install def.exe", "AwaitingReboot def.exe" }, installs.Take(4));
                var immediate = installs[4].Substring("install ".Length);
                Assert.StartsWith("imm", immediate);
                Assert.Equal(new[] { "install " + immediate, "AwaitingReboot " + immediate }, installs.Skip(4));
                // The immediate driver that was not installed first stays not installed.
                Assert.Equal(new[] { "def.exe", immediate, "none.exe" }, manager.InstallQueue.Where(d => d.IsInstalled).Select(d => d.File_Name).OrderBy(n => n));
                // Only the three installed drivers get an install date in the download history.
                Assert.Equal(3, manager.DownloadHistory.Count(r => r.installDate != null));
            }
        }

        [Fact]
        public void AFailedInstall_IsReportedToTheErrorService()
        {
            Catalogue(Driver("100", "Chipset", "9.4.0.1027", Mirror + "/3/chipset.exe", signatures: new[] { Smbus }));
            _service.Package(Mirror + "/3/chipset.exe");
            Environment.SetEnvironmentVariable("INSTALLER_DEVICE", "DEV_1E22");
            Environment.SetEnvironmentVariable("INSTALLER_VERSION", "9.2.0.1");
            Logger.ErrorReportingUrl = "https://downloadcenter.intel.com/iduu/errors";
            Logger.ErrorReportingEnabled = true;

            using (var manager = Searched())
            {
                var events = new Recorder(manager);
                manager.DownloadDrivers(new List<string> { Mirror + "/3/chipset.exe" }, _service.Downloads);
                events.WaitFor("all stopped");
                manager.LoadInstallQueueDrivers();
                manager.InstallDrivers(manager.InstallQueue.Select(d => d.Id).ToList());

                Assert.Equal("Failed chipset.exe", events.Entries().Last());
                // Reset emptied the received folder, so this test's report is the first one,
                // report-1.json.
                var report = Newtonsoft.Json.Linq.JObject.Parse(_service.Received("report-1.json"));
                Assert.Equal("chipset.exe", (string)report["FileName"]);
                Assert.False((bool)report["InstallSuccess"]);
                Assert.Contains("POST downloadcenter.intel.com/iduu/errors", _service.Received("requests.log"));
            }
        }

        [Fact]
        public void SendError_PostsTheErrorAsJsonAndTracesARefusedConnection()
        {
            // Only the fields checked below are set on the error.
            var error = new DriverError { FileName = "lan.exe", InstallResult = "Exit code 1", Version = "12.0.0" };
            // The service writes the JSON body it receives to report-1.json, which Reset had
            // emptied.
            ErrorReporting.SendError(error, "https://downloadcenter.intel.com/iduu/errors", true);
            var report = Newtonsoft.Json.Linq.JObject.Parse(_service.Received("report-1.json"));
            Assert.Equal("Exit code 1", (string)report["InstallResult"]);
            Assert.Equal("12.0.0", (string)report["Version"]);

            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                // Nothing listens on port 1, so the connection is refused; SendError writes a
                // trace line instead of throwing.
                ErrorReporting.SendError(error, "https://downloadcenter.intel.com:1/iduu/errors", true);
                // Flush pushes buffered text into the StringWriter before it is read.
                listener.Flush();
                Assert.Contains("Could not send information to error service", trace.ToString());
            }
            finally
            {
                // Trace.Listeners is process-wide, so the listener is removed even when an
                // assertion fails.
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
