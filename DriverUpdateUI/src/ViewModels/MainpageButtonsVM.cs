/*
 * Holds the state behind the navigation buttons for WPF binding: which button is selected, which
 * are enabled and which are visible, plus download and install counts, the app version, an
 * environment-dependent background color and whether feedback is shown. Each Selected setter makes
 * a true value clear the other six selections, so callers pick a page by setting one flag. The
 * Allow flags change in groups through SetStatus, DisableAllButtons and the SetButton page
 * presets. Properties with backing fields raise change notification on every assignment, even when
 * the value is unchanged, while BackgroundColor and IsShowFeedback are computed from settings on
 * each read.
 */
using System;
using System.Reflection;
using IDUUDetection;

namespace DriverUpdateUI.ViewModels
{
    public class MainpageButtonsVM : NotifyPropertyChangedBase
    {
        public string IduuVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Seven selection flags; after any true assignment through a setter, only that one flag is
        /// true.
        /// </summary>
        private bool _mainSelected;
        private bool _installsSelected;
        private bool _downloadsSelected;
        private bool _findDriversSelected;
        private bool _settingsSelected;
        private bool _historySelected;
        private bool _manualSearchSelected;
        /// <summary>
        /// Enable flags for the seven buttons, kept separately from the selection flags and changed
        /// only through the methods and setters below.
        /// </summary>
        private bool _allowInstalls;
        private bool _allowDownloads;
        private bool _allowFindDrivers;
        private bool _allowSettings;
        private bool _allowMain;
        private bool _allowHistory;
        private bool _allowManualSearch;
        private bool _isManualSearch;
        private int _downloadCount;
        private int _installCount;
        private bool _DownloadsVisible;
        private bool _InstallsVisible;
        private bool _isShowUpdateIduuVisible;

        /// <summary>
        /// Each false assignment raises its own notification and clears nothing else, so afterward
        /// no button is selected.
        /// </summary>
        public void ClearAllButtonSelections()
        {
            this.MainSelected = false;
            this.InstallsSelected = false;
            this.DownloadsSelected = false;
            this.FindDriversSelected = false;
            this.SettingsSelected = false;
            this.HistorySelected = false;
            this.ManualSearchSelected = false;
        }

        public bool MainSelected
        {
            get { return _mainSelected; }
            set
            {
                _mainSelected = value;
                // Notification is raised before the other flags are cleared, so a handler for this
                // property still sees the previous selection set.
                RaisePropertyChanged("MainSelected");
                // A true value calls the other six setters with false; those raise their own
                // notifications but do not cascade further, because their clearing branch runs
                // only on true.
                if (_mainSelected == true)
                {
                    this.InstallsSelected = false;
                    this.DownloadsSelected = false;
                    this.FindDriversSelected = false;
                    this.SettingsSelected = false;
                    this.HistorySelected = false;
                    this.ManualSearchSelected = false;
                }
            }
        }

        /// <summary>
        /// Same exclusive pattern as MainSelected: a true value clears the other six flags, a false
        /// value only deselects this one.
        /// </summary>
        public bool InstallsSelected
        {
            get { return _installsSelected; }
            set
            {
                _installsSelected = value;
                RaisePropertyChanged("InstallsSelected");
                if (_installsSelected == true)
                {
                    this.MainSelected = false;
                    this.DownloadsSelected = false;
                    this.FindDriversSelected = false;
                    this.SettingsSelected = false;
                    this.HistorySelected = false;
                    this.ManualSearchSelected = false;
                }
            }
        }

        public bool DownloadsSelected
        {
            get { return _downloadsSelected; }
            set
            {
                _downloadsSelected = value;
                RaisePropertyChanged("DownloadsSelected");
                if (_downloadsSelected == true)
                {
                    this.MainSelected = false;
                    this.InstallsSelected = false;
                    this.FindDriversSelected = false;
                    this.SettingsSelected = false;
                    this.HistorySelected = false;
                    this.ManualSearchSelected = false;
                }
            }
        }

        public bool FindDriversSelected
        {
            get { return _findDriversSelected; }
            set
            {
                _findDriversSelected = value;
                RaisePropertyChanged("FindDriversSelected");
                if (_findDriversSelected == true)
                {
                    this.MainSelected = false;
                    this.InstallsSelected = false;
                    this.SettingsSelected = false;
                    this.DownloadsSelected = false;
                    this.HistorySelected = false;
                    this.ManualSearchSelected = false;
                }
            }
        }

        public bool SettingsSelected
        {
            get { return _settingsSelected; }
            set
            {
                _settingsSelected = value;
                RaisePropertyChanged("SettingsSelected");
                if (_settingsSelected == true)
                {
                    this.MainSelected = false;
                    this.DownloadsSelected = false;
                    this.InstallsSelected = false;
                    this.FindDriversSelected = false;
                    this.HistorySelected = false;
                    this.ManualSearchSelected = false;
                }
            }
        }

