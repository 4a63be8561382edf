/*
 * Backs the download list screen. It turns the drivers that the available-drivers service reports
 * as downloading into DownloadDriverDetails rows, passes per-row and bulk pause, resume, retry and
 * cancel commands to the download service, and keeps row states and summary flags in step with the
 * service's progress and stop events. Load must run to fill the rows, but the constructor already
 * subscribes to the events, whose handlers may run off the UI thread. For that reason, list
 * rebuilds and row lookups share _DownloadDriverLock, while progress updates and PauseAll share
 * _locker. Each row's Status setter derives its buttons and visibility, and the main page's
 * download count and button state in MainpageButtonsVM are updated from here. Ext formats byte
 * counts with localized unit suffixes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DriverUpdateUI.repository;
using Driver_Manager;
using WPFLocalizeExtension.Extensions;

namespace DriverUpdateUI.ViewModels {
    public class DownloadManagerVM : NotifyPropertyChangedBase {
        private readonly IDriverDownloadInstallService _driversDownloadService;
        private readonly MainpageButtonsVM _mainpageButtonsVM;
        /// <summary>
        /// Supplied by the owner and invoked by InstallSelected to switch to the install view.
        /// </summary>
        private readonly Action _showInstalls;

        /// <summary>
        /// Guards DownloadDriverListVMs while Load clears and refills it, and while the service
        /// handlers and UpdateDriverDownloadingCount search or count its rows.
        /// </summary>
        private readonly object _DownloadDriverLock = new object();
        /// <summary>
        /// Serializes PauseAll against the progress handler. Without it, the handler could see a
        /// row as not Paused, PauseAll could then mark it Paused, and the handler would write
        /// Downloading back over that.
        /// </summary>
        private readonly object _locker = new object();


        /// <summary>
        /// The row collection is created empty before the event subscriptions, so events that
        /// arrive before Load find no rows and only refresh the flags and count.
        /// </summary>
        public DownloadManagerVM(IAvailableDriversService availableDriversService,
                                    IDriverDownloadInstallService driversDownloadService,
                                    MainpageButtonsVM mainpageButtonsVm, Action showInstalls) {
            DownloadDriverListVMs = new System.Collections.ObjectModel.ObservableCollection<DownloadDriverDetails>();
            _mainpageButtonsVM = mainpageButtonsVm;
            _availableDriversService = availableDriversService;
            _showInstalls = showInstalls;
            _driversDownloadService = driversDownloadService;

            BindItemDriverCommand();
        }

        public AvailableDriversHeaderVM AvailableDriversHeaderVM { get; set; }

        #region private 

        private IEnumerable<Driver> _downloadingDrivers;
        private readonly IAvailableDriversService _availableDriversService;

        /// <summary>
        /// Caches the service's list in _downloadingDrivers for Load to enumerate.
        /// </summary>
        private void GetDownloadingDrivers() {
            _downloadingDrivers = _availableDriversService.GetDownloadingDrivers();
        }

        /// <summary>
        /// Shows the product in the header, as the install screen does, then loads the rows.
        /// </summary>
        public void Load(CurrentProduct currentProduct) {
            // The header auto-property raises nothing itself, so the change is raised by hand
            // after replacing it.
            AvailableDriversHeaderVM = InstallManagerVM.CreateHeader(currentProduct);
            RaisePropertyChanged("AvailableDriversHeaderVM");
            Load();
        }

        /// <summary>
        /// Rebuilds every row from the service's current list instead of merging, so no row state
        /// survives a reload; Progress restarts at 0 until the next progress event.
        /// </summary>
        public void Load() {
           lock(_DownloadDriverLock) {
                DownloadDriverListVMs.Clear();
                GetDownloadingDrivers();
                foreach (var driver in _downloadingDrivers) {
                    // Status is assigned before IsComplete, IsSelectable and IsSelected in this
                    // initializer, so those later assignments overwrite what the Status setter
                    // derived. IsSelected ends up false under manual search and otherwise follows
                    // IsDownloaded.
                    var dpVm = new DownloadDriverDetails
                    {
                        Date = driver.Release_Date,
                        Description = driver.Driver_Name,
                        Version = driver.Version,
                        FileName = driver.File_Name,
                        Status = ConvertDriverStatus(driver.DriverState),
                        Progress = 0,
                        IsComplete = driver.IsDownloaded,
                        DriverId = driver.File_Url,
                        IsSelectable = !_mainpageButtonsVM.IsManualSearch,
                        IsSelected = (_mainpageButtonsVM.IsManualSearch ? false : driver.IsDownloaded ? true : false)
                    };
                    // Each pass overwrites this, so after the loop it holds the last driver's
                    // directory, and with no drivers it keeps its previous value.
                    DownloadDirectory = driver.DownloadDirectory;
                    DownloadDriverListVMs.Add(dpVm);
                }
            }
            // Queued rows count as downloading here. With no rows, All returns true for
            // IsAllPause, and the HasDriver check in its getter turns that into false.
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading || u.Status == DownloadDriverStatus.Queued);
            IsAllPause = DownloadDriverListVMs.All(u => u.Status == DownloadDriverStatus.Paused);
            UpdateDriverDownloadingCount();
            DisableAllButtonsWhenDownloading();
        }

        /// <summary>
        /// Only ever disables the main page buttons; GetAllDownloadStopedHandler is what turns them
        /// back on.
        /// </summary>
        private void DisableAllButtonsWhenDownloading() {
            if (DownloadDriverListVMs.Any(x => x.Status == DownloadDriverStatus.Downloading || x.Status == DownloadDriverStatus.Queued)) {
                _mainpageButtonsVM.SetStatus(false);
            }
        }

        /// <summary>
        /// Maps the driver's stored state to a row status. Unstarted and Queued both become Queued,
        /// and any state not listed keeps the initial Queued.
        /// </summary>
        private DownloadDriverStatus ConvertDriverStatus(Driver.State status) {
            var dStatus = DownloadDriverStatus.Queued;
            switch (status) {
                case Driver.State.Downloaded:
                    dStatus = DownloadDriverStatus.Downloaded;
                    break;
                case Driver.State.Downloading:
                    dStatus = DownloadDriverStatus.Downloading;
                    break;
                case Driver.State.Unstarted:
                case Driver.State.Queued:
                    dStatus = DownloadDriverStatus.Queued;
                    break;
                case Driver.State.Paused:
                    dStatus = DownloadDriverStatus.Paused;
                    break;
                case Driver.State.Cancelled:
                    dStatus = DownloadDriverStatus.Cancelled;
                    break;
                case Driver.State.Unavailable:
                    dStatus = DownloadDriverStatus.Unavailable;
                    break;
            }
            return dStatus;
        }

        /// <summary>
        /// Runs from the constructor; each further call adds another subscription to each event.
        /// </summary>
        public void BindItemDriverCommand() {
            _driversDownloadService.DriverDownloadServiceProgress += GetDriverDownloadProgressHandler;
            _driversDownloadService.DownloadServiceStopped += GetDownloadServiceStopHander;
            _driversDownloadService.AllDownloadServiceStopped += GetAllDownloadStopedHandler;
        }

        /// <summary>
        /// Each command is created on first read and cached in its backing field. The per-item
        /// commands cast their parameter to string and match it against a row's DriverId, which
        /// Load fills from the driver's File_Url.
        /// </summary>
        public ICommand PauseItemDriverCommand {
            get { return _pauseItemDriverCommand ?? (_pauseItemDriverCommand = new RelayCommand(param => PauseItem((string)param))); }
        }

        public ICommand ResumItemDriverCommand {
            get { return _resumItemDriverCommand ?? (_resumItemDriverCommand = new RelayCommand(param => ResumeItem((string)param))); }
        }

        public ICommand RetryItemDriverCommand {
            get { return _retryItemDriverCommand ?? (_retryItemDriverCommand = new RelayCommand(param => RetryItem((string)param))); }
        }

        public ICommand CancelItemDriverCommand {
            get { return _cancelItemDriverCommand ?? (_cancelItemDriverCommand = new RelayCommand(param => CancelItem((string)param))); }
        }

        public ICommand CancelAllCommand {
            get { return _cancelAllCommand ?? (_cancelAllCommand = new RelayCommand(param => CancelAll())); }
        }

        public ICommand PauseAllCommand {
            get { return _pauseAllCommand ?? (_pauseAllCommand = new RelayCommand(param => PauseAll())); }
        }

        public ICommand ResumeAllCommand {
            get { return _resumeAllCommand ?? (_resumeAllCommand = new RelayCommand(param => ResumeAll())); }
        }

        /// <summary>
        /// CanExecute reads IsOkForInstall, whose getter recomputes from the rows on every query;
        /// the stop handler asks WPF to re-query it when a download finishes off the UI thread.
        /// </summary>
        public ICommand InstallSelectedCommand {
            get { return _installSelectedCommand ?? (_installSelectedCommand = 
                new RelayCommand(param => InstallSelected(), param => IsOkForInstall)); }
        }

        /// <summary>
        /// Disabled while any row is Downloading or Paused; Queued rows alone do not block going
        /// back.
        /// </summary>
        public ICommand BackToAvailableDriversCommand {
            get { return _backToAvailableDriversCommand ?? (_backToAvailableDriversCommand = 
                new RelayCommand(
                    param => BackToAvailableDrivers(),
                        param => !DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading || u.Status == DownloadDriverStatus.Paused))); }
        }

        public ICommand OpenDownloadFolder {
            get {
                if (_OpenDownloadFolder == null) {
                    _OpenDownloadFolder = new RelayCommand(param => {
                        // The directory comes from the last driver that Load listed, and the
                        // quotes keep a path with spaces as one argument.
                        var argument = String.Format("/open, \"{0}\"", DownloadDirectory);
                        Process.Start(new ProcessStartInfo("Explorer.exe", argument));
                    });
                    
                }
                return _OpenDownloadFolder;
          }
         }

        public string DownloadDirectory { get; set; }

      

        private RelayCommand _pauseItemDriverCommand;
        private RelayCommand _resumItemDriverCommand;
        private RelayCommand _retryItemDriverCommand;
        private RelayCommand _cancelItemDriverCommand;
        private RelayCommand _cancelAllCommand;
        private RelayCommand _pauseAllCommand;
        private RelayCommand _resumeAllCommand;
        private RelayCommand _installSelectedCommand;
        private RelayCommand _backToAvailableDriversCommand;
        private RelayCommand _OpenDownloadFolder;
       
        #endregion

        #region Public Properties

        /// <summary>
        /// Load clears and refills this same instance instead of replacing it, so bindings keep
        /// working on one collection.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DownloadDriverDetails> DownloadDriverListVMs { get; set; }

        /// <summary>
        /// Gates the summary flags so that an empty list reports nothing paused, downloading or
        /// installable.
        /// </summary>
        private bool HasDriver 
        { get { return DownloadDriverListVMs.Count != 0;  } }

        #endregion

        #region Over

        private bool _isAllPause;
        public bool IsAllPause {
            get { return HasDriver && _isAllPause; }
            set {
                _isAllPause = value;
                RaisePropertyChanged("IsAllPause");
            }
        }

        private bool _isAnyDownloading;
        public bool IsAnyDownloading {
            get { return HasDriver && _isAnyDownloading; }
            set {
                _isAnyDownloading = value;
                RaisePropertyChanged("IsAnyDownloading");
            }
        }

        private bool _isOkForInstall;
        public bool IsOkForInstall 
        {
            // True only when every row is Downloaded, Cancelled, Unavailable or Timeout and at
            // least one row is selected. For example, a selected Downloaded row plus a Cancelled
            // row gives true, but adding a Queued, Paused, Failed or Downloading row gives false.
            get { return HasDriver &&
                        DownloadDriverListVMs.All(u => u.Status == DownloadDriverStatus.Downloaded || u.Status == DownloadDriverStatus.Cancelled || u.Status == DownloadDriverStatus.Unavailable || u.Status == DownloadDriverStatus.Timeout) &&
                         DownloadDriverListVMs.Any(u => u.IsSelected); }
            set {
                // Assigning only raises the change notification, so bindings then re-read the
                // computed getter.
                _isOkForInstall = value;
                RaisePropertyChanged("IsOkForInstall");
            }
        }

        #endregion

        #region Command Action

        /// <summary>
        /// Downloaded rows and unknown ids are left alone. A matching row is marked Cancelled at
        /// once instead of waiting for a stop event, and the flags are recomputed either way.
        /// </summary>
        private void CancelItem(string driverId) {
            var dp = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (dp != null && dp.Status != DownloadDriverStatus.Downloaded) {
                _driversDownloadService.CancelDriverDownload(dp.DriverId);
                dp.Status = DownloadDriverStatus.Cancelled;
            }
            // Only Downloading rows count here, while Load also counts Queued rows.
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
            IsAllPause = false;
        }

        /// <summary>
        /// Uses the same guard as CancelItem. Marking the row Paused at once also makes the
        /// progress handler skip it from now on.
        /// </summary>
        private void PauseItem(string driverId) {
            var dp = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (dp != null && dp.Status != DownloadDriverStatus.Downloaded) {
                _driversDownloadService.PauseDriverDownload(dp.DriverId);
                dp.Status = DownloadDriverStatus.Paused;
            }
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
            IsAllPause = false;
        }

        /// <summary>
        /// Only a Paused row is resumed. Its status changes before the service call, so the
        /// progress events that follow find it already Downloading.
        /// </summary>
        private void ResumeItem(string driverId) {
            var dp = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (dp != null && dp.Status == DownloadDriverStatus.Paused) {
                dp.Status = DownloadDriverStatus.Downloading;
                _driversDownloadService.ResumeDriverDownload(dp.DriverId);
            }
            
            IsAnyDownloading = true;
            IsAllPause = false;
        }

        /// <summary>
        /// A retry is accepted only from the four end states listed. The row goes to Queued first,
        /// so DisableAllButtonsWhenDownloading sees it and disables the main page buttons.
        /// </summary>
        private void RetryItem(string driverId) {
            var dp = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == driverId);
            if (dp != null && (dp.Status == DownloadDriverStatus.Cancelled 
                           || dp.Status == DownloadDriverStatus.Failed
                           || dp.Status == DownloadDriverStatus.Unavailable 
                           || dp.Status == DownloadDriverStatus.Timeout)) {

                dp.Status = DownloadDriverStatus.Queued;
                _driversDownloadService.RetryDriverDownload(dp.DriverId);
                DisableAllButtonsWhenDownloading();
            }
            IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
            // All-paused means no row is Downloading and at least one row is Paused. For example,
            // Paused, Cancelled and Queued rows give true, and one Downloading row makes it false.
            IsAllPause = DownloadDriverListVMs.All(u => u.Status != DownloadDriverStatus.Downloading)
                         && DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Paused);
        }

        private void CancelAll() {
            // Rows are not changed here; they change only when the stop handler receives events
            // for them.
            _driversDownloadService.CancelDriverDownload("");
        }

        /// <summary>
        /// The flags are set before the loop. Each row moves from Paused to Downloading just before
        /// its own service call, and rows in other states are skipped.
        /// </summary>
        private void ResumeAll() {
            IsAnyDownloading = true;
            IsAllPause = false;
            foreach (var driver in DownloadDriverListVMs) {
                if (driver.Status == DownloadDriverStatus.Paused) {
                    driver.Status = DownloadDriverStatus.Downloading;
                    _driversDownloadService.ResumeDriverDownload(driver.DriverId);
                }
            }
        }

        /// <summary>
        /// The service is told to pause before the rows are marked. Only Downloading rows become
        /// Paused, so Queued rows keep their status.
        /// </summary>
        private void PauseAll() {
            lock (_locker) {
                IsAnyDownloading = false;
                IsAllPause = true;
                _driversDownloadService.PauseDriverDownload("");
                foreach (var driver in DownloadDriverListVMs) {
                    if (driver.Status == DownloadDriverStatus.Downloading) {
                        driver.Status = DownloadDriverStatus.Paused;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the DriverId of every selected row. The service gets the list only when it is
        /// not empty, but installs are always allowed and the install view is always shown.
        /// </summary>
        private void InstallSelected() {
            var driverIds = new List<string>();
            foreach (var driverVm in DownloadDriverListVMs) {
                if (driverVm.IsSelected) {
                    driverIds.Add(driverVm.DriverId);
                }
            }
            if (0 < driverIds.Count) {
                _driversDownloadService.SetDriversToInstall(driverIds);
            }
            _mainpageButtonsVM.AllowInstalls = true;
            _showInstalls.Invoke();
        }

        private void BackToAvailableDrivers() {
            // Runs the shared ShowAvailableDrivers command with no parameter and no target.
            Command.ShowAvailableDrivers.Execute(null, null);
        }

        #endregion

        #region service action

        /// <summary>
        /// Re-enables the main page buttons that DisableAllButtonsWhenDownloading turned off,
        /// clears both flags and refreshes the count.
        /// </summary>
        private void GetAllDownloadStopedHandler(object sender) {
            _mainpageButtonsVM.SetStatus(true);
            IsAnyDownloading = false; 
            IsAllPause = false;
            UpdateDriverDownloadingCount();
            
        }

        /// <summary>
        /// Finds the row under _DownloadDriverLock but sets its status outside it, and the Status
        /// setter then resets the row's buttons. An unknown id only triggers the flag and count
        /// refresh.
        /// </summary>
        private void GetDownloadServiceStopHander(object sender,DownloadStoppedEventArgs e) {
            DownloadDriverDetails dp;
            lock (_DownloadDriverLock) {
                dp = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == e.driver_ID);
            }
            if (dp != null) {
                dp.Status = ConvertDownloadDriverStatus(e);
                if (dp.Status == DownloadDriverStatus.Cancelled || dp.Status == DownloadDriverStatus.Failed ) {
                    // Cancelled and Failed rows drop their progress to 0, while Paused and
                    // Unavailable rows keep their last percentage.
                    dp.Progress = 0;
                }
            }
            lock (_DownloadDriverLock) {
                IsAnyDownloading = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloading);
                IsAllPause = DownloadDriverListVMs.All(u => u.Status != DownloadDriverStatus.Downloading) && DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Paused);
                // This assignment only raises the notification; the read on the next line goes
                // through the getter, which applies its stricter all-rows-finished rule.
                IsOkForInstall = DownloadDriverListVMs.Any(u => u.Status == DownloadDriverStatus.Downloaded && u.IsSelected);
                if (IsOkForInstall) {
                    var dispatcher = Application.Current?.Dispatcher;
                    // Off the UI thread, posting InvalidateRequerySuggested to the dispatcher
                    // makes WPF re-query CanExecute of commands such as InstallSelectedCommand.
                    // Nothing is posted on the UI thread, or when there is no application.
                    if (dispatcher != null && !dispatcher.CheckAccess()) dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CommandManager.InvalidateRequerySuggested));
                }
                UpdateDriverDownloadingCount();
            }
        }

        /// <summary>
        /// Maps the service's stop reason to a row status: Partial becomes Unavailable, and any
        /// reason not listed becomes Failed.
        /// </summary>
        private static DownloadDriverStatus ConvertDownloadDriverStatus(DownloadStoppedEventArgs e) {
            var dStatus = DownloadDriverStatus.Failed;
            switch (e.stoppedState) {
                case DownloadStoppedEventArgs.Status.Complete:
                    dStatus = DownloadDriverStatus.Downloaded; break;
                case DownloadStoppedEventArgs.Status.Canceled:
                    dStatus = DownloadDriverStatus.Cancelled; break;
                case DownloadStoppedEventArgs.Status.Paused:
                    dStatus = DownloadDriverStatus.Paused; break;
                case DownloadStoppedEventArgs.Status.Partial:
                    dStatus = DownloadDriverStatus.Unavailable; break;
                default:
                    dStatus = DownloadDriverStatus.Failed; break;
            }
            return dStatus;
        }

        /// <summary>
        /// A matching row that is not Paused is set to Downloading and gets a new percentage and
        /// text, and the main page count is refreshed in every case.
        /// </summary>
        private void GetDriverDownloadProgressHandler(object sender,Driver_Manager.DataReceivedEventArgs e) {
            DownloadDriverDetails dp;
            lock (_DownloadDriverLock) {
                dp = DownloadDriverListVMs.FirstOrDefault(u => u.DriverId == e.driver_ID);
            }
            lock (_locker) {
                if (dp != null && dp.Status != DownloadDriverStatus.Paused) {
                    dp.Status = DownloadDriverStatus.Downloading;
                    // Gives a whole percentage from the byte counts; for example, 1536 of 2048
                    // bytes gives 153600 / 2048 = 75.
                    var value = (e.bytesReceived * 100 / e.totalSize);
                    // update progress bar
                    dp.Progress = (int)value;
                    // The localized format is filled with the received size, rounded to two
                    // places, and the total size, rounded to one, both through ToFormattedSize.
                    var resourceLocator = new LocExtension("DriverUpdateUI:Resources:DownloadList_Progress");
                    var formatString = string.Empty;
                    resourceLocator.ResolveLocalizedValue(out formatString);
                    // update the progress bar's string
                    dp.ProgressString = string.Format(formatString,
                        e.bytesReceived.ToFormattedSize(2),
                        e.totalSize.ToFormattedSize(1));
                    IsAnyDownloading = true;
                    IsAllPause = false;
                }
                UpdateDriverDownloadingCount();
            }
        }

        #endregion

        private void UpdateDriverDownloadingCount() {
            // Queued and downloading rows both count toward the main page badge. The rows are
            // counted under Load's lock, since the progress and stop handlers call this off the UI
            // thread while Load may be rebuilding them.
            lock (_DownloadDriverLock) {
                _mainpageButtonsVM.DownloadCount = DownloadDriverListVMs.Count(u => u.Status == DownloadDriverStatus.Downloading) +
                                                    DownloadDriverListVMs.Count(u => u.Status == DownloadDriverStatus.Queued);
            }
        }

        #region NonProgressBar Status Display support

        // This is used to tell XAML if the "install" button should be visible at all.
        public Boolean DoesInstallButtonShow {
            get {
                return !_mainpageButtonsVM.IsManualSearch;
            }
        }

        #endregion
    }

    public static class Ext
    {
        private const long OneKb = 1024;
        private const long OneMb = OneKb * 1024;
        private const long OneGb = OneMb * 1024;
        private const long OneTb = OneGb * 1024;

        /// <summary>
        /// Widens the value to long and uses the long overload.
        /// </summary>
        public static string ToFormattedSize(this int value, int decimalPlaces = 0) {
            return ToFormattedSize((long)value, decimalPlaces);
        }

        /// <summary>
        /// Picks the largest unit whose rounded value is above 1 and prints it with one decimal and
        /// the localized suffix, so 1,572,864 bytes gives 1.5 MB. The test is strictly greater than
        /// 1, so 1,073,741,824 bytes rounds to exactly 1 GB, fails it and prints as 1024.0 MB.
        /// decimalPlaces only changes the rounding before that test, since the output format always
        /// shows one decimal.
        /// </summary>
        public static string ToFormattedSize(this long value, int decimalPlaces = 0) {
            var asTb = Math.Round((double)value / OneTb, decimalPlaces);
            var asGb = Math.Round((double)value / OneGb, decimalPlaces);
            var asMb = Math.Round((double)value / OneMb, decimalPlaces);
            var asKb = Math.Round((double)value / OneKb, decimalPlaces);
            if (asTb > 1) {
                return string.Format("{0:0.0}" + GetTranslatedString("DriverUpdateUI:Resources:DownloadList_TB"), asTb);
            }
            if (asGb > 1) {
                return string.Format("{0:0.0}" + GetTranslatedString("DriverUpdateUI:Resources:DownloadList_GB"), asGb);
            }
            if (asMb > 1) {
                return string.Format("{0:0.0}" + GetTranslatedString("DriverUpdateUI:Resources:DownloadList_MB"), asMb);
            }
            // Values of 1 MB or less, including 0 and negative values, fall through to kilobytes.
            return string.Format("{0:0.0}" + GetTranslatedString("DriverUpdateUI:Resources:DownloadList_KB"), asKb);
        }

        /// <summary>
        /// Resolves the resource key through LocExtension and returns the text it produces.
        /// </summary>
        private static string GetTranslatedString(string resourceString) {
            var resourceLocator = new LocExtension(resourceString);
            var formatString = string.Empty;
            resourceLocator.ResolveLocalizedValue(out formatString);
            return formatString;
        }
    }

    /// <summary>
    /// Status is the one input that sets the row's action, visibility and selection flags together.
    /// </summary>
    public class DownloadDriverDetails : NotifyPropertyChangedBase {
        public string DriverId { get; set; }
        public String Description { get; set; }
        public String Version { get; set; }
        public DateTime Date { get; set; }
        public Boolean IsSelectable { get; set; }
        public string FileName { get; set; }

        public DownloadDriverStatus Status {
            get { return _status; }
            set {
                _status = value;
                // Each case sets every action and visibility flag for the new state.
                // DoesProcessBarShow also sets DoesStatusStringShow to its opposite, so an
                // explicit DoesStatusStringShow must come after it, as in the Downloaded and
                // Queued cases. A Downloaded row is selected only if IsSelectable was set before
                // Status.
                switch (_status) {
                    case DownloadDriverStatus.Cancelled:
                        IsToCancel = false;
                        IsToResume = false;
                        IsToTry = true;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        IsSelected = false;
                        DoesCancelButtonShow = false;
                        break;
                    case DownloadDriverStatus.Downloaded:
                        IsToCancel = false;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = true;
                        DoesProcessBarShow = false;
                        DoesStatusStringShow = true;
                        IsSelected = IsSelectable? true : false;
                        DoesCancelButtonShow = false;
                        break;
                    case DownloadDriverStatus.Downloading:
                        IsToCancel = true;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = true;
                        IsSelected = false;
                        DoesCancelButtonShow = true;
                        break;
                    case DownloadDriverStatus.Queued:
                        IsToCancel = true;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = false;
						DoesStatusStringShow = true;
                        IsSelected = false;
                        DoesCancelButtonShow = true;
                        break;
                    case DownloadDriverStatus.Failed:
                    case	 DownloadDriverStatus.Timeout:
                    case	 DownloadDriverStatus.Unavailable:
                        IsToCancel = false;
                        IsToResume = false;
                        IsToTry = true;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        IsSelected = false;
                        DoesCancelButtonShow = false;
                        break;
                    
                    case DownloadDriverStatus.Paused:
                        IsToCancel = false;
                        IsToResume = true;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = true;
                        IsSelected = false;
                        DoesCancelButtonShow = true;
                        break;
                    default:
                        IsToCancel = true;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        IsSelected = false;
                        DoesCancelButtonShow = false;
                        break;
                }
                // DisplayStatus is refreshed last, from ToTranslatedString on the new status.
                DisplayStatus = _status.ToTranslatedString();
            }
        }

        private bool _doesStatusStringShow;

        public bool DoesStatusStringShow {
            get { return _doesStatusStringShow; }
            set { _doesStatusStringShow = value;
                RaisePropertyChanged("DoesStatusStringShow");
            }
        }
        private string _displayStatus;
        public string DisplayStatus {
            get { return _displayStatus; }
            set { _displayStatus = value;
                RaisePropertyChanged("DisplayStatus");
            }
        }

        private bool _doesProcessBarShow;

        public bool DoesProcessBarShow 
        {
            get { return _doesProcessBarShow; }
            set {
                _doesProcessBarShow = value;
                // Keeps the progress bar and the status text exclusive, so showing one hides the
                // other.
                DoesStatusStringShow = !value;
                RaisePropertyChanged("DoesProcessBarShow");
            }
        }

        private bool _doesCancelButtonShow;

        public bool DoesCancelButtonShow {
            get { return _doesCancelButtonShow; }
            set { _doesCancelButtonShow = value;
                RaisePropertyChanged("DoesCancelButtonShow");
            }
        }

        private bool _isToCancel;
        public bool IsToCancel {
            get { return _isToCancel; }
            set {
                _isToCancel = value;
                RaisePropertyChanged("IsToCancel");
            }
        }

        private bool _isToTry;

        public bool IsToTry {
            get { return _isToTry; }
            set { _isToTry = value; RaisePropertyChanged("IsToTry"); }
        }

        private bool _isToResume;

        public bool IsToResume {
            get { return _isToResume; }
            set { _isToResume = value; RaisePropertyChanged("IsToResume"); }
        }

        private bool _isComplete;
        public bool IsComplete {
            get { return _isComplete; }
            set { _isComplete = value; RaisePropertyChanged("IsComplete"); }
        }

        private int _progress;
        public int Progress {
            get { return _progress; }
            set {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private string _ProgressString;
        public string ProgressString {
            get { return _ProgressString; }
            set {
                _ProgressString = value;
                RaisePropertyChanged("ProgressString");
            }
        }

        private DownloadDriverStatus _status;

        private bool _isSelected;

        public bool IsSelected {
            get { return _isSelected; }
            set {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
