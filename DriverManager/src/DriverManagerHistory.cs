using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Driver_Manager
{
    /// <summary>
    /// One downloaded driver in the download history. driverID is the driver's File_Url.
    /// </summary>
    public class HistoryRecord
    {
        public string driverID;
        public string driverName;
        public string fileName;
        public string downloadFolder;
        public string driverVersion;
        public string packageVersion;
        public DownloadStoppedEventArgs.Status status;
        public long bytesDownloaded;
        public string HWSig;
        public int OS_ID;
        public int productNameId;
        public bool isHidden;
        public DateTime downloadDate;
        public DateTime ReleaseDate;
        public DateTime? installDate;
    }

    /// <summary>
    /// The download history, kept in one file under the user's application data, so that every
    /// DriverManagerHistory object reads what another one saved.
    /// </summary>
    public class DriverManagerHistory
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<HistoryRecord>));
        private readonly object _lock = new object();
        private readonly List<HistoryRecord> _records = new List<HistoryRecord>();

        /// <summary>
        /// Path of the history file.
        /// </summary>
        public static string HistoryFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IntelDLM", "DownloadHistory.xml");

        /// <summary>
        /// Loads the saved history, if any.
        /// </summary>
        public DriverManagerHistory()
        {
            if (File.Exists(HistoryFile))
                using (var stream = File.OpenRead(HistoryFile))
                    _records = (List<HistoryRecord>)Serializer.Deserialize(stream);
        }

        /// <summary>
        /// Gets the records that are not hidden.
        /// </summary>
        public List<HistoryRecord> GetDownloadHistory()
        {
            lock (_lock)
                return _records.Where(r => !r.isHidden).ToList();
        }

        /// <summary>
        /// Gets the record of a driver, or an empty record if it was never downloaded.
        /// </summary>
        public HistoryRecord GetDownloadHistoryRecord(string driverID)
        {
            lock (_lock)
                return _records.FirstOrDefault(r => r.driverID == driverID) ?? new HistoryRecord();
        }

        /// <summary>
        /// Gets the byte count from which an unfinished download of the URL resumes; 0 if there is none.
        /// </summary>
        public long GetResumeLocation(string url)
        {
            lock (_lock)
                return _records.FirstOrDefault(r => r.driverID == url && r.status == DownloadStoppedEventArgs.Status.Partial)?.bytesDownloaded ?? 0;
        }

        /// <summary>
        /// Adds a record, replacing the earlier one of the same driver.
        /// </summary>
        public void Add(HistoryRecord record)
        {
            lock (_lock)
            {
                _records.RemoveAll(r => r.driverID == record.driverID);
                _records.Add(record);
            }
        }

        public void AddInstallDate(string driverID, DateTime installDate)
        {
            lock (_lock)
                foreach (var record in _records.Where(r => r.driverID == driverID))
                    record.installDate = installDate;
        }

        public void HideDriver(string driverID)
        {
            lock (_lock)
                foreach (var record in _records.Where(r => r.driverID == driverID))
                    record.isHidden = true;
        }

        public void HideAllDrivers()
        {
            lock (_lock)
                foreach (var record in _records)
                    record.isHidden = true;
        }

        /// <summary>
        /// Writes the history file.
        /// </summary>
        public void Save()
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
                using (var stream = File.Create(HistoryFile))
                    Serializer.Serialize(stream, _records);
            }
        }
    }
}