        public bool HistorySelected
        {
            get { return _historySelected; }
            set
            {
                _historySelected = value;
                RaisePropertyChanged("HistorySelected");
                if (_historySelected == true)
                {
                    this.InstallsSelected = false;
                    this.DownloadsSelected = false;
                    this.FindDriversSelected = false;
                    this.SettingsSelected = false;
                    this.MainSelected = false;
                    this.ManualSearchSelected = false;
                }
            }
        }

        /// <summary>
        /// Same exclusive pattern; SetButtonForManualSearchPage relies on this setter clearing
        /// FindDriversSelected.
        /// </summary>
        public bool ManualSearchSelected
        {
            get { return _manualSearchSelected; }
            set
            {
                _manualSearchSelected = value;
                RaisePropertyChanged("ManualSearchSelected");
                if (_manualSearchSelected == true)
                {
                    this.InstallsSelected = false;
                    this.DownloadsSelected = false;
                    this.FindDriversSelected = false;
                    this.SettingsSelected = false;
                    this.MainSelected = false;
                    this.HistorySelected = false;
                }
            }
        }

        /// <summary>
        /// Changed only by DisableAllButtons and the page presets here; SetStatus leaves it as it
        /// is.
        /// </summary>
        public bool AllowInstalls
        {
            get { return _allowInstalls; }
            set
            {
                _allowInstalls = value;
                RaisePropertyChanged("AllowInstalls");
            }
        }

        public bool AllowDownloads
        {
            get { return _allowDownloads; }
            set
            {
                _allowDownloads = value;
                RaisePropertyChanged("AllowDownloads");
            }
        }

        public bool AllowFindDrivers
        {
            get { return _allowFindDrivers; }
            set
            {
                _allowFindDrivers = value;
                RaisePropertyChanged("AllowFindDrivers");
            }
        }

        public bool AllowSettings
        {
            get { return _allowSettings; }
            set
            {
                _allowSettings = value;
                RaisePropertyChanged("AllowSettings");
            }
        }

        public bool AllowMain
        {
            get { return _allowMain; }
            set
            {
                _allowMain = value;
                RaisePropertyChanged("AllowMain");
            }
        }

        public bool AllowHistory
        {
            get { return _allowHistory; }
            set
            {
                _allowHistory = value;
                RaisePropertyChanged("AllowHistory");
            }
        }

        public bool AllowManualSearch
        {
            get { return _allowManualSearch; }
            set
            {
                _allowManualSearch = value;
                RaisePropertyChanged("AllowManualSearch");
            }
        }

        /// <summary>
        /// Set to true by the manual-search and home-screen presets and to false by the auto-search
        /// preset; nothing else in this class reads it.
        /// </summary>
        public bool IsManualSearch
        {
            get { return _isManualSearch; }
            set
            {
                _isManualSearch = value;
                RaisePropertyChanged("IsManualSearch");
            }
        }

        /// <summary>
        /// Plain notifying counter with no range check, so any int value, negatives included, is
        /// stored and published.
        /// </summary>
        public int DownloadCount
        {
            get { return _downloadCount; }
            set
            {
                _downloadCount = value;
                RaisePropertyChanged("DownloadCount");
            }
        }

        public int InstallCount
        {
            get { return _installCount; }
            set
            {
                _installCount = value;
                RaisePropertyChanged("InstallCount");
            }
        }

        /// <summary>
        /// Visibility is separate from the Allow enable flags: the home-screen preset hides both
        /// this button and installs, and SetButtonVisibilityAllVisible shows both.
        /// </summary>
        public bool DownloadsVisible
        {
            get { return _DownloadsVisible; }
            set
            {
                _DownloadsVisible = value;
                RaisePropertyChanged("DownloadsVisible");
            }
        }

        public bool InstallsVisible
        {
            get { return _InstallsVisible; }
            set
            {
                _InstallsVisible = value;
                RaisePropertyChanged("InstallsVisible");
            }
        }

        /// <summary>
        /// Enables or disables downloads and five other buttons together, with one exception:
        /// disabling while the downloads page is selected keeps downloads enabled. For example,
        /// with DownloadsSelected true and isEnabled false, AllowDownloads ends true and the other
        /// five end false; with isEnabled true, all six end true. AllowInstalls is not touched.
        /// </summary>
        public void SetStatus(bool isEnabled)
        {
            if (this.DownloadsSelected == true && isEnabled == false)
            {
                AllowDownloads = true;
            }
            else
            {
                AllowDownloads = isEnabled;
            }

            AllowHistory = isEnabled;
            AllowMain = isEnabled;
            AllowFindDrivers = isEnabled;
            AllowSettings = isEnabled;
            AllowManualSearch = isEnabled;
        }

