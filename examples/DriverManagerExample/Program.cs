/*
 * A console walk through DriverManager. It configures the manager, checks for a self-update, loads
 * the OS list, and stops if the driver service is unavailable. It then runs either an automatic
 * search or a manual one from three trailing ids, and prints the current and older drivers. When a
 * download folder is given and something was selected, it downloads, waits for every download to
 * stop, and installs the queued drivers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Driver_Manager;
using IDUUDetection;

namespace DriverManagerExample
{
    /// <summary>
    /// Uses DriverManager as the driver update window does: settings, self-update check, OS list,
    /// then an automatic search, or a manual one for a product line, board and OS given as
    /// arguments, and prints the drivers found. Given a download folder, it then downloads the
    /// drivers selected (by a manual search: its current drivers) and installs them.
    ///
    ///     DriverManagerExample [downloadFolder] [productLineId boardId osId]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The journal writes its debug log and session.xml into the IntelDLM folder under the
            // temp path; the directory is non-empty, so both files are created.
            Journal.Initialize(Path.Combine(Path.GetTempPath(), "IntelDLM"), "session", "debugFile.log");
            // The using block disposes the manager only after the searches, downloads and installs
            // have all finished.
            using (var driverManager = new DriverManager())
            {
                // As SettingsRepository.UpdateDriverManagerSettings sets them.
                driverManager.DriverManagerSettings.ApiUrl = "https://downloadcenter.intel.com/iduu/";
                driverManager.DriverManagerSettings.IduuXmlUrl = "https://downloadmirror.intel.com/IDUU/";
                // A folder is taken only when the argument count leaves remainder 1 modulo 3.
                // Count 1 means folder only; count 4 means folder plus three ids. Count 3 means
                // ids without a download.
                if (args.Length % 3 == 1)
                    driverManager.DriverManagerSettings.Download_Directory = args[0];
                Console.WriteLine($"Download folder: {driverManager.DriverManagerSettings.Download_Directory}");

                // A null result means no self-update is offered.
                var latest = driverManager.GetLatestIduuDetails();
                Console.WriteLine(latest == null ? "No self-update offered" : $"Latest version {latest.VersionNumber} (critical {latest.IsCriticalUpdate}): {latest.DownloadUrl}");
                driverManager.GetOsDetails();
                Console.WriteLine($"OS list: {string.Join(", ", driverManager.OSDataList.Values.Select(o => $"{o.Id} {o.Name}"))}");

                // Settings, the self-update check and the OS list run before this check, so only
                // the searches depend on it.
                if (!driverManager.IsApiAvailable())
                {
                    Console.WriteLine("The driver service is not available");
                    return 1;
                }

                List<Driver> selected;
                // With 5 arguments the remainder is 2, so this runs a manual search on the last
                // three and ignores the first two, with no download. With 2 arguments an automatic
                // search runs.
                if (args.Length >= 3)
                {
                    // The ids come in order: product line, board, OS. int.Parse throws on a
                    // non-number.
                    var ids = args.Skip(args.Length - 3).Select(int.Parse).ToArray();
                    // First throws InvalidOperationException when the id is not offered. The same
                    // holds for the board and the OS below.
                    var line = driverManager.GetProductLines().First(l => l.Id == ids[0]);
                    var board = driverManager.GetMotherboards(line.Id).First(b => b.Id == ids[1]);
                    var os = driverManager.GetOperatingSystems(board.Id).First(o => o.Id == ids[2]);
                    Console.WriteLine($"Manual search: {line.Name} / {board.Name} / {os.Name}");
                    var drivers = driverManager.GetSupportedDrivers(os.Id, board.Id, false);
                    Print("Drivers", drivers.Where(d => d.IsCurrent).ToList());
                    Print("Older drivers", drivers.Where(d => !d.IsCurrent).ToList());
                    // A manual search selects every current driver, whatever IsSelectedForDownload
                    // says.
                    selected = drivers.Where(d => d.IsCurrent).ToList();
                }
                else
                {
                    // This fills the Detected* properties and the driver lists read below.
                    driverManager.AutoDetectDrivers();
                    Console.WriteLine($"Automatic search: OS {driverManager.DetectedOperatingSystem ?? "not in the OS list"} ({driverManager.OSID}), " +
                                      $"board {driverManager.DetectedMotherboard} ({driverManager.DetectedMotherboardId}), Intel board {driverManager.IsMotherboardIntel}");
                    Print("Available drivers", driverManager.AvailableDrivers);
                    Print("Older drivers", driverManager.OlderDrivers);
                    // An automatic search keeps only the drivers the manager marked for download.
                    selected = driverManager.Drivers.Where(d => d.IsSelectedForDownload).ToList();
                }

                // Nothing is downloaded without a folder argument or with an empty selection.
                if (args.Length % 3 == 1 && selected.Count > 0)
                    DownloadAndInstall(driverManager, selected, args[0]);
            }
            return 0;
        }

        /// <summary>
        /// As the window's download and install screens do: downloads the drivers, follows the
        /// downloads until all stop, then installs the downloaded ones of this board and OS.
        /// </summary>
        private static void DownloadAndInstall(DriverManager driverManager, List<Driver> drivers, string folder)
        {
            // The event starts unset; only the AllDownloadsStopped handler below sets it.
            var allStopped = new ManualResetEvent(false);
            driverManager.DriverDownloadProgress += (s, e) => Console.WriteLine($"Progress {e.bytesReceived}/{e.totalSize}: {e.driver_ID}");
            driverManager.DownloadStopped += (s, e) => Console.WriteLine($"Download stopped {e.stoppedState} {e.statusMessage}: {e.driver_ID}");
            // All handlers are attached before DownloadDrivers, so no progress or stop is missed.
            driverManager.AllDownloadsStopped += s => allStopped.Set();
            driverManager.InstallStarted += (s, e) => Console.WriteLine($"Install started: {e.driver_ID}");
            driverManager.InstallCompleted += (s, e) => Console.WriteLine($"Install completed {e.stoppedState}: {e.driver_ID}");

            // Drivers are named by their file URL, as IAvailableDriversService's download method
            // expects.
            driverManager.DownloadDrivers(drivers.Select(d => d.File_Url).ToList(), folder);
            // This waits with no time limit.
            allStopped.WaitOne();
            Console.WriteLine("All downloads stopped");

            // The install queue is loaded first, and its entries' Id values are what
            // InstallDrivers receives.
            driverManager.LoadInstallQueueDrivers();
            driverManager.InstallDrivers(driverManager.InstallQueue.Select(d => d.Id).ToList());

            // Each history entry is printed with its folder, status, versions, OS and board.
            // "installed no" marks a null install date.
            foreach (var r in driverManager.DownloadHistory)
                Console.WriteLine($"History: {r.fileName} in {r.downloadFolder}, {r.status}, driver {r.driverVersion}, package {r.packageVersion}, " +
                                  $"OS {r.OS_ID}, board {r.productNameId}, installed {(r.installDate == null ? "no" : "yes")}");
        }

        private static void Print(string title, List<Driver> drivers)
        {
            Console.WriteLine($"{title}: {drivers.Count}");
            // An x marks a driver selected for download. The type is left-aligned in nine
            // characters, so "GRAPHICS" gets one trailing space. A null installed version prints
            // as "-".
            foreach (var d in drivers)
                Console.WriteLine($"  [{(d.IsSelectedForDownload ? "x" : " ")}] {d.Type,-9} {d.Driver_Name} {d.Version} ({d.Release_Date:yyyy-MM-dd}), installed {d.Installed_Version ?? "-"}, device {d.HardwareSignature}: {d.File_Url}");
        }
    }
}
