/*
 * Passes download requests on to a DriverManager: the list of driver identifiers and the target
 * directory go to DownloadDrivers, and GetDownloadingDrivers returns the manager's
 * DriverDownloadList.
 */
using System.Collections.Generic;
using Driver_Manager;

namespace DriverUpdateUI.repository
{
    public class AvailableDriversService : IAvailableDriversService
    {
        private readonly DriverManager _driverManager;

        public AvailableDriversService(DriverManager driverManager)
        {
            _driverManager = driverManager;
        }

        public void DownloadSelectedDrivers(List<string> availableDriversList, string downloadDirectory)
        {
            _driverManager.DownloadDrivers(availableDriversList, downloadDirectory);
        }

        public List<Driver> GetDownloadingDrivers()
        {
            return _driverManager.DriverDownloadList;
        }
    }
}
