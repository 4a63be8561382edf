/*
 * Posts a DriverError as JSON to a caller-supplied URL when reporting is enabled, and logs any
 * failure as a trace error so it does not throw to the caller.
 */
using System;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json;

namespace Driver_Manager {

    /// <summary>
    /// This will send errors found in a driver/file to the preferred error reporting service
    /// </summary>
    public class ErrorReporting {

        public static void SendError(DriverError error, string url, bool errorReportingEnabled) {

            // Returns before any network work, so url is unused when reporting is off.
            if (!errorReportingEnabled) return;

            try
            {
                using (WebClient wc = new WebClient())
                {
                    #region LogEntries
                    string json = JsonConvert.SerializeObject(error);
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    // UploadString sends a POST by default and blocks until the server responds;
                    // its returned text is ignored.
                    wc.UploadString(url, json);
                    #endregion
                }
            }
            catch(Exception e)
            {
                Trace.TraceError("Could not send information to error service. Exception: {0}", e);
            }
        }

    }
}