        /// <summary>
        /// True only when all seven Allow flags are false; a single enabled button makes it false,
        /// including AllowInstalls, which SetStatus does not set.
        /// </summary>
        public bool IsAllButtonsDisabled()
        {
            return this.AllowDownloads == false
                && this.AllowInstalls == false
                && this.AllowHistory == false
                && this.AllowMain == false
                && this.AllowFindDrivers == false
                && this.AllowSettings == false
                && this.AllowManualSearch == false;
        }

        public void DisableAllButtons()
        {
            // The chained assignment runs the setters from right to left, AllowManualSearch first,
            // each raising its notification; selection and visibility flags are left unchanged.
            AllowDownloads = AllowInstalls = AllowHistory = AllowMain = AllowFindDrivers = AllowSettings = AllowManualSearch = false;
        }

        /// <summary>
        /// Preset for the result page: downloads and installs disabled, the other five enabled.
        /// Clearing DownloadsSelected selects nothing in its place, so if downloads was the
        /// selected page, no button is selected afterward.
        /// </summary>
        public void SetButtonForGoResultPage()
        {
            this.AllowDownloads = false;
            this.AllowInstalls = false;
            this.AllowFindDrivers = true;
            this.AllowMain = true;
            this.AllowSettings = true;
            this.AllowHistory = true;
            this.DownloadsSelected = false;
            this.AllowManualSearch = true;
        }

        /// <summary>
        /// Setting FindDriversSelected and then ManualSearchSelected to true leaves only
        /// ManualSearchSelected true, because the second setter clears the first. The settings,
        /// history, downloads and manual-search enable flags keep their previous values.
        /// </summary>
        public void SetButtonForManualSearchPage()
        {
            this.AllowMain = true;
            this.AllowInstalls = false;
            this.AllowFindDrivers = true;
            this.IsManualSearch = true;
            this.FindDriversSelected = true;
            this.ManualSearchSelected = true;
        }

        /// <summary>
        /// FindDriversSelected true clears the other six selections; no enable flag is changed.
        /// </summary>
        public void SetButtonForAutoSearchPage()
        {
            this.IsManualSearch = false;
            this.FindDriversSelected = true;
        }

        /// <summary>
        /// Selects the home button while disabling it, so the current page's button cannot be
        /// pressed again. Settings, find drivers, history and manual search stay enabled, and
        /// downloads and installs are hidden without their Allow flags being changed.
        /// </summary>
        public void SetButtonVisibilityForHomeScreen()
        {
            this.MainSelected = true;
            this.AllowMain = false;
            this.AllowSettings = true;
            this.AllowFindDrivers = true;
            this.AllowHistory = true;
            this.IsManualSearch = true;
            this.AllowManualSearch = true;
            this.DownloadsVisible = false;
            this.InstallsVisible = false;
        }

        public void SetButtonVisibilityAllVisible()
        {
            this.DownloadsVisible = true;
            this.InstallsVisible = true;
        }

        /// <summary>
        /// Returns the IduuVersion field and raises no notification of its own.
        /// </summary>
        public string Version
        {
            get { return IduuVersion; }
        }

        public string BackgroundColor
        {
            get
            {
                // Recomputed on every read from the ApiUrl setting: a case-insensitive match of
                // "tst" or "dev" anywhere in the URL returns the first color, and any other URL
                // returns the second. For example, a URL containing "DEV" matches, and so does one
                // where those letters sit inside a longer word. No notification is raised when the
                // setting changes.
                string url = Properties.Settings.Default.ApiUrl;
                if ((url.IndexOf("tst", StringComparison.OrdinalIgnoreCase) != -1) 
                    || (url.IndexOf("dev", StringComparison.OrdinalIgnoreCase) != -1))
                    return "#F3D54E";
                return "#0071C5";
            }
        }

        /// <summary>
        /// Auto-property with no change notification, unlike the visibility flag below; nothing in
        /// this class links the two.
        /// </summary>
        public bool IsIduuUpdateAvailable
        {
            get;
            set;
        }

        public bool IsShowUpdateIduuVisible
        {
            get
            {
                return _isShowUpdateIduuVisible;
            }
            set
            {
                _isShowUpdateIduuVisible = value;
                RaisePropertyChanged("IsShowUpdateIduuVisible");
            }
        } 

        /// <summary>
        /// True only when the Language setting equals "en", ignoring case; a value such as "en-US"
        /// gives false, because this is whole-string equality and not a prefix test.
        /// </summary>
        public bool IsShowFeedback
        {
            get
            {
                if (Properties.Settings.Default.Language.Equals("en", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// IsShowFeedback is computed, so after the Language setting changes a caller must call
        /// this for bindings to read the new value.
        /// </summary>
        public void IsShowFeedbackChanged()
        {
            RaisePropertyChanged("IsShowFeedback");
        }
    }
}
