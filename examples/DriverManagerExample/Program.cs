using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Driver_Manager;
using IDUUDetection;

namespace DriverManagerExample
{
    /// <summary>
    /// Uses DriverManager as the driver update window does: settings, self-update check, OS list,
    /// then an automatic search, or a manual one for a product line, board and OS given as
    /// arguments, and prints the drivers found.
    ///
    ///     DriverManagerExample [downloadFolder] [productLineId boardId osId]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Journal.Initialize(Path.Combine(Path.GetTempPath(), "IntelDLM"), "session", "debugFile.log");
            using (var driverManager = new DriverManager())
            {
                // As SettingsRepository.UpdateDriverManagerSettings sets them.
                driverManager.DriverManagerSettings.ApiUrl = "https://downloadcenter.intel.com/iduu/";
                driverManager.DriverManagerSettings.IduuXmlUrl = "https://downloadmirror.intel.com/IDUU/";
                if (args.Length % 3 == 1)
                    driverManager.DriverManagerSettings.Download_Directory = args[0];
                Console.WriteLine($"Download folder: {driverManager.DriverManagerSettings.Download_Directory}");

                var latest = driverManager.GetLatestIduuDetails();
                Console.WriteLine(latest == null ? "No self-update offered" : $"Latest version {latest.VersionNumber} (critical {latest.IsCriticalUpdate}): {latest.DownloadUrl}");
                driverManager.GetOsDetails();
                Console.WriteLine($"OS list: {string.Join(", ", driverManager.OSDataList.Values.Select(o => $"{o.Id} {o.Name}"))}");

                if (!driverManager.IsApiAvailable())
                {
                    Console.WriteLine("The driver service is not available");
                    return 1;
                }

                if (args.Length >= 3)
                {
                    var ids = args.Skip(args.Length - 3).Select(int.Parse).ToArray();
                    var line = driverManager.GetProductLines().First(l => l.Id == ids[0]);
                    var board = driverManager.GetMotherboards(line.Id).First(b => b.Id == ids[1]);
                    var os = driverManager.GetOperatingSystems(board.Id).First(o => o.Id == ids[2]);
                    Console.WriteLine($"Manual search: {line.Name} / {board.Name} / {os.Name}");
                    var drivers = driverManager.GetSupportedDrivers(os.Id, board.Id, false);
                    Print("Drivers", drivers.Where(d => d.IsCurrent).ToList());
                    Print("Older drivers", drivers.Where(d => !d.IsCurrent).ToList());
                }
                else
                {
                    driverManager.AutoDetectDrivers();
                    Console.WriteLine($"Automatic search: OS {driverManager.DetectedOperatingSystem ?? "not in the OS list"} ({driverManager.OSID}), " +
                                      $"board {driverManager.DetectedMotherboard} ({driverManager.DetectedMotherboardId}), Intel board {driverManager.IsMotherboardIntel}");
                    Print("Available drivers", driverManager.AvailableDrivers);
                    Print("Older drivers", driverManager.OlderDrivers);
                }
            }
            return 0;
        }

        private static void Print(string title, List<Driver> drivers)
        {
            Console.WriteLine($"{title}: {drivers.Count}");
            foreach (var d in drivers)
                Console.WriteLine($"  [{(d.IsSelectedForDownload ? "x" : " ")}] {d.Type,-9} {d.Driver_Name} {d.Version} ({d.Release_Date:yyyy-MM-dd}), installed {d.Installed_Version ?? "-"}, device {d.HardwareSignature}: {d.File_Url}");
        }
    }
}
