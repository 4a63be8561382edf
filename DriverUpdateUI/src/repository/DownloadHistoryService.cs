/*
 * Gives the UI a view of the DriverManager's download history and passes history actions on to it.
 * GetDownloadHistory sorts the records newest download first. It maps each one to a
 * DownloadHistoryItem with localized status text, a full file path and whether that file exists at
 * the time of the call. Clearing selected entries hides each ID separately; clearing all and
 * viewing logs go straight to the manager.
 */
using DriverUpdateUI.ViewModels;
using Driver_Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DriverUpdateUI.repository
{
    public class DownloadHistoryService : IDownloadHistoryService
    {
        private readonly DriverManager _driverManager;

        public DownloadHistoryService(DriverManager driverManager)
        {
            _driverManager = driverManager;
        }

        public void ViewLogFiles()
        {
            _driverManager.ShowLogFiles();
        }

        public void ClearSelectedFilesFromHistory(IEnumerable<string> driverIds)
        {
            // Each ID is hidden in the order given; an empty sequence does nothing.
            foreach (var driverId in driverIds)
            {
                _driverManager.HideDriverInHistory(driverId);
            }
        }

        public void ClearAllFilesFromHistory()
        {
            _driverManager.ClearHistory();
        }

        public ObservableCollection<DownloadHistoryItem> GetDownloadHistory()
        {

            // OrderByDescending is a stable sort, so records with equal download dates keep the
            // order the manager gave them.
            var resultsFormattedList = _driverManager.DownloadHistory.OrderByDescending(x => x.downloadDate).ToList();
            var resultHistory = new ObservableCollection<DownloadHistoryItem>();

            foreach (var record in resultsFormattedList)
            {
                // Joins the download folder and file name; for example, C:\Downloads and setup.exe
                // give C:\Downloads\setup.exe.
                var filePath = Path.Combine(record.downloadFolder, record.fileName);


                // Status reads Installed whenever installDate is not null, otherwise Downloaded.
                // FileExists is checked only here, so a file deleted later keeps showing as
                // present until the history is fetched again.
                var resultRecord = new DownloadHistoryItem
                {
                    DriverId = record.driverID,
                    FileName = record.fileName,
                    DriverName = record.driverName,
                    Status = record.installDate != null ? StatusExtensions.GetUIString("DriverUpdateUI:Resources:InstallList_Status_Installed") : StatusExtensions.GetUIString("DriverUpdateUI:Resources:DownloadList_Status_Downloaded"),
                    InstallDate = record.installDate,
                    DownloadDate = record.downloadDate,
                    Version = record.driverVersion,
                    PackageVersion = record.packageVersion,
                    FileLocation = filePath,
                    FileExists = System.IO.File.Exists(filePath),
                    OsId = record.OS_ID,
                    ProductNameId = record.productNameId,
                };
                resultHistory.Add(resultRecord);
            }

            return resultHistory;
        }
    }
}
