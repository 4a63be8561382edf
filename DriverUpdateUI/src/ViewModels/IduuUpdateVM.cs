/*
 * Backs a prompt offering a newer version of the application. The constructor copies version
 * details into bindable properties, and three commands, each created on first read, let the user
 * install, quit or postpone. Installing downloads and installs through DriverManager into a Temp
 * folder under the configured download directory. It then asks the application to shut down and
 * starts the installed program from Program Files.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using DriverUpdateUI.Properties;
using Driver_Manager;
using WPFLocalizeExtension.Engine;
namespace DriverUpdateUI.ViewModels
{
    public class IduuUpdateVM
    {
        private RelayCommand _updateIduu;
        private RelayCommand _exitIduu;
        private RelayCommand _updateIduuLater;

        /// <summary>
        /// Uses a default IduuVersionDetails, so every property comes from whatever that default
        /// instance holds.
        /// </summary>
        public IduuUpdateVM()
            : this(new IduuVersionDetails())
        {
        }

        public IduuUpdateVM(IduuVersionDetails versionDetails)
        {
            VersionNumber = versionDetails.VersionNumber;
            // The two visibility flags are always opposite: a critical update offers only the exit
            // button, a normal one only the postpone button.
            IsExitButtonVisible = versionDetails.IsCriticalUpdate;
            IsLaterButtonVisible = !versionDetails.IsCriticalUpdate;
            DownloadUrl = versionDetails.DownloadUrl;
            LaunchFilePath = versionDetails.LaunchFilePath;
            Is32BitApp = versionDetails.Is32BitApp;
        }

        public Version VersionNumber { get; set; }

        public bool IsExitButtonVisible { get; set; }

        public bool IsLaterButtonVisible { get; set; }

        public string DownloadUrl { get; set; }

        public string LaunchFilePath { get; set; }
        public bool Is32BitApp{ get; set; }

        private void InstallNewIduuVersion(string URL)
        {
            // The wait cursor covers both the download and the install. The saved cursor is put
            // back at the end even when either step returns false.
            var prevCursor = System.Windows.Input.Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            
            var driverManager = new DriverManager();
            var downloadDirectory = Settings.Default.DownloadDirectory + "\\Temp\\";
            // Install runs only if the download reported success. On a false result from either
            // step the method just restores the cursor and shows nothing.
            if (driverManager.DownloadLatestIduu(URL, downloadDirectory))
            {
                if (driverManager.InstallNewIduu(URL, downloadDirectory))
                {
                    // Shutdown is requested first and the installed program is started right after
                    // it.
                    ExitIduuApp();
                    // A 32-bit build on 64-bit Windows is installed under Program Files (x86).
                    // LaunchFilePath is appended with no separator, so it must begin with a
                    // backslash.
                    if (Is32BitApp && Environment.Is64BitOperatingSystem)
                    {
                        Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + LaunchFilePath);
                    }
                    else
                    {
                        Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + LaunchFilePath);
                    }
                }
            }
            System.Windows.Input.Mouse.OverrideCursor = prevCursor;
        }

        private static void ExitIduuApp()
        {
            System.Windows.Application.Current.Shutdown();
        }

        private static void GoToIduuHome()
        {
            // The routed ShowMain command is checked and run with a null parameter and a null
            // target.
            if (DriverUpdateUI.Command.ShowMain.CanExecute(null, null))
                DriverUpdateUI.Command.ShowMain.Execute(null, null);
        }

        /// <summary>
        /// Returns a command that will call the install new Iduu version
        /// </summary>
        public ICommand UpdateIduu
        {
            // DownloadUrl is read each time the command executes, so a later change to the
            // property is used.
            get { return _updateIduu ?? (_updateIduu = new RelayCommand(param => InstallNewIduuVersion(DownloadUrl))); }
        }

        /// <summary>
        /// Returns a command that will exit iduu
        /// </summary>
        public ICommand ExitIduu
        {
            get { return _exitIduu ?? (_exitIduu = new RelayCommand(param => ExitIduuApp())); }
        }

        /// <summary>
        /// Returns a command that will take the user to the main page
        /// </summary>
        public ICommand UpdateIduuLater
        {
            get { return _updateIduuLater ?? (_updateIduuLater = new RelayCommand(param => GoToIduuHome())); }
        }
    }

}
