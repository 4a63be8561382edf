/*
 * Hosts the program's main window. It builds one driver manager, the settings and the services
 * once, then swaps screens into MainContent in answer to routed commands, while the shared
 * MainpageButtonsVM tracks which navigation buttons are selected and enabled. At startup it checks
 * for a newer Iduu version, picks either the update screen or home, and hides the splash screen
 * after the configured delay. Automatic and manual searches both pass through a busy indicator and
 * end on the available-drivers screen, or back at home if they fail. Download and install screens
 * are cached between visits and rebuilt after a new search. The install-pending setting carries a
 * prompt across restarts so a reopened window can offer a fresh search.
 */
namespace DriverUpdateUI
{
    using Driver_Manager;
    using DriverUpdateUI.repository;
    using DriverUpdateUI.ViewModels;
    using IDUUDetection;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using DriverUpdateUI.Properties;
    using System.Windows.Threading;
    using System.Diagnostics.CodeAnalysis;

    ///
    /// <summary>Interaction logic for MainWindow.xaml</summary>
    ///
    public partial class MainWindow
    {

        /// <summary>
        /// Used only for the splash-screen delay. The constructor starts it when SplashScreenDelay
        /// is positive, and end_SplashScreen stops it on its first tick.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private readonly SettingsRepository _settings;

        private readonly SearchService _searchService;
        /// <summary>
        /// One instance, shared by the settings repository and every service built in the
        /// constructor.
        /// </summary>
        private readonly DriverManager _driverManager;
        private readonly IAvailableDriversService _availableDriversService;
        private readonly IDriverDownloadInstallService _driverDownloadInstallService;
        /// <summary>
        /// The last search-results screen. Only GoToSearchResults sets it and ShowAvailableDrivers
        /// shows it again, so it stays null until a search completes.
        /// </summary>
        private AvailableDriversScreen _currentAvailableDrivers;
        /// <summary>
        /// Reused across visits until newSearchPerformed forces ShowDownloads to build a new one.
        /// </summary>
        private DownloadScreen _currentDownloadScreen;
        /// <summary>
        /// Cleared whenever the download screen is rebuilt. Whether it exists decides which closing
        /// prompt applies in OnClose and Window_Closing.
        /// </summary>
        private InstallScreen _currentInstallScreen;
        /// <summary>
        /// Both search paths set this and ShowDownloads clears it, so the download screen is
        /// rebuilt once per new search.
        /// </summary>
        private bool newSearchPerformed = false;
        /// <summary>
        /// The window's DataContext. The same instance is handed to the child view models built
        /// below, so they all share one button state.
        /// </summary>
        private readonly MainpageButtonsVM _mainpageButtonsVm;
        /// <summary>
        /// Built once in the constructor and reused by every download screen. Its GoToInstalls
        /// callback lets it move the window to the install screen.
        /// </summary>
        private DownloadManagerVM _downloadMangerVm;
        /// <summary>
        /// May be null, in which case no update is offered.
        /// </summary>
        private readonly IduuVersionDetails _versionDetails;

