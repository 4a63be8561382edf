using System;

namespace Driver_Manager
{
    #region events

    /// <summary>
    /// Represents the method that handles the DOWNLOAD PROGRESS event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="driverDownloadData">A <see cref="DataReceivedEventArgs"/> that has relevant download info.</param>
    public delegate void DataReceivedEvent(object sender, DataReceivedEventArgs driverDownloadData);

    /// <summary>
    /// Represents the method that handles the DOWNLOAD FILE STOPPED event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="driverStoppedData">A <see cref="DownloadStoppedEventArgs"/> that has relevant download info.</param>
    public delegate void DownloadStoppedEvent(object sender, DownloadStoppedEventArgs driverStoppedData);

    /// <summary>
    /// Represents the method that handles the download queue is EMPTY event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    public delegate void AllDownloadsStoppedEvent(object sender);

    /// <summary>
    /// Represents the method that handles the driver INSTALL STARTED event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="driverInstallData">A <see cref="InstallStartedEventArgs"/> that has relevant install info.</param>
    public delegate void InstallStartedEvent(object sender, InstallStartedEventArgs driverInstallData);

    /// <summary>
    /// Represents the method that handles the driver INSTALL COMPLETED event.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="driverInstallData">A <see cref="InstallCompletedEventArgs"/> that has relevant install info.</param>
    public delegate void InstallCompletedEvent(object sender, InstallCompletedEventArgs driverInstallData);

    #endregion

    #region Event Classes

    /// <summary>
    /// This is a custom EventArgs object for the install event for relevant driver install data. 
    /// </summary>
    public class InstallStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new InstallStartedEventArgs object.
        /// </summary>
        /// <param name="Id">Driver Id of the current Driver</param>
        public InstallStartedEventArgs(string Id)
        {
            // Every field starts at a neutral value. Handlers that fill InstallState or the
            // message get a fresh object per install, because InstallDriver builds a new one each
            // time.
            HasAborted = false;
            driver_ID = Id;
            InstallState = null;
            InstallACViewMessage = null;
            RebootStatus = false;
        }

        /// <summary>
        /// Gets Driver Id of the install started driver.
        /// </summary>
        public string driver_ID { get; set; }
        /// <summary>
        /// Gets Install State message information.
        /// </summary>
        public string InstallState { get; set; }
        /// <summary>
        /// Gets AC View Message to be displayed.
        /// </summary>
        public string InstallACViewMessage { get; set; } //AC View custom message
        /// <summary>
        /// Gets Install Aborted Flag.
        /// </summary>
        public bool HasAborted { get; set; }
        /// <summary>
        /// Gets Reboot status flag.
        /// </summary>
        public bool RebootStatus { get; set; } //AC View custom message bool for log
    }

    /// <summary>
    /// This is a custom EventArgs object for the install event for relevant driver install data. 
    /// </summary>
	public class InstallCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new InstallCompletedEventArgs object.
        /// </summary>
        /// <param name="Id">Driver Id of the current Driver</param>
        /// <param name="status">Install completed status</param>
        public InstallCompletedEventArgs(string Id, Status status)
        {
            // The Status members carry fixed numbers from 0 to 3. Renumbering them changes any
            // value a caller has stored or compared as an integer.
            driver_ID = Id;
            // InstallDriver raises Canceled both for cancelled drivers and from CancelInstall, so
            // one driver can receive Canceled twice.
            stoppedState = status;
        }

        /// <summary>
        /// Install completed status values.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Failed - if an install was failed.
            /// </summary>
            Failed = 0,

            /// <summary>
            /// Success - if the artifact installation is successful.
            /// </summary>
            Success = 1,

            /// <summary>
            /// AwaitingReboot - if the install was successful with required reboot. Please note that the reboot doesn't happen immediately and this is upto the integrator.
            /// </summary>
            AwaitingReboot = 2,

            /// <summary>
            /// Canceled - if the Artifact install was canceled.
            /// </summary>
            Canceled = 3
        }

        /// <summary>
        /// Gets Driver Id of the install completed driver.
        /// </summary>
        public string driver_ID { get; set; }

        /// <summary>
        /// Gets Install Status.
        /// </summary>
        public Status stoppedState { get; set; }
    }

    /// <summary>
    /// This is a custom EventArgs object for the stopped event for relevant driver status data. 
    /// </summary>
    public class DownloadStoppedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new DownloadStoppedEventArgs object that contains driver status data.
        /// </summary>
        /// <param name="driver_ID">The driver identifier.</param>
        /// <param name="stoppedState">Download action performed <see cref="DownloadStoppedEventArgs"/>.</param>
        /// <param name="statusMessage">Relevant status message <see cref="string"/>.</param>
        public DownloadStoppedEventArgs(string driver_ID, Status stoppedState, string statusMessage)
        {
            // WasQueued is not set by this constructor and stays false unless assigned afterwards.
            // DriverStoppedDownloadingHandler frees a download slot when it is false, so senders
            // that hold no slot must set it.
            this.driver_ID = driver_ID;
            // Only Complete makes DriverStoppedDownloadingHandler write a history record; the
            // other statuses are only passed on.
            this.stoppedState = stoppedState;
            this.statusMessage = statusMessage;
        }

        /// <summary>
        /// Download status values.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Indicates that the download has successfully completed.
            /// </summary>
            Complete,

            /// <summary>
            /// Indicates that the download has been canceled before completion.
            /// </summary>
            Canceled,

            /// <summary>
            /// Indicates that the download has stopped without completing.
            /// </summary>
            Partial,

            /// <summary>
            /// Download status will be set to Pause - if a download was paused during a partial download and Partial, else Complete.
            /// </summary>
            Paused
        }

        /// <summary>
        /// Gets Driver Id of the download stopped driver.
        /// </summary>
        public string driver_ID { get; }

        /// <summary>
        /// Gets Download Status.
        /// </summary>
        public Status stoppedState { get; }

        /// <summary>
        /// Gets Download status message.
        /// </summary>
        public string statusMessage { get; }

        /// <summary>
        /// Gets if the currnet driver was in a queue to download.
        /// </summary>
        public bool WasQueued { get; set; }
    }

    /// <summary>
    /// This is a custom EventArgs object for the download event for relevant driver download data. 
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new DataReceivedEventArgs object that contains driver download data.
        /// </summary>
        /// <param name="driver_id">The driver identifier.</param>
        /// <param name="bytesReceived">The bytes received.</param>
        /// <param name="totalBytes">The total bytes.</param>
        public DataReceivedEventArgs(string driver_id, long bytesReceived, long totalBytes)
        {
            // The id is stored as passed, so handlers can match progress to a driver through
            // driver_ID.
            driver_ID = driver_id;
            this.bytesReceived = bytesReceived;
            totalSize = totalBytes;
            // Percentage of the file received: 512 of 2048 bytes gives 25.0. The double division
            // never throws: a total of 0 gives NaN for 0 bytes and infinity otherwise.
            progress = ((double)bytesReceived / totalBytes) * 100;
        }

        /// <summary>
        /// Gets the bytes received so far.
        /// </summary>
        public long bytesReceived { get; }

        /// <summary>
        /// Gets the total bytes of the driver's file.
        /// </summary>
        public long totalSize { get; }

        /// <summary>
        /// Gets Driver Id of the currently downloading driver.
        /// </summary>
        public string driver_ID { get; set; }

        /// <summary>
        /// Gets Download progress percentage, based on bytes received and total bytes required for downloading the driver.
        /// </summary>
        public double progress { get; set; }
    }

    #endregion
}
