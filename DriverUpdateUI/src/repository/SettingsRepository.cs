/*
 * Keeps the user's settings in the application's persisted settings store and mirrors them into
 * the DriverManager's settings. The constructor fills any empty download directory, log directory
 * or language with a default, then copies language, download thread count and response timeout
 * into the manager. Each setter saves the store at once and updates the manager.
 * UpdateDriverManagerSettings re-pushes everything together with the two service URLs the
 * constructor leaves alone.
 */
using Driver_Manager;
using IDUUDetection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using WPFLocalizeExtension.Engine;

namespace DriverUpdateUI.repository
{
    public class SettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// Culture names. The OS culture becomes the default on an exact match, else on its
        /// language, so "zh-CN" is kept, "fr-FR" gives "fr" and "pt-PT" falls back to "en".
        /// </summary>
        private readonly List<string> _allowedLanguages = new List<string>() { "en", "fr", "de", "es", "it", "pt-BR", "ja", "ru", "ko", "zh-CN", "zh-TW" };
        private readonly DriverManager _driverManager;

        public SettingsRepository(DriverManager driverManager)
        {
            _driverManager = driverManager;

            //if the user has no existing download directory then use the default from the driver manager
            if (string.IsNullOrEmpty(DownloadDirectory))
            {
                // Assigning through the property both saves the default and sets it on the
                // manager.
                DownloadDirectory = _driverManager.DriverManagerSettings.Download_Directory;
            }

            if (string.IsNullOrEmpty(LogDirectory))
            {
                LogDirectory = _driverManager.DriverManagerSettings.LogFile_Directory;
            }

            if (string.IsNullOrEmpty(Language))
            {
                // Setting Language here also switches the LocalizeDictionary culture, which
                // happens only when no language was stored; an already stored language is not
                // applied to the localizer by this constructor.
                Language = GetDefaultLanguage();
            }

            // GetCultureInfo throws CultureNotFoundException for a name it does not know, so an
            // unusable stored language makes construction fail.
            CultureInfo lang = CultureInfo.GetCultureInfo(Language);
            // The manager gets the lower-cased culture name and the ISO 639-2 code: for example,
            // "zh-CN" gives "zh-cn" and "zho", and "fr" gives "fr" and "fra".
            _driverManager.DriverManagerSettings.PreferedLanguage = lang.Name.ToLower();
            _driverManager.DriverManagerSettings.PreferedLanguageThreeLetter = lang.ThreeLetterISOLanguageName;
            _driverManager.DriverManagerSettings.MaximumDownloadThreads = ConcurrentDownloads;
            _driverManager.DriverManagerSettings.ResponseTimeout = Properties.Settings.Default.ResponseTimeout;
        }

        private string GetDefaultLanguage()
        {
            //set the default language based on the users local setup

            var cultureInfo = Thread.CurrentThread.CurrentCulture;

            if (_allowedLanguages.Contains(cultureInfo.Name))
            {
                return cultureInfo.Name;
            }
            else if (_allowedLanguages.Contains(cultureInfo.TwoLetterISOLanguageName))
            {
                return cultureInfo.TwoLetterISOLanguageName;
            }
            else
            {
                return "en";
            }
        }

        public void UpdateDriverManagerSettings()
        {
            //used to update the driver manager's settings
            _driverManager.DriverManagerSettings.MaximumDownloadThreads = ConcurrentDownloads;
            CultureInfo lang = CultureInfo.GetCultureInfo(Language);
            _driverManager.DriverManagerSettings.PreferedLanguage = lang.Name.ToLower();
            _driverManager.DriverManagerSettings.PreferedLanguageThreeLetter = lang.ThreeLetterISOLanguageName;
            _driverManager.DriverManagerSettings.Download_Directory = DownloadDirectory;
            _driverManager.DriverManagerSettings.LogFile_Directory = LogDirectory;
            // ApiUrl and IduuXmlUrl reach the manager only through this method, while
            // ResponseTimeout is set only by the constructor.
            _driverManager.DriverManagerSettings.ApiUrl = Properties.Settings.Default.ApiUrl;
            _driverManager.DriverManagerSettings.IduuXmlUrl = Properties.Settings.Default.IduuXmlUrl;
        }

        public int ConcurrentDownloads
        {
            get
            {
                return Properties.Settings.Default.ConcurrentDownloads;
            }
            set
            {
                Properties.Settings.Default.ConcurrentDownloads = value;
                // Each setter persists the whole settings store immediately, so every assignment
                // triggers a save.
                Properties.Settings.Default.Save();
                _driverManager.DriverManagerSettings.MaximumDownloadThreads = value;
            }
        }

        public string Language
        {
            get
            {
                return Properties.Settings.Default.Language;
            }
            set
            {
                Properties.Settings.Default.Language = value;
                Properties.Settings.Default.Save();
                // ClearCachedData drops cached culture-dependent data so that it is read again.
                CultureInfo.CurrentCulture.ClearCachedData();

                CultureInfo lang = CultureInfo.GetCultureInfo(Properties.Settings.Default.Language);
                // Changing LocalizeDictionary's culture is what switches the WPF localized strings
                // to the new language.
                LocalizeDictionary.Instance.Culture = lang;

                _driverManager.DriverManagerSettings.PreferedLanguage = lang.Name.ToLower();
                _driverManager.DriverManagerSettings.PreferedLanguageThreeLetter = lang.ThreeLetterISOLanguageName;
            }
        }

        public string DownloadDirectory
        {
            get
            {
                return Properties.Settings.Default.DownloadDirectory;
            }
            set
            {
                Properties.Settings.Default.DownloadDirectory = value;
                Properties.Settings.Default.Save();
                _driverManager.DriverManagerSettings.Download_Directory = value;
            }
        }

        public string LogDirectory
        {
            get
            {
                return Properties.Settings.Default.LogDirectory;
            }
            set
            {
                Properties.Settings.Default.LogDirectory = value;
                Properties.Settings.Default.Save();
                _driverManager.DriverManagerSettings.LogFile_Directory = value;
            }
        }

        /// <summary>
        /// Read-only; the value comes from the settings store and cannot be changed through this
        /// repository.
        /// </summary>
        public string IntelComponentsUrl
        {
            get
            {
                return Properties.Settings.Default.IntelComponentsUrl;
            }
        }

        /// <summary>
        /// Pending-install state is stored as a string and only persisted, never passed to the
        /// manager.
        /// </summary>
        public string IsInstallsPending
        {
            get
            {
                return Properties.Settings.Default.IsInstallsPending;
            }
            set
            {
                Properties.Settings.Default.IsInstallsPending = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
