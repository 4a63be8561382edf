namespace DriverUpdateUI.ViewModels
{
    using System.Collections.Generic;

    /// <summary>
    /// One file of a driver. Only IsChecked notifies the view.
    /// </summary>
    public class AvailableFileInfoVM : NotifyPropertyChangedBase
    {
        private bool _isChecked;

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

        public string FileName { get; set; }

        public string FileURL { get; set; }

        public List<int> SupportedOSID { get; set; }

        /// <summary>
        /// The supported operating systems' names, one a line.
        /// </summary>
        public string ToolTip { get; set; }
    }
}