        ///
        /// <summary>MainWindow</summary>
        ///
        public MainWindow()
        {
            InitializeComponent();
            CustomizeCloseFunction();
            ApplySkinFromMenuItem();
            Journal.Initialize(Settings.Default.LogDirectory, "session", "debugFile.log");

            _mainpageButtonsVm = new MainpageButtonsVM
            {
                MainSelected = false,
                AllowSettings = true,
                AllowDownloads = false,
                AllowInstalls = false,
                AllowFindDrivers = true,
                AllowMain = true,
                AllowHistory = true,
                IsManualSearch = true,
                AllowManualSearch = true
            };

            _driverManager = new DriverManager();
            // The settings repository pushes the stored settings into the driver manager before
            // the version and OS queries that follow.
            _settings = new SettingsRepository(_driverManager);
            _settings.UpdateDriverManagerSettings();
            _versionDetails = _driverManager.GetLatestIduuDetails();
            _driverManager.GetOsDetails();
            // The running version comes from the view model's IduuVersion string. The Version
            // constructor throws if that string is not a valid version.
            var currVersion = new Version(_mainpageButtonsVm.IduuVersion);
            // Only a strictly newer published version counts as an update. For example, 2.1
            // against a running 2.0 compares above zero and shows the update screen, while an
            // equal version shows home.
            if (_versionDetails != null && _versionDetails.VersionNumber.CompareTo(currVersion) > 0)
            {
                _mainpageButtonsVm.IsIduuUpdateAvailable = true;
                // The update screen disables all buttons. Because of that, the pending-install
                // prompt for this case is raised in ShowMain rather than after the splash.
                ShowUpdateIduu(null, null);
            }
            else
            {
                _mainpageButtonsVm.IsIduuUpdateAvailable = false;
                ShowMain(null, null);
            }
            // DataContext is set after the first screen is chosen, so the choices above only
            // change view-model properties, which the bindings pick up once the context is set.
            DataContext = _mainpageButtonsVm;
            _availableDriversService = new AvailableDriversService(_driverManager);
            _driverDownloadInstallService = new DriverDownloadInstallService(_driverManager);
            _searchService = new SearchService(_driverManager);
            // GoToInstalls goes through the dispatcher, so the download manager may call it from
            // any thread.
            _downloadMangerVm = new DownloadManagerVM(_availableDriversService,
                _driverDownloadInstallService, _mainpageButtonsVm, GoToInstalls);

            // A delay of zero or less hides the splash at once. A delay of 3 shows the splash for
            // three seconds, until a single timer tick.
            var delay = Settings.Default.SplashScreenDelay;
            if (delay > 0)
            {
                timer.Interval = TimeSpan.FromSeconds(delay);
                timer.Tick += new EventHandler(end_SplashScreen);
                timer.Start();
            }
            else
            {
                end_SplashScreen(null, null);
            }
        }

        /// <summary>
        /// Reveals the header and content and stops the timer so the tick acts only once. When no
        /// update is offered, it asks whether to search again if the last session closed with
        /// installs pending.
        /// </summary>
        private void end_SplashScreen(object sender, EventArgs e)
        {
            HeaderBar.Visibility = Visibility.Visible;
            MainContent.Visibility = Visibility.Visible;
            SplashScreen.Visibility = Visibility.Collapsed;
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
            if(!_mainpageButtonsVm.IsIduuUpdateAvailable)
            {
                // IsInstallsPending is stored as text. "Yes" or "True", in any letter case, mean
                // pending; any other value does not.
                if (_settings.IsInstallsPending.Equals("Yes", StringComparison.OrdinalIgnoreCase) || _settings.IsInstallsPending.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    IduuReopened();
                }
            }
        }

        ///
        /// <summary>CustomizeCloseFunction</summary>
        ///
        private void CustomizeCloseFunction()
        {
            // Subscribes to the Closing event of Application.Current.MainWindow rather than of
            // this instance, so OnClose follows whichever window the application treats as its
            // main window.
            Application.Current.MainWindow.Closing += OnClose;
        }

        ///
        /// <summary>GetLocalizedString</summary>
        /// <param name="key">resource key</param>
        /// <returns>localized string</returns>
        ///
        public string GetLocalizedString(string key)
        {
            var result = string.Empty;
            // Resolves the key immediately, outside any binding, so callers get a plain string for
            // message boxes and links.
            var header = new WPFLocalizeExtension.Extensions.LocExtension(key);
            header.ResolveLocalizedValue(out result);
            return result;
        }

        ///
        /// <summary>Apply Default Skin from the program.</summary>
        ///
        private void ApplySkinFromMenuItem()
        {
            // A relative path to a skin dictionary. If Application.Current is not this program's
            // App type, no skin is applied.
            Uri ApplSkinSource = new Uri("./Resources/Skins/AppSkin.xaml", UriKind.Relative);
            var app = Application.Current as App;
            if (app != null)
            {
                app.ApplySkin(ApplSkinSource);
            }
        }

