using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using DriverInfoNamespace;

namespace Driver_Manager
{
    /// <summary>
    /// One driver file of the driver service, read from one catalogue node, with its detection data
    /// and its download. The driver is identified by its file URL (Id is File_Url).
    ///
    /// The node's children carry the fields of the same names: Driver_Name, Driver_Details, Type,
    /// Version, Release_Date, IsCurrent, IntelComponent, File_Url, Installer_Name,
    /// Installer_Result_Key, InstallRebootFlag, Supported_OS_ID (ID children), HardwareSignatures
    /// (Signature children), and for detection DriverClassGUID, registrySubkey,
    /// registrySuccessValue and registryVersionValue.
    /// </summary>
    public class Driver : ICloneable
    {
        /// <summary>
        /// The user agent of every request to the driver service.
        /// </summary>
        public static readonly string iduuUserAgent = "IDUU-DriverManager/" + typeof(Driver).Assembly.GetName().Version;

        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// When the install needs a reboot. Installs run in this order.
        /// </summary>
        public enum RebootFlag
        {
            None,
            Deferred,
            Immediate
        }

        /// <summary>
        /// Download and install states.
        /// </summary>
        public enum State
        {
            Unstarted,
            Queued,
            Downloading,
            Paused,
            Downloaded,
            Installing,
            Cancelled,
            Unavailable
        }

        public event DataReceivedEvent DownloadProgress;
        public event DownloadStoppedEvent DownloadStopped;

        public string Id => File_Url;
        public string File_Url;
        public string File_Name;
        public string Driver_Name;
        public string Driver_Details;
        public string Type;
        public string Version;
        public DateTime Release_Date;
        public bool IsCurrent;
        public bool IntelComponent;
        public List<int> Supported_OS_ID = new List<int>();
        public List<string> HardwareSignatures = new List<string>();
        public string HardwareSignature;
        public DriverInfo detectionInfo = new DriverInfo();
        public string PreferedLanguage;
        public string Installer_Name;
        public string Installer_Result_Key;
        public RebootFlag InstallRebootFlag;

        public bool IsSelectedForDownload;
        public bool IsInstalled;
        public bool IsWatingReboot;
        public bool IsCanceled;
        public string DownloadDirectory;
        public string RootDirectory;

        /// <summary>
        /// Bytes of the file already on disk; the download resumes there with a Range request.
        /// </summary>
        public long resumeLocation;

        /// <summary>
        /// Time in milliseconds to wait for the server's response.
        /// </summary>
        public int responseTimeout;

        /// <summary>
        /// Set when the download was paused before it started.
        /// </summary>
        public bool wasQueued;

        /// <summary>
        /// Reset to pause the download, set to let it go on.
        /// </summary>
        public ManualResetEvent pauseDownloadEvent = new ManualResetEvent(true);

        public State _driverState = State.Unstarted;

        private string _installedVersion;

        /// <summary>
        /// Reads a driver from one catalogue node.
        /// </summary>
        public Driver(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            var node = doc.DocumentElement;
            Func<string, string> text = name => node[name]?.InnerText.Trim();

            File_Url = text("File_Url");
            File_Name = File_Url.Substring(File_Url.LastIndexOf('/') + 1);
            Driver_Name = text("Driver_Name");
            Driver_Details = text("Driver_Details");
            Type = text("Type") ?? "";
            Version = text("Version");
            Release_Date = DateTime.Parse(text("Release_Date"), CultureInfo.InvariantCulture);
            IsCurrent = IsTrue(text("IsCurrent"));
            IntelComponent = IsTrue(text("IntelComponent"));
            Installer_Name = text("Installer_Name");
            Installer_Result_Key = text("Installer_Result_Key");
            if (!string.IsNullOrEmpty(text("InstallRebootFlag")))
                InstallRebootFlag = (RebootFlag)Enum.Parse(typeof(RebootFlag), text("InstallRebootFlag"), true);
            Supported_OS_ID = Children(node, "Supported_OS_ID").Select(int.Parse).ToList();
            HardwareSignatures = Children(node, "HardwareSignatures").ToList();

            detectionInfo.availablePackageName = File_Name;
            detectionInfo.availablePackageVersion = Version;
            detectionInfo.availablePackageDate = text("Release_Date");
            detectionInfo.DriverClassGUID = text("DriverClassGUID");
            detectionInfo.registrySubkey = text("registrySubkey");
            detectionInfo.registrySuccessValue = text("registrySuccessValue");
            detectionInfo.registryVersionValue = text("registryVersionValue");
        }

