using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DriverUpdateUI.repository;

namespace DriverUpdateUI.ViewModels
{
    /// <summary>
    /// The rows of the current (latest) drivers, grouped by title. A row starts ticked when the
    /// driver manager selected it for download.
    /// </summary>
    public class AvailableDriversListVM
    {
        private readonly IAvailableDriversService _driversDownloadService;
        private readonly AvailableDriversHeaderVM _availableDriversHeaderVM;
        private RelayCommand _downloadSelectedCommand;

        public AvailableDriversListVM(List<DriverResult> latestDrivers, IAvailableDriversService availableDriverService, AvailableDriversHeaderVM availableDriversHeaderVM, MainpageButtonsVM mainpageButtonsVM)
        {
            _driversDownloadService = availableDriverService;
            _availableDriversHeaderVM = availableDriversHeaderVM;
            AvailableDriverInfoVMs = new ObservableCollection<AvailableDriverInfoVM>();

            foreach (var driver in _availableDriversHeaderVM.GroupDrivers(latestDrivers, mainpageButtonsVM.IsManualSearch))
            {
                AvailableDriverInfoVMs.Add(new AvailableDriverInfoVM
                {
                    IsChecked = driver.Value.IsSelectedForDownload,
                    IsEnabled = true,
                    IsDownloadable = true,
                    DriverId = driver.Value.DriverId,
                    FileURL = driver.Value.FileURL,
                    Title = driver.Value.Title,
                    Description = driver.Value.Description,
                    InstalledVersion = driver.Value.InstalledVersion,
                    LatestVersion = driver.Value.LatestVersion,
                    Type = driver.Value.Type,
                    TranslatedType = Common.GetTranslatedType(driver.Value.Type),
                    Is4ID = driver.Value.Is4ID,
                    FileList = driver.Value.FileList
                });
            }
        }

        public ObservableCollection<AvailableDriverInfoVM> AvailableDriverInfoVMs { get; set; }

        /// <summary>
        /// Downloads the ticked rows, by file URL, into the header's folder and shows the downloads.
        /// </summary>
        public ICommand DownloadSelectedCommand
        {
            get
            {
                return _downloadSelectedCommand ?? (_downloadSelectedCommand = new RelayCommand(param =>
                {
                    var selectedDrivers = AvailableDriverInfoVMs.Where(u => u.IsChecked).Select(x => x.FileURL).ToList();
                    _driversDownloadService.DownloadSelectedDrivers(selectedDrivers, _availableDriversHeaderVM.DownloadDirectory);
                    Command.ShowDownloads.Execute(null, null);
                }));
            }
        }
    }
}