        ///
        /// <summary>ShowSettings</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowSettings(object sender, ExecutedRoutedEventArgs e)
        {
            // While settings is already selected, repeated calls leave the open settings screen in
            // place instead of replacing it.
            if (!_mainpageButtonsVm.SettingsSelected)
            {
                _mainpageButtonsVm.SettingsSelected = true;
                _mainpageButtonsVm.AllowMain = true;
                // A new ProgramSettingsVM is built on each visit from the shared settings
                // repository.
                var vm = new ProgramSettingsVM(_settings, _mainpageButtonsVm, new DirectorySelector());
                var settingsScreen = new SettingsScreen
                {
                    DataContext = vm
                };
                MainContent.Content = settingsScreen;
            }
        }

        /// <summary>
        /// Shows the update screen for the latest version details, hides the update shortcut and
        /// disables every button. Clearing MainSelected lets ShowMain build home again later.
        /// </summary>
        private void ShowUpdateIduu(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = new IduuUpdateVM(_versionDetails);
            var iduuUpdateScreen = new IduuUpdateScreen
            {
                DataContext = vm
            };
            MainContent.Content = iduuUpdateScreen;
            _mainpageButtonsVm.MainSelected = false;
            _mainpageButtonsVm.IsShowUpdateIduuVisible = false;
            _mainpageButtonsVm.DisableAllButtons();
        }

        ///
        /// <summary>ShowMain</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowMain(object sender, ExecutedRoutedEventArgs e)
        {
            if (!_mainpageButtonsVm.MainSelected)
            {
                // ShowUpdateIduu hid the update shortcut, so home shows it again whenever an
                // update exists.
                _mainpageButtonsVm.SetButtonVisibilityForHomeScreen();
                if (_mainpageButtonsVm.IsIduuUpdateAvailable)
                {
                    _mainpageButtonsVm.IsShowUpdateIduuVisible = true;
                }
                var homeScreen = new HomeScreen();
                MainContent.Content = homeScreen;

                // With an update available, end_SplashScreen skips the pending-install prompt, so
                // it is asked here instead. IduuReopened then resets the flag to "No", which keeps
                // later visits home from asking again.
                if (_mainpageButtonsVm.IsIduuUpdateAvailable)
                {
                    if (_settings.IsInstallsPending.Equals("Yes", StringComparison.OrdinalIgnoreCase) || _settings.IsInstallsPending.Equals("True", StringComparison.OrdinalIgnoreCase))
                    {
                        IduuReopened();
                    }
                }
            }
        }

        ///
        /// <summary>ShowDownloads</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowDownloads(object sender, ExecutedRoutedEventArgs e)
        {
            if (!_mainpageButtonsVm.DownloadsSelected)
            {
                _mainpageButtonsVm.DownloadsSelected = true;
                // After a new search the download screen is rebuilt and the install screen
                // dropped, so both reflect the new results.
                if (_currentDownloadScreen == null || newSearchPerformed)
                {
                    _currentDownloadScreen = new DownloadScreen { DataContext = _downloadMangerVm };
                    newSearchPerformed = false;
                    _currentInstallScreen = null;
                }
                // Runs on every visit, even with a cached screen, and passes the product currently
                // selected in the search service.
                _downloadMangerVm.Load(_searchService.CurrentlySelectedProduct);

                MainContent.Content = _currentDownloadScreen;
            }
        }

        ///
        /// <summary>ShowInstalls</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowInstalls(object sender, ExecutedRoutedEventArgs e)
        {
            if (!_mainpageButtonsVm.InstallsSelected)
            {
                _mainpageButtonsVm.InstallsSelected = true;
                // The install screen and its InstallManagerVM are built once per search. Later
                // visits keep its state until ShowDownloads clears it.
                if (_currentInstallScreen == null)
                {
                    _currentInstallScreen = new InstallScreen { DataContext = new InstallManagerVM(_searchService.CurrentlySelectedProduct,
                        _driverDownloadInstallService, _mainpageButtonsVm) };
                }
                MainContent.Content = _currentInstallScreen;
            }
        }

        private void GoToInstalls()
        {
            // AllowInstalls is checked when the action runs on the UI thread, not when it is
            // queued.
            Action action = () =>
            {
                if (_mainpageButtonsVm.AllowInstalls)
                {
                    ShowInstalls(null, null);
                }
            };
            // BeginInvoke queues the switch to the UI thread, so this returns without waiting for
            // it.
            Dispatcher.BeginInvoke(action);
        }

