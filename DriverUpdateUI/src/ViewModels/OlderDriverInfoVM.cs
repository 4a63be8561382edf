/*
 * Holds one older-driver row for display. IsChecked and IsEnabled raise change notifications on
 * every set, so bound checkboxes and enabled states follow changes made in code. The other
 * properties are plain auto-properties, and later changes to them are not pushed to a bound view.
 * Unlike AvailableDriverInfoVM, DriverId is a string and there is a single Version.
 */
namespace DriverUpdateUI.ViewModels
{
    using System.Collections.Generic;

    public class OlderDriverInfoVM : NotifyPropertyChangedBase
    {
        private bool _isChecked;
        private bool _isEnabled;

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

        public string DriverId { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string TranslatedType { get; set; }

        public bool IsDownloadable { get; set; }

        public bool Is4ID { get; set; }

        public string OEMUri { get; set; }

        public string OEMUriText { get; set; }

        public List<AvailableFileInfoVM> FileList { get; set; }
    }
}
