/*
 * Keeps the list of queued driver installs shown on the main page and drives them through the
 * install service. The constructor subscribes to the service's start and completion events, fills
 * the list from the service's install queue and at once starts installing every flagged row. A
 * row's Status moves from Queued to Installing to Installed, Failed, AwaitingReboot or Canceled as
 * events arrive. After each change, the number of queued and installing rows is pushed to
 * MainpageButtonsVM and saved as a pending-installs setting. The main page buttons stay disabled
 * while any row is queued or installing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using DriverUpdateUI.repository;
using DriverUpdateUI.Properties;
using Driver_Manager;
using System.Threading.Tasks;

namespace DriverUpdateUI.ViewModels
{
    public class InstallDriverListVM : NotifyPropertyChangedBase
    {
        private readonly IDriverDownloadInstallService _driversDownloadService;
        private readonly MainpageButtonsVM _mainpageButtonsVm;
        private bool _rebootRequired;
        private RelayCommand _installSelectedCommand;
        private RelayCommand _rebootMachineCommand;
        private RelayCommand _cancelPendingCommand;
        private RelayCommand _cancelItemInstallCommand;
        private bool _allowInstall;
        private bool _installRunning;
        public InstallDriverListVM(IDriverDownloadInstallService driversDownloadService,MainpageButtonsVM mainpageButtonsVm)
        {
            _driversDownloadService = driversDownloadService;
            _mainpageButtonsVm = mainpageButtonsVm;
            InstallDriverListVMs = new ObservableCollection<InstallDriverDetails>();
            // Subscribing before AddInstallQueueDrivers runs means the rows added there get their
            // PropertyChanged handler attached.
            InstallDriverListVMs.CollectionChanged += InstallDriversCollectionChanged;

            driversDownloadService.InstallStartedEvent += DriversDownloadServiceInstallStartedEvent;
            driversDownloadService.InstallCompletedEvent += DriversDownloadServiceInstallCompletedEvent;


            // The net effect of these three calls is AllowInstall false until the install task's
            // continuation sets it back to true.
            AllowInstall = true;
            AddInstallQueueDrivers();
            InstallDrivers();
        }

        private void InstallDriversCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Either item list is null when the change carries no items of that kind, for example
            // on a reset.
            if (e.NewItems != null)
                foreach (var newItem in e.NewItems)
                {
                    ((InstallDriverDetails)newItem).PropertyChanged += InstallDriverDetailsVMPropertyChanged;
                }

            if (e.OldItems != null)
                foreach (var oldItem in e.OldItems)
                {
                    ((InstallDriverDetails)oldItem).PropertyChanged -= InstallDriverDetailsVMPropertyChanged;
                }
        }

        private void InstallDriverDetailsVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstallFlag")
            {
            }
        }

        /// <summary>
        /// This only ever disables the buttons; they are enabled again in the completion handler
        /// once nothing is queued or installing.
        /// </summary>
        private void DisableAllButtonsWhenInstalling()
        {
            //When Dowloads are active we disable all other options
            if (InstallDriverListVMs.Any(x => x.Status == InstallDriverStatus.Installing || x.Status == InstallDriverStatus.Queued))
                _mainpageButtonsVm.SetStatus(false);
        }

        void DriversDownloadServiceInstallCompletedEvent(object sender, InstallCompletedEventArgs e)
        {
            // Events for a DriverId not in the list are ignored. SingleOrDefault throws if two
            // rows share the same DriverId.
            var d = InstallDriverListVMs.SingleOrDefault(x => x.DriverId == e.driver_ID);
            if (d != null)
                switch (e.stoppedState)
                {
                    case InstallCompletedEventArgs.Status.Success:
                        d.Status = InstallDriverStatus.Installed;
                        break;

                    case InstallCompletedEventArgs.Status.Failed:
                        d.Status = InstallDriverStatus.Failed;
                        break;

                    case InstallCompletedEventArgs.Status.AwaitingReboot:
                        d.Status = InstallDriverStatus.AwaitingReboot;
                        break;

                    case InstallCompletedEventArgs.Status.Canceled:
                        d.Status = InstallDriverStatus.Canceled;
                        // A canceled row can no longer be canceled. The start handler clears
                        // CanCancel for rows that begin installing.
                        d.CanCancel = false;
                        break;
                    // Other stop states leave the row unchanged, but the buttons and the count
                    // below are still re-evaluated.
                    default:
                        break;
                }

            //UI should not allow user to install queued and installing drivers
            if (InstallDriverListVMs.All(x => x.Status != InstallDriverStatus.Installing && (x.Status != InstallDriverStatus.Queued)))
            {
                //Re-Enable buttons since thr is no downloads or installs in progress currently
                _mainpageButtonsVm.SetStatus(true);
            }

            UpdateDriverInstallingCount();
        }
     
        private void DriversDownloadServiceInstallStartedEvent(object sender, InstallStartedEventArgs e)
        {
            // Starting an install makes the row non-cancelable. The count is updated only when the
            // row exists.
            var d = InstallDriverListVMs.SingleOrDefault(x => x.DriverId == e.driver_ID);
            if (d != null)
            {
                d.Status = InstallDriverStatus.Installing;
                d.CanCancel = false;

                UpdateDriverInstallingCount();
            }
        }


        /// <summary>
        /// Each queued driver becomes a row that starts checked, enabled and cancelable. Its
        /// initial status is looked up by the driver's File_Url, passed as the lookup's driverId
        /// argument.
        /// </summary>
        public void AddInstallQueueDrivers()
        {
            //Refrest the list with install queue drivers
            _driversDownloadService.LoadInstallQueueDrivers();

            foreach (var driver in _driversDownloadService.GetInstallQueueDrivers())
            {
                var d = new InstallDriverDetails
                {
                    Date = driver.Release_Date,
                    Description = driver.Driver_Name,
                    Version = driver.Version,
                    Status = GetInstallDriverStatus(driver.File_Url),
                    DriverId = driver.Id,
                    IsCheckboxEnabled = true,
                    InstallFlag = true,
                    CanCancel = true
                };
                InstallDriverListVMs.Add(d);
            }

            // An empty queue leaves AllowInstall false, so the install option stays off.
            AllowInstall = InstallDriverListVMs.Count > 0;
            InstallRunning = false;
        }

        public InstallDriverStatus GetInstallDriverStatus(string driverId)
        {
            return _driversDownloadService.GetInstallDriverStatus(driverId);
        }
        /// <summary>
        /// Flagged rows are marked Queued on the calling thread, and the blocking service call runs
        /// in a task. For example, with three rows of which two are flagged, both flagged rows
        /// become Queued, the count becomes 2 and the buttons are disabled before the task starts.
        /// </summary>
        public void InstallDrivers()
        {
            AllowInstall = false;


            var driversToInstall = InstallDriverListVMs.Where(x => x.InstallFlag).ToList();
            foreach (var driver in driversToInstall)
            {
                driver.Status = InstallDriverStatus.Queued;
            }


            // driverIds is a deferred query over the already materialized driversToInstall list,
            // so the IDs are taken from that fixed set when the task calls ToList.
            var driverIds = driversToInstall.Select(x => x.DriverId);
            DisableAllButtonsWhenInstalling();
            UpdateDriverInstallingCount();
            Task.Factory.StartNew(() =>
            {
                AllowInstall = false; InstallRunning = true;

                _driversDownloadService.InstallDrivers(driverIds.ToList());
            })
                .ContinueWith(x =>
                {
                    // The continuation has no condition, so it runs whether the install call
                    // finished normally or threw.
                    AllowInstall = true;
                    InstallRunning = false;
                    // When the install call threw, the drivers it left unfinished are reported as a
                    // failed install event reports them, which also frees the buttons and the count.
                    foreach (var driver in driversToInstall.Where(driver => x.IsFaulted && (driver.Status == InstallDriverStatus.Queued || driver.Status == InstallDriverStatus.Installing)))
                    {
                        DriversDownloadServiceInstallCompletedEvent(this, new InstallCompletedEventArgs(driver.DriverId, InstallCompletedEventArgs.Status.Failed));
                    }
                    // Installed rows are unchecked so a later InstallSelectedCommand does not
                    // queue them again.
                    foreach (var driver in InstallDriverListVMs.Where(driver => driver.Status == InstallDriverStatus.Installed))
                    {
                        driver.InstallFlag = false;
                    }

                    RebootRequired = InstallDriverListVMs.Any(driver => driver.Status == InstallDriverStatus.AwaitingReboot);
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        public bool RebootRequired
        {
            get { return _rebootRequired; }
            set
            {
                _rebootRequired = value;
                RaisePropertyChanged("RebootRequired");
            }
        }

        private void RebootMachine()
        {
            // Restarts Windows immediately, with a zero-second delay.
            Process.Start("shutdown.exe", "-r -t 0");
        }

        public ICommand InstallSelectedCommand
        {
            get
            {
                // The command is always executable and reruns the install for whatever rows are
                // currently flagged.
                return _installSelectedCommand ?? (_installSelectedCommand = new RelayCommand(param => { InstallDrivers(); }, param => true));
            }
        }

        public ICommand RebootMachineCommand
        {
            get { return _rebootMachineCommand ?? (_rebootMachineCommand = new RelayCommand(param => RebootMachine())); }
        }

        public ICommand CancelPendingCommand
        {
            // Cancellation results come back through the service's completion events as Canceled.
            get { return _cancelPendingCommand ?? (_cancelPendingCommand = new RelayCommand(param => _driversDownloadService.CancelPendingInstalls())); }
        }

        public ICommand CancelItemInstallCommand
        {
            get
            {
                // The command parameter must be a driver ID string; any other non-null type makes
                // the cast throw.
                return _cancelItemInstallCommand ??
                       (_cancelItemInstallCommand = new RelayCommand(param => _driversDownloadService.CancelDriverInstall((string)param)));
            }
        }

        public bool AllowInstall
        {
            get { return _allowInstall; }
            set
            {
                _allowInstall = value;
                RaisePropertyChanged("AllowInstall");
            }
        }
        public bool InstallRunning
        {
            get { return _installRunning; }
            set
            {
                _installRunning = value;
                RaisePropertyChanged("InstallRunning");
            }
        }
        /// <summary>
        /// The count is installing rows plus queued rows. For example, 1 installing and 2 queued
        /// gives 3, which stores "Yes". When both are 0, the count is 0 and "No" is stored. A new
        /// SettingsRepository is created for each write.
        /// </summary>
        private void UpdateDriverInstallingCount()
        {
            _mainpageButtonsVm.InstallCount = InstallDriverListVMs.Count(u => u.Status == InstallDriverStatus.Installing);
            _mainpageButtonsVm.InstallCount += InstallDriverListVMs.Count(u => u.Status == InstallDriverStatus.Queued);

            if (_mainpageButtonsVm.InstallCount > 0)
            {
                //there is an install pending from a previous session that the user did not complete
                var settings = new SettingsRepository(new DriverManager());
                settings.IsInstallsPending = "Yes";
            }
            else
            {
                var settings = new SettingsRepository(new DriverManager());
                settings.IsInstallsPending = "No";
            }
        }
         public ObservableCollection<InstallDriverDetails> InstallDriverListVMs { get; set; }
    }
    /// <summary>
    /// One row of the install list. DriverId, Description, Version and Date are plain properties;
    /// the rest raise PropertyChanged when set.
    /// </summary>
    public class InstallDriverDetails : NotifyPropertyChangedBase
    {
        public string DriverId { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public DateTime Date { get; set; }
        private InstallDriverStatus _status;
        private bool _isEnabled;
        private string _displayStatus;
        private bool _installFlag;
        private bool _canCancel;

        public InstallDriverStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // DisplayStatus is refreshed from the new status's translated text before the
                // Status notification is raised.
                DisplayStatus = _status.ToTranslatedString();
                RaisePropertyChanged("Status");
            }
        }
        
        public bool IsCheckboxEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsCheckboxEnabled");
            }
        }
        public string DisplayStatus
        {
            get { return _displayStatus; }
            set
            {
                _displayStatus = value;
                RaisePropertyChanged("DisplayStatus");
            }
        }
        public bool InstallFlag
        {
            get { return _installFlag; }
            set
            {
                _installFlag = value;
                RaisePropertyChanged("InstallFlag");
            }
        }
        public bool CanCancel
        {
            get { return _canCancel; }
            set
            {
                _canCancel = value;
                RaisePropertyChanged("CanCancel");
            }
        }
    }
}
