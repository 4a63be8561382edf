using Driver_Manager;
using System.Collections.Generic;
using DriverUpdateUI.ViewModels;

namespace DriverUpdateUI.repository
{
  /// <summary>
  /// Interface for resolving driver download/install related tasks.
  /// </summary>
  public interface IDriverDownloadInstallService
  {
    /// <summary>
    /// The handler delegate types are declared inside the concrete DriverDownloadInstallService, so
    /// code written against this interface still depends on that class.
    /// </summary>
    event DriverDownloadInstallService.DriverDownloadProgressHandler DriverDownloadServiceProgress;
    event DriverDownloadInstallService.DriverDownloadStopHandler DownloadServiceStopped;
    event DriverDownloadInstallService.AllDownloadsStoppedHandler AllDownloadServiceStopped;
    event DriverDownloadInstallService.InstallStartedEventHandler InstallStartedEvent;
    event DriverDownloadInstallService.InstallCompletedEventHandler InstallCompletedEvent;

    /// <summary>
    /// Initializes the internal structure for downloading and installing a batch of drivers.
    /// </summary>
    void SetDriversToInstall(List<string> driverIds);

    /// <summary>
    /// Returns the currently install queued drivers.
    /// </summary>
    List<Driver> GetInstallQueueDrivers();

    /// <summary>
    /// Takes a batch of driver id strings; the same ids are passed one at a time to the cancel,
    /// pause, resume, retry and status methods.
    /// </summary>
    void InstallDrivers(List<string> driverIds);

    /// <summary>
    /// Stops downloads to be added to queue.
    /// </summary>
    void CancelPendingInstalls();

    void CancelDriverInstall(string driverId);

    void CancelDriverDownload(string driverId);

    /// <summary>
    /// Pauses driver download. 
    /// </summary>
    void PauseDriverDownload(string driverId);

    /// <summary>
    /// Resumes driver download.
    /// </summary>
    void ResumeDriverDownload(string driverId);

    void RetryDriverDownload(string driverId);

    void LoadInstallQueueDrivers();

    InstallDriverStatus GetInstallDriverStatus(string driverId);
  }
}
