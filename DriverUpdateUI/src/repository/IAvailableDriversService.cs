using System.Collections.Generic;
using Driver_Manager;

namespace DriverUpdateUI.repository
{
  public interface IAvailableDriversService
  {
    /// <summary>
    /// Queues the drivers, named by file URL, for download into one folder.
    /// </summary>
    void DownloadSelectedDrivers(List<string> availableDriversList, string downloadDirectory);

    List<Driver> GetDownloadingDrivers();
  }
}
