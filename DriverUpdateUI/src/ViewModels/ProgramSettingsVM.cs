/*
 * Holds editable copies of the log directory, download directory, language and concurrent download
 * count, loaded from a settings repository. Each setter raises PropertyChanged and sets
 * SettingsHaveChanged. Save writes the copies back, clears the flag and notifies the main page
 * buttons view model. Discard reloads the copies from the repository. The class also supplies the
 * language and concurrency choices, folder-picker commands through IDirectorySelector, and a
 * command that starts an executable found in the registry under a CLSID, but only when no process
 * with a matching name is running.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DriverUpdateUI.repository;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System;
using System.Reflection;
using Microsoft.Win32;

namespace DriverUpdateUI.ViewModels
{
    public class ProgramSettingsVM : INotifyPropertyChanged
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly IDirectorySelector _directorySelector;
        private readonly MainpageButtonsVM _mainpageButtonsVM;
        private int[] _concurrentDownloadOptions;
        private ObservableCollection<Language> _languageOptions;
        private bool _settingsHaveChanged;
        private string _logDirectory, _downloadDirectory;
        private int _concurrentDownloads;
        private string _language;


        /// <summary>
        /// Lets the class be created without arguments by building a SettingsRepository over a new
        /// DriverManager, a new MainpageButtonsVM and a DirectorySelector.
        /// </summary>
        public ProgramSettingsVM() : this(new SettingsRepository(new Driver_Manager.DriverManager()), new MainpageButtonsVM() ,new DirectorySelector())
        {

        }

        public ProgramSettingsVM(ISettingsRepository settingsRepository, MainpageButtonsVM mainpageButtonsVM, IDirectorySelector directorySelector)
        {
            _settingsRepository = settingsRepository;
            _directorySelector = directorySelector;
            _mainpageButtonsVM = mainpageButtonsVM;

            // Each of these four assignments sets SettingsHaveChanged to true through its setter,
            // so the flag is reset afterwards; reversing that order would mark a freshly loaded
            // page as changed.
            LogDirectory = _settingsRepository.LogDirectory;
            DownloadDirectory = _settingsRepository.DownloadDirectory;
            Language = _settingsRepository.Language;
            ConcurrentDownloads = _settingsRepository.ConcurrentDownloads;
            SettingsHaveChanged = false;

            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string Version { get; set; }

        public bool SettingsHaveChanged
        {
            get { return _settingsHaveChanged; }
            // The notification is raised on every assignment, even when the value is the same.
            set
            {
                _settingsHaveChanged = value;
                RaisePropertyChanged("SettingsHaveChanged");
            }
        }

        public string LogDirectory
        {
            get { return _logDirectory; }
            // Any assignment marks the settings as changed; the new value is not compared with the
            // old one. The same holds for the other three setters.
            set
            {
                _logDirectory = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("LogDirectory");
            }
        }

        public string DownloadDirectory
        {
            get { return _downloadDirectory; }
            set
            {
                _downloadDirectory = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("DownloadDirectory");
            }
        }

        public int ConcurrentDownloads
        {
            get { return _concurrentDownloads; }
            set
            {
                _concurrentDownloads = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("ConcurrentDownloads");
            }
        }

        public string Language
        {
            get { return _language; }
            set
            {
                _language = value;
                SettingsHaveChanged = true;
                RaisePropertyChanged("Language");
            }
        }

        public ObservableCollection<Language> LanguageOptions
        {
            get
            {
                if (this._languageOptions == null)
                {
                    // Built once on first access. Name holds a culture name and NativeName the
                    // text shown for it.
                    this._languageOptions = new ObservableCollection<Language>
                        {
                        new Language {Name="en", NativeName="English"},
                        new Language {Name="fr", NativeName="Français"},
                        new Language {Name="de", NativeName="Deutsch"},
                        new Language {Name="es", NativeName="Español"},
                        new Language {Name="it", NativeName="Italiano"},
                        new Language {Name="pt-BR", NativeName="Português (Brasil)"},
                        new Language {Name="ko", NativeName="한국어"},
                        new Language {Name="ja", NativeName="日本語"},
                        new Language {Name="ru", NativeName="Pусский"},
                        new Language {Name="zh-CN", NativeName="简体中文"},
                        new Language {Name="zh-TW", NativeName="繁體中文"}
                        };
                }
                return this._languageOptions;
            }
        }

        public int[] ConcurrentDownloadOptions
        {
            get
            {
                if (this._concurrentDownloadOptions == null)
                {
                    // Offers 1 to 5. The value read from the repository is not checked against
                    // this range here.
                    this._concurrentDownloadOptions = new int[5] { 1, 2, 3, 4, 5 };
                }
                return this._concurrentDownloadOptions;
            }
        }

        private RelayCommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand((param) => Save());
                }

                return _saveCommand;
            }
        }

        /// <summary>
        /// The values are written to the repository before the flag is cleared.
        /// IsShowFeedbackChanged on the buttons view model is called last.
        /// </summary>
        public void Save()
        {
            _settingsRepository.LogDirectory = LogDirectory;
            _settingsRepository.DownloadDirectory = DownloadDirectory;
            _settingsRepository.Language = Language;
            _settingsRepository.ConcurrentDownloads = ConcurrentDownloads;
            SettingsHaveChanged = false;
            _mainpageButtonsVM.IsShowFeedbackChanged();
        }

        public ICommand ChangeLogDirectoryCommand
        {
            get
            {
                if (_changeLogDirectoryCommand == null)
                {
                    _changeLogDirectoryCommand = new RelayCommand((param) =>
                    {
                        // The selector is given the current log directory. A null, empty or
                        // whitespace result leaves both the directory and the change flag
                        // untouched.
                        var newDirectory = _directorySelector.GetDirectory(LogDirectory);
                        if (!string.IsNullOrWhiteSpace(newDirectory))
                        {
                            LogDirectory = newDirectory;
                        }
                    });
                }

                return _changeLogDirectoryCommand;
            }
        }

        public ICommand ChangeDownloadDirectoryCommand
        {
            get
            {
                if (_changeDownloadDirectoryCommand == null)
                {
                    _changeDownloadDirectoryCommand = new RelayCommand((param) =>
                    {
                        // Works like the log directory command: only a non-blank result replaces
                        // DownloadDirectory and marks the settings as changed.
                        var newDirectory = _directorySelector.GetDirectory(DownloadDirectory);
                        if (!string.IsNullOrWhiteSpace(newDirectory))
                        {
                            DownloadDirectory = newDirectory;
                        }
                    });
                }

                return _changeDownloadDirectoryCommand;
            }
        }

        private RelayCommand _discardCommand;
        private RelayCommand _changeLogDirectoryCommand;
        private RelayCommand _changeDownloadDirectoryCommand;

        public ICommand DiscardCommand
        {
            get
            {
                if (_discardCommand == null)
                {
                    _discardCommand = new RelayCommand((param) =>
                    {
                        Discard();
                    });
                }

                return _discardCommand;
            }
        }

        /// <summary>
        /// Going through the setters raises the change notifications for the view but sets the
        /// flag, so the flag is cleared last.
        /// </summary>
        private void Discard()
        {
            this.LogDirectory = _settingsRepository.LogDirectory;
            this.DownloadDirectory = _settingsRepository.DownloadDirectory;
            this.Language = _settingsRepository.Language;
            this.ConcurrentDownloads = _settingsRepository.ConcurrentDownloads;
            SettingsHaveChanged = false;
        }

        private RelayCommand _modifyLanternRockOptState;
        public ICommand ModifyLanternRockOptState
        {
            get
            {
                if (_modifyLanternRockOptState == null)
                {
                    _modifyLanternRockOptState = new RelayCommand((param) => {
                        RunLanternRockOptExe();
                    });

                }
                return _modifyLanternRockOptState;
            }
        }

        /// <summary>
        /// Reads the default value of the Shell\Open\Command key under the CLSID in
        /// HKEY_CLASSES_ROOT. It uses the 64-bit registry view on a 64-bit OS and the 32-bit view
        /// otherwise. The path stays an empty string when the key or the value is missing.
        /// </summary>
        private void RunLanternRockOptExe()
        {
            String exePathString = String.Empty;

            if (Environment.Is64BitOperatingSystem)
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64).OpenSubKey("CLSID\\{6AD9E4EF-882C-4635-823B-A464A699B725}\\Shell\\Open\\Command"))
                {
                    if (key != null)
                    {
                        exePathString = key.GetValue(null) != null ? key.GetValue(null).ToString() : exePathString;
                    }
                }
            }
            else
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32).OpenSubKey("CLSID\\{6AD9E4EF-882C-4635-823B-A464A699B725}\\Shell\\Open\\Command"))
                {
                    if (key != null)
                    {
                        exePathString = key.GetValue(null) != null ? key.GetValue(null).ToString() : exePathString;
                    }
                }
            }

            // The registry value is treated as a bare file path. An empty or non-existent path
            // fails File.Exists, and nothing is started. Otherwise the program starts only when no
            // running process matches its file name without extension.
            if (File.Exists(exePathString) && !IsProcessOpen(Path.GetFileNameWithoutExtension(exePathString)))
            {
                Process.Start(exePathString);
            }
        }
        /// <summary>
        /// Substring match against every running process name, case-sensitive, returning on the
        /// first hit. For example, the name "Tool" also matches a process named "ToolHelper".
        /// </summary>
        private bool IsProcessOpen(string name)
        {
            Process[] allProcessList = Process.GetProcesses();

            foreach (Process singleProcess in allProcessList)
            {
                if (singleProcess.ProcessName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        protected void RaisePropertyChanged( string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a call on null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