        private static bool IsTrue(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<string> Children(XmlElement node, string name)
        {
            return node[name]?.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText.Trim()) ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// The installed driver version: the detected one unless set.
        /// </summary>
        public string Installed_Version
        {
            get { return _installedVersion ?? detectionInfo.currentDriverVersion; }
            set { _installedVersion = value; }
        }

        /// <summary>
        /// Whether detection found a 4ID device for this driver.
        /// </summary>
        public bool Is4ID => detectionInfo.is4ID;

        public bool IsDownloaded => _driverState == State.Downloaded;

        public State DriverState
        {
            get { return _driverState; }
            set { _driverState = value; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Starts downloading the file into the folder on a thread of its own. DownloadProgress is
        /// raised for each block received, DownloadStopped when the download pauses or ends.
        /// </summary>
        public void StartDownload(string location)
        {
            DownloadDirectory = location;
            _driverState = State.Downloading;
            new Thread(Download) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Pauses the download: it stops after the current block and waits on pauseDownloadEvent.
        /// </summary>
        public void PauseDownload()
        {
            if (_driverState == State.Unstarted || _driverState == State.Queued)
                wasQueued = true;
            else if (_driverState != State.Downloading)
                return;
            pauseDownloadEvent.Reset();
        }

        /// <summary>
        /// Lets a paused download go on from where it stopped.
        /// </summary>
        public void ResumeDownload()
        {
            wasQueued = false;
            if (_driverState == State.Paused)
                _driverState = State.Downloading;
            pauseDownloadEvent.Set();
        }

        /// <summary>
        /// Stops the download and drops what was received. A driver not yet started is cancelled
        /// when its turn comes.
        /// </summary>
        public void StopDownload()
        {
            if (_driverState == State.Downloaded)
                return;
            IsCanceled = true;
            pauseDownloadEvent.Set();
        }

        /// <summary>
        /// Cancels a driver whose download never started.
        /// </summary>
        public void CancelDownloading()
        {
            _driverState = State.Cancelled;
            resumeLocation = 0;
            RaiseStopped(DownloadStoppedEventArgs.Status.Canceled, "Download canceled", true);
        }

        private void RaiseStopped(DownloadStoppedEventArgs.Status status, string message, bool stillQueued)
        {
            DownloadStopped?.Invoke(this, new DownloadStoppedEventArgs(Id, status, message) { WasQueued = stillQueued });
        }

        private void Download()
        {
            var file = Path.Combine(DownloadDirectory, File_Name);
            string message;
            DownloadStoppedEventArgs.Status status;
            while (true)
            {
                status = Fetch(file, out message);
                if (status != DownloadStoppedEventArgs.Status.Paused)
                    break;
                // The thread keeps its place among the running downloads while paused.
                _driverState = State.Paused;
                RaiseStopped(status, message, true);
                pauseDownloadEvent.WaitOne();
                _driverState = State.Downloading;
            }

            if (status == DownloadStoppedEventArgs.Status.Complete)
                _driverState = State.Downloaded;
            else if (status == DownloadStoppedEventArgs.Status.Canceled)
            {
                _driverState = State.Cancelled;
                resumeLocation = 0;
                if (File.Exists(file))
                    File.Delete(file);
            }
            else
                _driverState = State.Unavailable;
            RaiseStopped(status, message, false);
        }

        /// <summary>
        /// Fetches the file from resumeLocation on, until it ends, fails, or is paused or stopped.
        /// </summary>
        private DownloadStoppedEventArgs.Status Fetch(string file, out string message)
        {
            message = "";
            try
            {
                if (IsCanceled)
                    return DownloadStoppedEventArgs.Status.Canceled;
                if (!pauseDownloadEvent.WaitOne(0))
                    return DownloadStoppedEventArgs.Status.Paused;

                Directory.CreateDirectory(DownloadDirectory);
                if (!File.Exists(file) || new FileInfo(file).Length < resumeLocation)
                    resumeLocation = 0;

                var request = WebRequest.CreateHttp(File_Url);
                request.UserAgent = iduuUserAgent;
                if (responseTimeout > 0)
                    request.Timeout = request.ReadWriteTimeout = responseTimeout;
                if (!ValidateHttpWebRequest(request))
                {
                    message = "Invalid domain in URL";
                    return DownloadStoppedEventArgs.Status.Partial;
                }
                if (resumeLocation > 0)
                    request.AddRange(resumeLocation);

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                        resumeLocation = 0;
                    long total = response.ContentLength < 0 ? -1 : resumeLocation + response.ContentLength;
                    using (var input = response.GetResponseStream())
                    using (var output = new FileStream(file, resumeLocation > 0 ? FileMode.Append : FileMode.Create))
                    {
                        var buffer = new byte[BufferSize];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            resumeLocation += read;
                            DownloadProgress?.Invoke(this, new DataReceivedEventArgs(Id, resumeLocation, total));
                            if (IsCanceled)
                                return DownloadStoppedEventArgs.Status.Canceled;
                            if (!pauseDownloadEvent.WaitOne(0) && resumeLocation != total)
                                return DownloadStoppedEventArgs.Status.Paused;
                        }
                    }
                    if (total >= 0 && resumeLocation < total)
                    {
                        message = "The connection closed before the end of the file";
                        return DownloadStoppedEventArgs.Status.Partial;
                    }
                }
                return DownloadStoppedEventArgs.Status.Complete;
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is UnauthorizedAccessException)
            {
                message = ex.Message;
                return DownloadStoppedEventArgs.Status.Partial;
            }
        }

        /// <summary>
        /// Checks that a request goes to the driver service over HTTPS.
        /// </summary>
        public static bool ValidateHttpWebRequest(HttpWebRequest request)
        {
            return request != null && ValidateUri(request.RequestUri);
        }

        /// <summary>
        /// Checks that a URL is an HTTPS URL on intel.com or one of its subdomains.
        /// </summary>
        public static bool ValidateUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri && uri.Scheme == Uri.UriSchemeHttps &&
                   (uri.Host.Equals("intel.com", StringComparison.OrdinalIgnoreCase) ||
                    uri.Host.EndsWith(".intel.com", StringComparison.OrdinalIgnoreCase));
        }

        public static void AddUserAgentToWebClient(ref WebClient client)
        {
            client.Headers[HttpRequestHeader.UserAgent] = iduuUserAgent;
        }

        /// <summary>
        /// Reads the XML at the URL into a DataSet and returns its table of the given name, or null.
        /// </summary>
        public static DataTable ReadDataTableFromUrl(Uri url, string tableName)
        {
            if (!ValidateUri(url))
                throw new Exception("Invalid domain in URL");
            var client = new WebClient();
            AddUserAgentToWebClient(ref client);
            using (client)
            using (var stream = client.OpenRead(url))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var dataSet = new DataSet();
                dataSet.ReadXml(reader);
                return dataSet.Tables.Contains(tableName) ? dataSet.Tables[tableName] : null;
            }
        }
    }
}