        ///
        /// <summary>ShowHistory</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowDownloadHistory(object sender, ExecutedRoutedEventArgs e)
        {
            if (!_mainpageButtonsVm.HistorySelected)
            {
                // A new history view model and service are created on every visit, so the list is
                // read afresh.
                _mainpageButtonsVm.HistorySelected = true;
                _mainpageButtonsVm.AllowMain = true;
                var historyScreen = new DownloadHistoryScreen
                {
                    DataContext = new DownloadHistoryVM(new DownloadHistoryService(_driverManager))
                };
                MainContent.Content = historyScreen;
            }
        }

        ///
        /// <summary>AutomaticSearch</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void AutomaticSearch(object sender, ExecutedRoutedEventArgs e)
        {
            // The API check comes before anything changes. If the service is unreachable, only the
            // connection dialog appears and the current screen stays.
            if (_driverManager.IsApiAvailable())
            {
                _mainpageButtonsVm.SetButtonVisibilityAllVisible();
                _mainpageButtonsVm.FindDriversSelected = true;
                // Marks the cached download screen as stale for ShowDownloads.
                newSearchPerformed = true;
                ShowBusy();
                // The search runs on a pool thread, and the continuation returns to the UI
                // context. This requires a call from the UI thread. A search that threw leaves the
                // busy indicator through ShowSearchFailed.
                Task.Factory.StartNew(() => _searchService.AutomaticSearch())
                    .ContinueWith(result =>
                    {
                        if (result.IsFaulted)
                        {
                            ShowSearchFailed();
                        }
                        else
                        {
                            GoToSearchResults(result.Result);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                // Runs right after the task is queued, before the search finishes. The
                // continuation later sets the result-page buttons through GoToSearchResults.
                _mainpageButtonsVm.SetButtonForAutoSearchPage();
            }
            else
            {
                ShowConnectionIssueDialog();
            }
        }

        /// <summary>
        /// Disables all buttons and centers a busy indicator. ManualSearchVM also receives it, so
        /// manual searches show the same wait state.
        /// </summary>
        private void ShowBusy()
        {
            _mainpageButtonsVm.DisableAllButtons();
            var busy = new BusyIndicator();
            MainContent.Content = busy;
            MainContent.HorizontalAlignment = HorizontalAlignment.Center;
        }

        ///
        /// <summary>ShowManualSearch</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowManualSearch(object sender, ExecutedRoutedEventArgs e)
        {
            if (_driverManager.IsApiAvailable())
            {
                _mainpageButtonsVm.SetButtonVisibilityAllVisible();
                // The search itself is started from the manual screen's view model, not here.
                _mainpageButtonsVm.ManualSearchSelected = true;
                newSearchPerformed = true;
                // The view model gets ShowBusy, GoToSearchResults and ShowSearchFailed, so a manual
                // search ends on the same pages as an automatic one.
                var manualScreen = new ManualSelectionScreen { DataContext = new ManualSearchVM(_searchService, ShowBusy, GoToSearchResults, ShowSearchFailed) };
                MainContent.Content = manualScreen;
                // Left alignment undoes the centering that ShowBusy applies.
                MainContent.HorizontalAlignment = HorizontalAlignment.Left;
                _mainpageButtonsVm.SetButtonForManualSearchPage();
            }
            else
            {
                ShowConnectionIssueDialog();
            }
        }

        ///
        /// <summary>ShowHelp</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the localized FAQ address through Process.Start. The privacy, news, feedback
            // and support handlers follow the same pattern with other resource keys.
            Process.Start(new ProcessStartInfo(GetLocalizedString("DriverUpdateUI:Resources:Common_FAQ_URL")));
        }

        ///
        /// <summary>ShowPrivacyPolicy</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowPrivacyPolicy(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(GetLocalizedString("DriverUpdateUI:Resources:Common_Privacy_Notice_URL")));
        }

        ///
        /// <summary>ShowNews</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowNews(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(GetLocalizedString("DriverUpdateUI:Resources:Common_RssViewMessagesUrl")));
        }

