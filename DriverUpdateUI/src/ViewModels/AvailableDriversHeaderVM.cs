/*
 * Backs the header of the available-drivers view: the chosen operating system, product and
 * download directory, plus helpers that shape search results for display. GroupDrivers merges
 * results by title into one entry per driver. On automatic searches it chooses a file by
 * extension; on manual ones it keeps every file. GetFileObj turns each result into a file item
 * whose tooltip lists its supported systems from OSList. FormatDriverVersion masks every version
 * segment except the last.
 */
namespace DriverUpdateUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Input;

    using Driver_Manager;
    using DriverUpdateUI.repository;

    public class AvailableDriversHeaderVM : NotifyPropertyChangedBase
    {
        private string _downloadDirectory;
        /// <summary>
        /// Must be set before ChangeDownloadDirectoryCommand executes. The command passes it the
        /// current directory as the starting point.
        /// </summary>
        public IDirectorySelector directorySelector;
        private RelayCommand _changeDownloadDirectoryCommand;

        /// <summary>
        /// The file kinds GroupDrivers ranks: .exe gives EXE, .zip gives ZIP, any other extension
        /// gives MSI.
        /// </summary>
        public enum FileType
        {
            EXE = 1,
            ZIP = 2,
            MSI = 3
        }
        public string ImageSource { get; set; }

        public bool IsOEMLinkVisible { get; set; }

        public string OperatingSystem { get; set; }

        public string ProductName { get; set; }

        public string ProductLine { get; set; }

        public bool ShowOptions { get; set; }

        public string DownloadDirectory
        {
            get
            {
                return _downloadDirectory;
            }
            set
            {
                _downloadDirectory = value;
                RaisePropertyChanged("DownloadDirectory");
            }
        }

        public Dictionary<int, OS> OSList { get; set; }

        public ICommand ChangeDownloadDirectoryCommand
        {
            get
            {
                // Created on first read and reused after that. A null or blank answer from the
                // selector leaves the current directory unchanged.
                if (_changeDownloadDirectoryCommand == null)
                {
                    _changeDownloadDirectoryCommand = new RelayCommand(param =>
                    {
                        var directory = directorySelector.GetDirectory(DownloadDirectory);
                        if (!string.IsNullOrWhiteSpace(directory))
                        {
                            DownloadDirectory = directory;
                        }
                    });
                }
                return _changeDownloadDirectoryCommand;
            }
        }

        public int OperatingSystemId { get; set; }
        
        public int ProductNameId { get; set; }

        public int ProductLineId { get; set; }

        /// <summary>
        /// Returns one DriverResult per Title, the first one seen, whose FileList is replaced or
        /// extended in place on the input objects. Automatic searches keep only results that
        /// support OperatingSystemId. A later file replaces the list when it is .exe, or when the
        /// list holds no .exe or .zip. For a.msi, b.zip, c.msi, d.exe in that order, the list goes
        /// a.msi, b.zip, b.zip, d.exe. Manual searches skip the OS filter and append every file.
        /// </summary>
        public IDictionary<string, DriverResult> GroupDrivers(List<DriverResult> driverList, bool isManualSearch)
        {
            IDictionary<string, DriverResult> drivers = new Dictionary<string, DriverResult>();
            foreach (var driverResult in driverList)
            {
                if (driverResult.SupportedOSID.Contains(OperatingSystemId)
                    || isManualSearch)
                {
                    var fileItem = GetFileObj(driverResult);
                    if (drivers.ContainsKey(driverResult.Title))
                    {
                        var driver = drivers[driverResult.Title];

                        if (!isManualSearch)
                        {
                            // EndsWith is case-sensitive, so ".EXE" ranks as MSI. FileName must not
                            // be null on this path.
                            FileType fileType = driverResult.FileName.EndsWith(".exe") ? FileType.EXE : driverResult.FileName.EndsWith(".zip") ? FileType.ZIP : FileType.MSI;
                            bool isEXEInDrivers = driver.FileList.Any(u => u.FileName.EndsWith(".exe"));
                            bool isZIPInDrivers = driver.FileList.Any(u => u.FileName.EndsWith(".zip"));

                            if (fileType == FileType.EXE || ((!isEXEInDrivers) && (!isZIPInDrivers)))
                            {
                                driver.FileList = new List<AvailableFileInfoVM>();
                                driver.FileList.Add(fileItem);
                            }
                        }
                        else
                        {
                            driver.FileList.Add(fileItem);

                        }
                    }
                    else
                    {
                        driverResult.FileList = new List<AvailableFileInfoVM>();
                        driverResult.FileList.Add(fileItem);
                        drivers[driverResult.Title] = driverResult;
                    }
                }
            }
            return drivers;
        }

        /// <summary>
        /// A result without FileName yields an empty file item. Otherwise every id in SupportedOSID
        /// must be a key of OSList, or the indexer throws. The tooltip has one OS name per line,
        /// and the last line also ends in a newline.
        /// </summary>
        private AvailableFileInfoVM GetFileObj(DriverResult driver)
        {
            var fileItem = new AvailableFileInfoVM();
            if (driver.FileName != null)
            {
                fileItem.FileName = driver.FileName;
                fileItem.FileURL = driver.FileURL;
                fileItem.IsChecked = driver.IsSelectedForDownload;
                fileItem.SupportedOSID = driver.SupportedOSID;
                foreach(var i in fileItem.SupportedOSID)
                {
                    fileItem.ToolTip = fileItem.ToolTip + OSList[i].Name + "\n";
                }
            }
            return fileItem;
        }

        /// <summary>
        /// Keeps only the last dot-separated segment and replaces each earlier one with x, so
        /// "27.20.100.9466" becomes "x.x.x.9466". Null gives an empty string, and a version without
        /// dots is returned unchanged.
        /// </summary>
        public string FormatDriverVersion(string version)
        {
            if(version == null)
            {
                return "";
            }
            if(version.LastIndexOf('.') == -1)
            {
                return version;
            }
            var subStrings = version.Split('.');    
            var formattedVersion = new StringBuilder();
            for (var i = 1; i < subStrings.Count(); ++i)
            {
                formattedVersion.Append("x.");
            }
            return formattedVersion + subStrings.Last();
        }
    }
}
