/*
 * Holds one driver row for the available-drivers list. Only IsChecked and IsEnabled raise change
 * notifications, so bound checkboxes and enabled states follow changes made in code. The remaining
 * auto-properties are plain data, and later changes to them are not pushed to a bound view.
 */
namespace DriverUpdateUI.ViewModels
{
    using System.Collections.Generic;

    public class AvailableDriverInfoVM : NotifyPropertyChangedBase
    {
        private bool _isChecked;
        private bool _isEnabled;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value has not changed.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public bool IsEnabled 
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        public int DriverId { get; set; }

        public string FileURL { get; set; }

        public string Title { get; set; }

        public string InstalledVersion { get; set; }

        public string InstalledVersionToolTip { get; set; }

        public bool IsInstalledVersionToolTipVisible { get; set; }

        public string LatestVersion { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string TranslatedType { get; set; }

        public bool IsDownloadable { get; set; }

        public bool Is4ID { get; set; }

        public string OEMUri { get; set; }

        public string OEMUriText { get; set; }

        /// <summary>
        /// The files offered for this driver, each with its own checked state and supported-OS
        /// list.
        /// </summary>
        public List<AvailableFileInfoVM> FileList { get; set; }
    }
}