        ///
        /// <summary>ShowConnectionIssueDialog</summary>
        ///
        private void ShowConnectionIssueDialog()
        {
            // Modal and blocking. It is used when the API is unreachable before a search and,
            // through ShowSearchFailed, when a search throws.
            MessageBox.Show(GetLocalizedString("DriverUpdateUI:Resources:Common_NoInternetConnection"),
                    GetLocalizedString("DriverUpdateUI:Resources:Common_NoInternetConnectionCaption"), MessageBoxButton.OK);
        }

        ///
        /// <summary>ShowSearchFailed</summary>
        ///
        private void ShowSearchFailed()
        {
            // A search that threw (e.g. the connection dropped) shows the connection dialog and
            // leaves the busy indicator for the home screen, which enables the buttons again.
            ShowConnectionIssueDialog();
            ShowMain(null, null);
        }

        ///
        /// <summary>ShowFeedback</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowFeedback(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(GetLocalizedString("DriverUpdateUI:Resources:Common_Feedback_URL")));
        }

        ///
        /// <summary>ShowOEMSupportPage</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowOEMSupportPage(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(GetLocalizedString("DriverUpdateUI:Resources:AvailableDrivers_Generic_Notice_Url")));
        }

        ///
        /// <summary>GoToSearchResults</summary>
        /// <param name="results">search results</param>
        ///
        private void GoToSearchResults(SearchResult results)
        {
            // Clears the selections, then replaces any earlier results screen with one built on a
            // new AvailableDriversVM that uses the saved download directory.
            _mainpageButtonsVm.ClearAllButtonSelections();
            var vm = new AvailableDriversVM(results, _settings.DownloadDirectory,
                                            _availableDriversService, new DirectorySelector(), _mainpageButtonsVm);
            _currentAvailableDrivers = new AvailableDriversScreen()
            {
                DataContext = vm
            };

            MainContent.Content = _currentAvailableDrivers;
            MainContent.HorizontalAlignment = HorizontalAlignment.Left;
            _mainpageButtonsVm.SetButtonForGoResultPage();
            // An empty result still shows the results screen, followed by a modal notice owned by
            // this window.
            if (results.Drivers.Count < 1)
            {
                MessageBox.Show(this,
                                 GetLocalizedString("DriverUpdateUI:Resources:AvailableDriversList_NoDriversDetected"),
                                 GetLocalizedString("DriverUpdateUI:Resources:HeaderBar_Intel"),
                                 MessageBoxButton.OK);
            }
        }

        ///
        /// <summary>SearchComponents</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void SearchComponents(object sender, ExecutedRoutedEventArgs e)
        {
            // This address comes from the settings repository, not from the localized resources.
            Process.Start(_settings.IntelComponentsUrl);
        }

        ///
        /// <summary>ShowAvailableDrivers</summary>
        /// <param name="sender">object</param>
        /// <param name="e">ExecutedRoutedEventArgs</param>
        ///
        private void ShowAvailableDrivers(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows the cached results again only if a search has completed and find-drivers is
            // not the selected button; otherwise nothing happens.
            if (_currentAvailableDrivers != null && !_mainpageButtonsVm.FindDriversSelected)
            {
                MainContent.Content = _currentAvailableDrivers;
                MainContent.HorizontalAlignment = HorizontalAlignment.Left;
                _mainpageButtonsVm.SetButtonForGoResultPage();
            }
        }

        ///
        /// <summary>OnClose</summary>
        /// <param name="sender">object</param>
        /// <param name="e">CancelEventArgs</param>
        ///
        private void OnClose(object sender, CancelEventArgs e)
        {
            // Warns while downloads are counted, or while installs are counted with no install
            // screen. With an install screen, the install case belongs to Window_Closing. Yes lets
            // the close proceed and No cancels it.
            if ((_mainpageButtonsVm.DownloadCount > 0) || (_mainpageButtonsVm.InstallCount > 0 && _currentInstallScreen == null))
            {
                if (MessageBox.Show(GetLocalizedString("DriverUpdateUI:Resources:Common_ExitWarningMessage"),
                                    GetLocalizedString("DriverUpdateUI:Resources:Common_ExitWarningCaption"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
            // Applies when installs are counted and an install screen exists. If the flag is not
            // already "True", the user is asked: Yes stores "Yes", No stores "No", and Cancel or
            // dismissing the box cancels the close.
            if ((_mainpageButtonsVm.InstallCount > 0 && _currentInstallScreen != null))
            {
                if (!_settings.IsInstallsPending.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxResult choice = MessageBox.Show(GetLocalizedString("Common_WindowClosingMessage"),
                                                   GetLocalizedString("DriverUpdateUI:Resources:Common_ExitWarningCaption"),
                                                    MessageBoxButton.YesNoCancel,
                                                    MessageBoxImage.Question);
                    switch (choice)
                    {
                        case MessageBoxResult.Yes:
                            _settings.IsInstallsPending = "Yes";
                            break;
                        case MessageBoxResult.No:
                            _settings.IsInstallsPending = "No";
                            break;
                        default:
                            e.Cancel = true;
                            break;
                    }
                }
            }
            else
            {
                // In every other case the flag becomes "No" unless it is "True". A stored "Yes" or
                // "True" makes the next start prompt through IduuReopened.
                if (!_settings.IsInstallsPending.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    _settings.IsInstallsPending = "No";
                }
            }
        }

        /// <summary>
        /// Offers an automatic search after a session that ended with installs pending. The flag is
        /// reset to "No" whatever the answer, so the prompt appears once per pending state.
        /// </summary>
        private void IduuReopened()
        {
            if (MessageBox.Show(GetLocalizedString("Common_IduuReopenedMessage"),
                                   GetLocalizedString("DriverUpdateUI:Resources:Common_ExitWarningCaption"),
                                   MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                AutomaticSearch(null, null);
            }
            _settings.IsInstallsPending = "No";
        }
    }

    /// <summary>
    /// Static routed commands owned by MainWindow. Each one uses the same string for its text and
    /// its name.
    /// </summary>
    public static class Command
    {
        public static readonly RoutedUICommand ShowMain = new RoutedUICommand("Show Main", "Show Main", typeof(MainWindow));
        public static readonly RoutedUICommand ShowDownloads = new RoutedUICommand("Show Downloads", "Show Downloads", typeof(MainWindow));
        public static readonly RoutedUICommand ShowInstalls = new RoutedUICommand("Show Installs", "Show Installs", typeof(MainWindow));
        public static readonly RoutedUICommand ShowAvailableDrivers = new RoutedUICommand("Show Available Drivers", "Show Available Drivers", typeof(MainWindow));
        public static readonly RoutedUICommand ShowDownloadHistory = new RoutedUICommand("Show Download History", "Show Download History", typeof(MainWindow));
        public static readonly RoutedUICommand ShowSettings = new RoutedUICommand("Show Settings", "Show Settings", typeof(MainWindow));
        public static readonly RoutedUICommand ManualSearch = new RoutedUICommand("Manual Search", "Manual Search", typeof(MainWindow));
        public static readonly RoutedUICommand AutomaticSearch = new RoutedUICommand("Automatic Search", "Automatic Search", typeof(MainWindow));
        public static readonly RoutedUICommand SearchComponents = new RoutedUICommand("Search Components", "Search Components", typeof(MainWindow));
        public static readonly RoutedUICommand ShowHelp = new RoutedUICommand("Show Help", "Show Help", typeof(MainWindow));
        public static readonly RoutedUICommand ShowNewsLink = new RoutedUICommand("Show News", "Show News", typeof(MainWindow));
        public static readonly RoutedUICommand ShowPrivacyPolicy = new RoutedUICommand("Show Privacy Policy", "Show Privacy Policy", typeof(MainWindow));
        public static readonly RoutedUICommand ShowUpdateIduu = new RoutedUICommand("Show Update Iduu", "Show Update Iduu", typeof(MainWindow));
        public static readonly RoutedUICommand ShowFeedback = new RoutedUICommand("Show Feedback", "Show Feedback", typeof(MainWindow));
        public static readonly RoutedUICommand ShowOEMSupportPage = new RoutedUICommand("Show OEM Support Page", "Show OEM Support Page", typeof(MainWindow));
    }
}
