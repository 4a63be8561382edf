/*
 * One row of the download history. The service fills its plain properties, and the row carries a
 * selection flag bound to the view. Only IsSelected raises PropertyChanged, so changing any other
 * property after display does not refresh the view. The history view model replaces the whole
 * collection instead.
 */
namespace DriverUpdateUI.ViewModels
{
    using System;

    /// <summary>
    /// One downloaded driver in the history. Only IsSelected notifies the view.
    /// </summary>
    public class DownloadHistoryItem : NotifyPropertyChangedBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // This raises the event on every set, even when the value is unchanged.
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// The driver's file URL.
        /// </summary>
        public string DriverId { get; set; }

        public string FileName { get; set; }

        public string DriverName { get; set; }

        public string Status { get; set; }

        public DateTime? InstallDate { get; set; }

        public DateTime DownloadDate { get; set; }

        public string Version { get; set; }

        public string PackageVersion { get; set; }

        public string FileLocation { get; set; }

        public bool FileExists { get; set; }

        public int OsId { get; set; }

        public int ProductNameId { get; set; }
    }
}
