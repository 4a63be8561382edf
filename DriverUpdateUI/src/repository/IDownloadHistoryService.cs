/*
 * Service behind the download history screen: it reads the history, removes chosen or all entries,
 * and shows the log files.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DriverUpdateUI.ViewModels;

namespace DriverUpdateUI.repository
{
  public interface IDownloadHistoryService
  {
    void ViewLogFiles();

    /// <summary>
    /// Entries are named by DriverId, which DownloadHistoryItem documents as the file URL.
    /// </summary>
    void ClearSelectedFilesFromHistory(IEnumerable<string> driverIds);

    void ClearAllFilesFromHistory();

    ObservableCollection<DownloadHistoryItem> GetDownloadHistory();
  }
}
