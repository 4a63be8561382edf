namespace DriverDetection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using System.Diagnostics.Eventing.Reader;

    using AnalyzerTask;

    /// <summary>
    /// Task to search driver related event log files and extract information.
    /// </summary>
    public partial class DriverDetectionTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Unique identifier for Driver Detection analysis
        /// </summary>
        public const string ID = "DriverDetectionTask";

        /// <summary>
        /// List of appdata files to collect
        /// </summary>
        private string[] xmlFiles = new string[] {"appdata-iduu.xml", "appdata-dca.xml", "appdata.xml"};

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverDetectionTask"/> class.
        /// </summary>
        /// <param name="dependencies">Dependencies required to initialize</param>
        /// <param name="paramString">Param string to initialize</param>
        public DriverDetectionTask(List<string> dependencies, string paramString = null) :
            base(DriverDetectionTask.ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// execute all the methods that required to detect driver installation and driver scanner event. 
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Logger is used unconditionally by every step below, so it is checked here once
            // instead of in each method.
            if (options == null || options.Logger == null)
            {
                throw new ArgumentNullException("options", "analyzer task execution options are not set up correctly.");
            }

            options.Logger.Log(SvcLogger.LogLevel.INFO, "Driver detection module started...");

            // Each step catches and logs its own errors, so a failure in one does not stop the
            // steps after it.
            GetIDUUDriverInstallationStatus(options);

            ScanDeviceInfomation(options);

            GetDriverScanResults(options);

            options.Logger.Log(SvcLogger.LogLevel.INFO, "Driver detection module completed...");
        }
        
        /// <summary>
        /// Pulls the log file created by the IDUU 2.0 module.
        /// </summary>
        protected void GetDriverScanResults(AnalyzerTaskExecutionOptions options)
        {
            foreach (string file in xmlFiles)
            {
                // The folder path is concatenated with a trailing separator before Path.Combine,
                // so the file name is appended directly to it.
                string sourceFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Intel\\SUR\\IDUU\\AppData\\", file);
                options.Logger.Log(SvcLogger.LogLevel.INFO, "looking for the file: " + sourceFile);

                if (File.Exists(sourceFile))
                {
                    try
                    {
                        options.Logger.Log(SvcLogger.LogLevel.INFO, "copying the file: " + sourceFile);
                        string destFile = Path.Combine(options.CollectorDataLocation, options.DefaultRelativeUploadDataLocation, file);

                        // Copy with overwrite, then delete, so a file left by an earlier run in
                        // the destination does not block the move. The source is deleted only
                        // after the copy succeeds, so a failed copy keeps the original for the
                        // next run.
                        File.Copy(sourceFile, destFile, true);
                        File.Delete(sourceFile);
                    }
                    catch (Exception e)
                    {
                        options.Logger.Log(SvcLogger.LogLevel.ERROR, "error while processing a file: " + sourceFile + " " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the IDUU driver installation status by querying the Windows Event Log.
        /// </summary>
        protected void GetIDUUDriverInstallationStatus(AnalyzerTaskExecutionOptions options)
        {
            SvcLogger logger = options.Logger;

            try
            {
                logger.Log(SvcLogger.LogLevel.INFO, "Querying Event Log starts");

                // The query window runs from the previous analysis time up to this run's start
                // time.
                List<EventRecord> installationStatusEventData = GetEventRecords(options.LastAnalysisTime, options.StartTime, "Application", "IDUU 2.0", logger);

                logger.Log(SvcLogger.LogLevel.INFO, "installation status count: " + installationStatusEventData.Count());

                List<XElement> installationStatusList = new List<XElement>();

                foreach (EventRecord eventRecord in installationStatusEventData)
                {
                    string eventRecordDetails = null;
                    try
                    {
                        // Only the first event property is used. It is expected to hold one XML
                        // fragment; events with no properties or a non-string first value are
                        // skipped silently.
                        EventProperty firstProperty = eventRecord.Properties.FirstOrDefault();
                        eventRecordDetails = firstProperty == null ? null : firstProperty.Value as string;

                        if (!string.IsNullOrWhiteSpace(eventRecordDetails))
                        {
                            installationStatusList.Add(XElement.Parse(eventRecordDetails));
                        }
                    }
                    catch (XmlException e)
                    {
                        logger.Log(SvcLogger.LogLevel.WARNING, "Error parsing IDUU driver installation status. Details: " + e + "\nRecords: " + eventRecordDetails);
                    }
                    finally
                    {
                        eventRecord.Dispose();
                    }
                }

                // No file is written when nothing parsed, so an empty result leaves no
                // InstallationStatus.xml behind rather than an empty root element.
                if (installationStatusList.Count != 0)
                {

                    logger.Log(SvcLogger.LogLevel.INFO, "Saving installation status");
                    var installationStatusListXml = new XElement("InstallationDevices", installationStatusList);
                    // Save overwrites any InstallationStatus.xml already in the upload folder.
                    installationStatusListXml.Save(Path.Combine(options.CollectorDataLocation, options.DefaultRelativeUploadDataLocation, "InstallationStatus.xml"));
                }
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "Error while getting driver installation status. Details: " + e.ToString());
            }
        }

        /// <summary>
        /// Queries the desired log provider in the Event Viewer for a time range.
        /// </summary>
        /// <param name="afterTimestamp">DateTime object of the event to start the search from.</param>
        /// <param name="beforeTimestamp">DateTime object of the endpoint for the event</param>
        /// <param name="logName">Name of the log</param>
        /// <param name="providerName">Name of the provider to look for</param>
        /// <param name="logger">logger object.</param>
        /// <returns>Retuns list containing event records.</returns>
        protected List<EventRecord> GetEventRecords(DateTime afterTimestamp, DateTime beforeTimestamp, string logName, string providerName, SvcLogger logger)
        {
            List<EventRecord> eventRecords = new List<EventRecord>();

            // Both ends of the window are inclusive and converted to UTC in round-trip ("o")
            // format to match the SystemTime the event log stores. An event stamped exactly at the
            // previous run's end can therefore be read again in this run.
            string queryString = string.Format("*[System[ Provider[@Name = '{0}'] and TimeCreated[@SystemTime >= '{1}'] and TimeCreated[@SystemTime <= '{2}']]]", providerName, afterTimestamp.ToUniversalTime().ToString("o"), beforeTimestamp.ToUniversalTime().ToString("o"));
            logger.Log(SvcLogger.LogLevel.INFO, "every query string: " + queryString);

            EventLogQuery eventLogQuery = new EventLogQuery(logName, PathType.LogName, queryString);
            using (EventLogReader eventLogReader = new EventLogReader(eventLogQuery))
            {
                // initialize the list and fill it with records according to query.
                EventRecord eventRecord;
                // ReadEvent returns null once the query results are exhausted. Every record is
                // kept in memory until the caller finishes with the list and disposes it.
                while ((eventRecord = eventLogReader.ReadEvent()) != null)
                {
                    eventRecords.Add(eventRecord);
                }
            }

            return eventRecords;
        }
    }
}
