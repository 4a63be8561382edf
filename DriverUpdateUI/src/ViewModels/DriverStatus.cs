namespace DriverUpdateUI.ViewModels
{
    /// <summary>
    /// A row's state in the download list. StatusExtensions reads the resource
    /// DownloadList_Status_{value} for each.
    /// </summary>
    public enum DownloadDriverStatus
    {
        Queued,
        Downloading,
        Paused,
        Downloaded,
        Cancelled,
        Failed,
        Timeout,
        Unavailable
    }

    /// <summary>
    /// A row's state in the install list. StatusExtensions reads the resource
    /// InstallList_Status_{value} for each.
    /// </summary>
    public enum InstallDriverStatus
    {
        NotInstalled,
        Queued,
        Installing,
        Installed,
        AwaitingReboot,
        Failed,
        Canceled
    }
}
