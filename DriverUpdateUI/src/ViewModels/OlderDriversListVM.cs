/*
 * Builds the list of older drivers shown to the user: the constructor groups the given results
 * through the header view model and turns each group into an OlderDriverInfoVM. Before it is
 * added, each entry goes through CheckForOEMDrivers, which makes 4ID graphics drivers
 * non-downloadable and gives them localized OEM text. The download command joins the checked older
 * drivers with the checked entries of the latest-drivers list and hands them to the download
 * service. That list comes from SetLatestDrivers, which must be called before the download command
 * runs. The select and clear commands change check marks only in this list.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DriverUpdateUI.repository;

namespace DriverUpdateUI.ViewModels
{
    public class OlderDriversListVM
    {
        private readonly IAvailableDriversService _driversDownloadService;
        private readonly AvailableDriversHeaderVM _availableDriversHeaderVM;
        /// <summary>
        /// Stays null until SetLatestDrivers assigns it; the download command reads its
        /// AvailableDriverInfoVMs without a null check.
        /// </summary>
        public AvailableDriversListVM _latestDrivers;

        public OlderDriversListVM(List<DriverResult> oldDrivers, IAvailableDriversService availableDriverService, AvailableDriversHeaderVM availableDriversHeaderVM, MainpageButtonsVM mainpageButtonsVM)
        {
            _driversDownloadService = availableDriverService;
            _availableDriversHeaderVM = availableDriversHeaderVM;
            OlderDriverInfoVMs = new ObservableCollection<OlderDriverInfoVM>();

            // GroupDrivers is given the manual-search flag from the buttons view model, and the
            // Value of each pair it yields fills one row.
            foreach (var driver in _availableDriversHeaderVM.GroupDrivers(oldDrivers, mainpageButtonsVM.IsManualSearch))
            {
                // Only graphics drivers (case-insensitive) have their version passed through
                // FormatDriverVersion; other types keep LatestVersion as is. DriverId is set to
                // the file URL, and the download command sends that value to the service.
                var olderDriverVM = new OlderDriverInfoVM()
                {
                    IsChecked = false,
                    Description = driver.Value.Description,
                    Version = driver.Value.Type.Equals("graphics", System.StringComparison.OrdinalIgnoreCase) 
                    ? _availableDriversHeaderVM.FormatDriverVersion(driver.Value.LatestVersion)
                    : driver.Value.LatestVersion,
                    Title = driver.Value.Title,
                    Type = driver.Value.Type,
                    TranslatedType = Common.GetTranslatedType(driver.Value.Type),
                    DriverId = driver.Value.FileURL,
                    Is4ID = driver.Value.Is4ID,
                    IsEnabled = true,
                    FileList = driver.Value.FileList
                };
                // Runs before Add so that IsDownloadable, and any OEM title and link, are already
                // set when the entry shows up in the collection.
                CheckForOEMDrivers(ref olderDriverVM);
                OlderDriverInfoVMs.Add(olderDriverVM);
            }
        }

        public void CheckForOEMDrivers(ref OlderDriverInfoVM driver)
        {

            // OEM handling needs both conditions: a 4ID driver of any other type falls through to
            // the downloadable branch below.
            if (driver.Is4ID && System.String.Equals(driver.Type, "graphics", System.StringComparison.OrdinalIgnoreCase))
            {
                IDUUDetection.Journal.TraceInformation($"IDUU UI: Displaying Custom Text for the 4ID Graphics Driver {driver.Title}, Driver will not be downloadable.\n");
                driver.IsDownloadable = false;
                driver.Version = "";
                driver.IsEnabled = false;
                driver.IsChecked = false;
                // Every file in the entry's FileList is unchecked too, so no file of a blocked
                // driver stays selected.
                foreach (var fileInfo in driver.FileList)
                {
                    fileInfo.IsChecked = false;
                }
                // The driver's own title is replaced by localized OEM text, and the link and its
                // caption come from resources as well.
                driver.Title = Common.GetLocalisedValue("DriverUpdateUI:Resources:OEM_Driver_Text_4ID");

                driver.OEMUri = Common.GetLocalisedValue("DriverUpdateUI:Resources:OEM_Driver_Uri_4ID");
                driver.OEMUriText = Common.GetLocalisedValue("DriverUpdateUI:Resources:OEM_Driver_Uri_Text_4ID");

                return;
            }
            IDUUDetection.Journal.TraceInformation(driver.Is4ID
                ? $"IDUU UI: Displaying a 4ID non Graphics Driver {driver.Title}, Driver is downloadable.\n"
               : $"IDUU UI: Displaying Driver {driver.Title}, Driver is downloadable.\n");
            driver.IsDownloadable = true;
        }

        public void SetLatestDrivers(AvailableDriversListVM latestDrivers) {
            _latestDrivers = latestDrivers;
        }

        public bool IsShowed
        {
            // False only when the constructor produced no entries.
            get { return OlderDriverInfoVMs.Count != 0; }
        }

        private RelayCommand _downloadSelectedCommand;
        private RelayCommand _selectAllCommand;
        private RelayCommand _clearAllCommand;

        public ICommand DownloadSelectedCommand
        {
            get
            {
                if (_downloadSelectedCommand == null)
                {
                    _downloadSelectedCommand = new RelayCommand((param) =>
                    {
                        // Older entries are keyed by DriverId and latest entries by FileURL; both
                        // hold file URLs. For example, one checked older driver and two checked
                        // latest drivers give a list of three URLs, sent with the header's
                        // DownloadDirectory.
                        var selectedDrivers = OlderDriverInfoVMs
                            .Where(u => u.IsChecked)
                            .Select(x => x.DriverId)
                            .ToList();
                        var selectedLatestDrivers = _latestDrivers.AvailableDriverInfoVMs
                            .Where(u => u.IsChecked)
                            .Select(x => x.FileURL)
                            .ToList();
                        selectedDrivers.AddRange(selectedLatestDrivers);

                        _driversDownloadService.DownloadSelectedDrivers(selectedDrivers, _availableDriversHeaderVM.DownloadDirectory);
                        // Once the list is queued, the ShowDownloads command is executed with no
                        // parameter and no target.
                        Command.ShowDownloads.Execute(null, null);
                    },
                        (param) =>
                    {
                        // The command is always enabled; with nothing checked, an empty list is
                        // passed to the service.
                        return true;
                    });
                }

                return _downloadSelectedCommand;
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    _selectAllCommand = new RelayCommand((param) =>
                    {
                        foreach (var driverInfoVM in OlderDriverInfoVMs)
                        {
                            // Each entry's check mark is copied from IsDownloadable, so blocked
                            // 4ID graphics entries stay unchecked while all others are checked.
                            driverInfoVM.IsChecked = driverInfoVM.IsDownloadable;
                        }
                    }
                        );
                }

                return _selectAllCommand;
            }
        }

        public ICommand ClearAllCommand
        {
            get
            {
                if (_clearAllCommand == null)
                {
                    _clearAllCommand = new RelayCommand((param) =>
                    {
                        // Unchecks only this list; check marks in the latest-drivers list stay as
                        // they are.
                        foreach (var driverInfoVM in OlderDriverInfoVMs)
                        {
                            driverInfoVM.IsChecked = false;
                        }
                    }
                        );
                }

                return _clearAllCommand;
            }
        }


        public ObservableCollection<OlderDriverInfoVM> OlderDriverInfoVMs { get; set; }
    }
}
