/*
 * View model of the download history screen. The constructor loads the history from the service.
 * Three commands are created on first read and reused afterwards. Hiding and clearing call the
 * service first and then read the history again. Assigning through DownloadHistory raises
 * PropertyChanged, so the view rebinds to the new collection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DriverUpdateUI.repository;

namespace DriverUpdateUI.ViewModels
{
    /// <summary>
    /// The download history screen: the list, hiding the selected rows, clearing all and the log
    /// files. The list is read again after each change.
    /// </summary>
    public class DownloadHistoryVM : NotifyPropertyChangedBase
    {
        private readonly IDownloadHistoryService _downloadHistoryService;
        private ObservableCollection<DownloadHistoryItem> _downloadHistory;
        private RelayCommand _hideSelectedCommand;
        private RelayCommand _clearAllCommand;
        private RelayCommand _viewLogFilesCommand;

        public DownloadHistoryVM(IDownloadHistoryService downloadHistoryService)
        {
            _downloadHistoryService = downloadHistoryService;
            // No handler is attached yet during construction; RaisePropertyChanged's null check
            // makes this harmless.
            DownloadHistory = _downloadHistoryService.GetDownloadHistory();
        }

        public ObservableCollection<DownloadHistoryItem> DownloadHistory
        {
            get { return _downloadHistory; }
            set
            {
                _downloadHistory = value;
                // Because the collection is replaced rather than edited, this notification is what
                // refreshes the view after hide or clear.
                RaisePropertyChanged("DownloadHistory");
            }
        }

        public ICommand HideSelectedCommand
        {
            get
            {
                // The ?? creates the command once; later reads return the same instance.
                return _hideSelectedCommand ?? (_hideSelectedCommand = new RelayCommand(param =>
                {
                    // ToList snapshots the ids before the service changes anything. With no row
                    // selected, an empty list is passed.
                    _downloadHistoryService.ClearSelectedFilesFromHistory(DownloadHistory.Where(x => x.IsSelected).Select(x => x.DriverId).ToList());
                    DownloadHistory = _downloadHistoryService.GetDownloadHistory();
                }));
            }
        }

        public ICommand ClearAllCommand
        {
            get
            {
                return _clearAllCommand ?? (_clearAllCommand = new RelayCommand(param =>
                {
                    _downloadHistoryService.ClearAllFilesFromHistory();
                    DownloadHistory = _downloadHistoryService.GetDownloadHistory();
                }));
            }
        }

        public ICommand ViewLogFilesCommand
        {
            // Viewing log files leaves the history unchanged, so it is not read again.
            get { return _viewLogFilesCommand ?? (_viewLogFilesCommand = new RelayCommand(param => _downloadHistoryService.ViewLogFiles())); }
        }
    }
}
