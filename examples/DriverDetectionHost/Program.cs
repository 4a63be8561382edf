// Example host: does the collector service's part for DriverDetectionTask and no more.
// Usage: DriverDetectionHost [collectorDataLocation] [relativeUploadFolder] [lastAnalysisTime]
using System;
using System.Globalization;
using System.IO;
using AnalyzerTask;
using DriverDetection;

namespace DriverDetectionHost
{
    /// <summary>
    /// Runs one DriverDetectionTask through the scheduler against a local data folder, then lists
    /// the files in the upload folder. It returns 1 when the schedule is rejected and 0 otherwise.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // With no argument, the data folder is CollectorData under the current directory, made
            // absolute.
            string dataLocation = Path.GetFullPath(args.Length > 0 ? args[0] : "CollectorData");
            string upload = args.Length > 1 ? args[1] : "upload";
            // The time is parsed with the invariant culture and adjusted to UTC. Without the
            // argument it defaults to one day before now.
            DateTime lastAnalysis = args.Length > 2 ? DateTime.Parse(args[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) : DateTime.UtcNow.AddDays(-1);
            // This also creates the data folder, so the later Directory.GetFiles finds the upload
            // folder.
            Directory.CreateDirectory(Path.Combine(dataLocation, upload));

            // The same logger serves the scheduler and the execution options.
            var logger = new SvcLogger(dataLocation, "DriverDetection");
            var scheduler = AnalyzerTaskScheduler.Instance;
            scheduler.Logger = logger;
            scheduler.RegisterTask(new DriverDetectionTask(null));
            if (!scheduler.VerifySchedule())
            {
                Console.Error.WriteLine("schedule is not valid; see " + logger.LogFile);
                return 1;
            }

            scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions
            {
                StartTime = DateTime.UtcNow,
                LastAnalysisTime = lastAnalysis,
                CollectorDataLocation = dataLocation,
                DefaultRelativeUploadDataLocation = upload,
                Logger = logger,
            });
            // The wait lasts at most 60000 ms, one minute. Its result is not checked, so the
            // listing follows either way.
            scheduler.WaitAllTasks(60000);

            Console.WriteLine("upload folder: " + Path.Combine(dataLocation, upload));
            foreach (string file in Directory.GetFiles(Path.Combine(dataLocation, upload)))
                Console.WriteLine("  " + Path.GetFileName(file));
            Console.WriteLine("log: " + logger.LogFile);
            return 0;
        }
    }
}
