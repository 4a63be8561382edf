/*
 * Tests the driver detection task against a temporary folder that the EVENT_LOG_REPOSITORY and
 * WMI_REPOSITORY variables point at. The constructor writes an Application.xml event log whose
 * entries fall inside or outside the analysis window, come from a matching or another provider, or
 * carry unparseable data. It also writes a Win32_PnPSignedDriver.xml listing two devices. Every
 * test builds its options from the one shared _now, so the window edges are fixed. The tests then
 * check what lands in the upload folder and in the log, and Dispose resets the scheduler singleton
 * and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AnalyzerTask;
using DriverDetection;
using Xunit;

namespace Tests.DriverDetectionTests
{
    public class DriverDetectionTaskTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps runs from reading each other's logs or uploads.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "detection-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Machine-wide folder the task moves appdata files out of; the scheduled test expects them
        /// gone from here and present in the upload folder.
        /// </summary>
        readonly string _appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "SUR", "IDUU", "AppData");
        /// <summary>
        /// Captured once so event times and the options' StartTime agree: with LastAnalysisTime =
        /// _now - 1 day, the -2h and -1h events fall inside the window and the -3 day event falls
        /// outside.
        /// </summary>
        readonly DateTime _now = DateTime.UtcNow;
        readonly SvcLogger _logger;

        public DriverDetectionTaskTests()
        {
            _logger = new SvcLogger(_dir, "detection");
            Directory.CreateDirectory(Path.Combine(_dir, "upload"));
            Directory.CreateDirectory(_appData);
            // These variables are process-wide, so the task reads its event log and WMI data from
            // _dir.
            Environment.SetEnvironmentVariable("EVENT_LOG_REPOSITORY", _dir);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", _dir);
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";
            // Builds one event in the Windows event XML namespace, carrying a provider name, a
            // round-trip ("o") creation time and a single Data element holding the payload text.
            Func<string, DateTime, string, XElement> evt = (provider, time, data) => new XElement(ns + "Event",
                new XElement(ns + "System", new XElement(ns + "Provider", new XAttribute("Name", provider)), new XElement(ns + "TimeCreated", new XAttribute("SystemTime", time.ToString("o")))),
                new XElement(ns + "EventData", new XElement(ns + "Data", data)));
            // Of these five, only in1 and in2 should be uploaded: "old" is before the window,
            // "Other" is the wrong provider, and "not xml" produces the parse warning.
            new XElement("Events",
                evt("IDUU 2.0", _now.AddHours(-2), "<Device Name=\"in1\" />"),
                evt("IDUU 2.0", _now.AddHours(-1), "<Device Name=\"in2\" />"),
                evt("IDUU 2.0", _now.AddDays(-3), "<Device Name=\"old\" />"),
                evt("Other", _now.AddHours(-1), "<Device Name=\"other\" />"),
                evt("IDUU 2.0", _now.AddHours(-1), "not xml")).Save(Path.Combine(_dir, "Application.xml"));
            File.WriteAllText(Path.Combine(_dir, "Win32_PnPSignedDriver.xml"),
                "<Win32_PnPSignedDriver><I DeviceName=\"NIC\" DriverVersion=\"1.2.3.4\" /><I DeviceName=\"GPU\" DriverVersion=\"5.6\" /></Win32_PnPSignedDriver>");
        }

        public void Dispose()
        {
            // The scheduler is a singleton, so registrations and executions would otherwise carry
            // into the next test.
            AnalyzerTaskScheduler.Instance.UnregisterAllTasks();
            AnalyzerTaskScheduler.Instance.ClearAllTaskExecutions();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The analysis window runs from lastAnalysis up to _now, and uploads go to _dir/upload.
        /// </summary>
        AnalyzerTaskExecutionOptions Options(DateTime lastAnalysis) => new AnalyzerTaskExecutionOptions
        {
            StartTime = _now, LastAnalysisTime = lastAnalysis, CollectorDataLocation = _dir, DefaultRelativeUploadDataLocation = "upload", Logger = _logger,
        };

        string Upload(string file) => Path.Combine(_dir, "upload", file);

        [Fact]
        public void ScheduledTaskUploadsInstallationStatusDevicesAndAppData()
        {
            foreach (var file in new[] { "appdata-iduu.xml", "appdata.xml" })
                File.WriteAllText(Path.Combine(_appData, file), "<AppData />");
            var scheduler = AnalyzerTaskScheduler.Instance;
            scheduler.Logger = _logger;
            // Clears tasks left by earlier tests so only this task runs.
            scheduler.UnregisterAllTasks();
            scheduler.RegisterTask(new DriverDetectionTask(null));
            Assert.True(scheduler.VerifySchedule());
            scheduler.ScheduleTasks(Options(_now.AddDays(-1)));
            // Blocks for up to 30000 ms before the output files are read.
            scheduler.WaitAllTasks(30000);

            Assert.Equal(new[] { "in1", "in2" }, XElement.Load(Upload("InstallationStatus.xml")).Elements("Device").Select(d => (string)d.Attribute("Name")));
            Assert.Equal(new[] { "1.2.3.4", "5.6" }, XElement.Load(Upload("DeviceInformation.xml")).Elements("Device").Select(d => (string)d.Attribute("DriverVersion")));
            foreach (var file in new[] { "appdata-iduu.xml", "appdata.xml" })
            {
                Assert.True(File.Exists(Upload(file)));
                Assert.False(File.Exists(Path.Combine(_appData, file)));
            }
            // No appdata-dca.xml was created, so none may appear in the upload.
            Assert.False(File.Exists(Upload("appdata-dca.xml")));
            string log = File.ReadAllText(_logger.LogFile);
            Assert.Contains("[WARNING] Error parsing IDUU driver installation status", log);
            // The bad event must cost only a warning, not an error.
            Assert.DoesNotContain("[ERROR]", log);
            Assert.Contains("Analyzer task execution completed. TaskId: DriverDetectionTask", log);
        }

        [Fact]
        public void ExecuteWithoutOptionsThrows()
        {
            Assert.Throws<ArgumentNullException>(() => new DriverDetectionTask(null).Execute(null));
        }

        [Fact]
        public void AnEmptyWindowWritesNoInstallationStatus()
        {
            // A 30-minute window holds no matching event, since the newest are 1 hour old, so the
            // count is 0 and no file is written.
            new DriverDetectionTask(null).Execute(Options(_now.AddMinutes(-30)));

            Assert.False(File.Exists(Upload("InstallationStatus.xml")));
            Assert.Contains("installation status count: 0", File.ReadAllText(_logger.LogFile));
        }
    }
}
