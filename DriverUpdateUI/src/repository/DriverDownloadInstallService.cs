/*
 * Wraps one DriverManager so the UI can run downloads and installs by driver ID without touching
 * the manager directly. The constructor subscribes to five manager events, and each handler
 * re-raises the same arguments through this service's own events, so a view model subscribes once
 * here. Commands such as install, cancel, pause, resume and retry pass straight through to the
 * manager. Install status is read from the manager's Drivers list by matching the file URL.
 */
using Driver_Manager;
using DriverUpdateUI.ViewModels;
using IDUUDetection;
using System.Collections.Generic;
using System.Linq;

namespace DriverUpdateUI.repository
{
    public class DriverDownloadInstallService : IDriverDownloadInstallService
    {
        private readonly DriverManager _driverManager;

        /// <summary>
        /// Subscribes at construction, so manager events raised before any view model subscribes
        /// here are dropped, because each relay checks its own event for null first.
        /// </summary>
        public DriverDownloadInstallService(Driver_Manager.DriverManager driverManager)
        {
            _driverManager = driverManager;
            _driverManager.DriverDownloadProgress += DriverDownloadProgress;
            _driverManager.DownloadStopped += DriverDownloadStop;
            _driverManager.AllDownloadsStopped += AllDownloadsStopped;
            _driverManager.InstallStarted += _driverManager_InstallStarted;
            _driverManager.InstallCompleted += _driverManager_InstallCompleted;
        }

        private void _driverManager_InstallCompleted(object sender, Driver_Manager.InstallCompletedEventArgs e)
        {
            // With no subscribers the completion is ignored; the sender passed on is the manager,
            // not this service.
            if (InstallCompletedEvent != null)
            {
                InstallCompletedEvent(sender, e);
            }
        }

        public void _driverManager_InstallStarted(object sender, Driver_Manager.InstallStartedEventArgs e)
        {
            if (InstallStartedEvent != null)
            {
                InstallStartedEvent(sender, e);
            }
        }

        public delegate void DriverDownloadProgressHandler(object sender, DataReceivedEventArgs e);

        public event DriverDownloadProgressHandler DriverDownloadServiceProgress;

        /// <summary>
        /// Called when the driver manager reports download progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DriverDownloadProgress(object sender, DataReceivedEventArgs e)
        {
            if (DriverDownloadServiceProgress != null)
            {
                DriverDownloadServiceProgress(sender, e);
            }
        }

        public delegate void DriverDownloadStopHandler(object sender, DownloadStoppedEventArgs e);

        public event DriverDownloadStopHandler DownloadServiceStopped;

        private void DriverDownloadStop(object sender, DownloadStoppedEventArgs e)
        {
            if (DownloadServiceStopped != null)
            {
                DownloadServiceStopped(sender, e);
            }
        }

        public delegate void AllDownloadsStoppedHandler(object sender);

        public event AllDownloadsStoppedHandler AllDownloadServiceStopped;

        /// <summary>
        /// This event carries only the sender and no event data.
        /// </summary>
        private void AllDownloadsStopped(object sender)
        {
            if (AllDownloadServiceStopped != null)
            {
                AllDownloadServiceStopped(sender);
            }
        }

        public delegate void InstallStartedEventHandler(object sender, InstallStartedEventArgs e);

        public event InstallStartedEventHandler InstallStartedEvent;

        public delegate void InstallCompletedEventHandler(object sender, InstallCompletedEventArgs e);

        public event InstallCompletedEventHandler InstallCompletedEvent;

        public List<Driver_Manager.Driver> GetInstallQueueDrivers()
        {
            // ToList gives the caller a new list, so adding or removing items in it leaves the
            // manager's InstallQueue unchanged, although the Driver objects are shared.
            return _driverManager.InstallQueue.ToList();
        }

        public void InstallDrivers(List<string> driverIds)
        {
            _driverManager.InstallDrivers(driverIds);
        }

        public void CancelPendingInstalls()
        {
            _driverManager.CancelPendingInstalls();
        }

        public void CancelDriverInstall(string driverId)
        {
            _driverManager.CancelInstall(driverId);
        }

        public void CancelDriverDownload(string driverId)
        {
            _driverManager.StopDownload(driverId);
        }

        public void PauseDriverDownload(string driverId)
        {
            _driverManager.PauseDownload(driverId);
        }

        public void ResumeDriverDownload(string driverId)
        {
            _driverManager.ResumeDownload(driverId);
        }

        public void RetryDriverDownload(string driverId)
        {
            _driverManager.RetryDownloadDriver(driverId);
        }

        public void LoadInstallQueueDrivers()
        {
            _driverManager.LoadInstallQueueDrivers();
        }

        public void SetDriversToInstall(List<string> driverIds)
        {
            // Replaces the manager's DriversToInstallList rather than adding to it.
            _driverManager.DriversToInstallList = driverIds;
        }

        public InstallDriverStatus GetInstallDriverStatus(string driverId)
        {
            // Driver IDs here are file URLs: the lookup matches File_Url, and the first match wins
            // if two drivers share one.
            Driver_Manager.Driver driver = _driverManager.Drivers.FirstOrDefault(u => u.File_Url == driverId);
            if (driver != null)
            {
                // Reboot-pending is checked before IsInstalled, so a driver that is both installed
                // and waiting for reboot reports AwaitingReboot.
                if (driver.IsWatingReboot)
                {
                    return InstallDriverStatus.AwaitingReboot;
                }
                else if (!driver.IsInstalled)
                {
                    return InstallDriverStatus.NotInstalled;
                }
                else
                {
                    return InstallDriverStatus.Installed;
                }
            }
            else
            {
                // An ID not found in the manager's Drivers, including null, reports NotInstalled,
                // the same as a known driver that is not installed.
                return InstallDriverStatus.NotInstalled;
            }
        }
    }
}
