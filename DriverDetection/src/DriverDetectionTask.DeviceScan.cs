/*
 * Collects every signed PnP driver entry that WMI reports and turns each into a Device element
 * whose attributes are the listed properties that have values. It saves them together as
 * DeviceInformation.xml under the upload folder. Progress and errors go to the options' logger.
 * Any exception is logged rather than thrown, so a failed scan still returns normally, just
 * without writing the file.
 */
namespace DriverDetection
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Management;
    using System.Xml.Linq;

    using AnalyzerTask;

    /// <summary>
    /// Device scan step of the driver detection task.
    /// </summary>
    public partial class DriverDetectionTask
    {
        /// <summary>
        /// Win32_PnPSignedDriver properties saved for each device.
        /// </summary>
        private string[] deviceProperties = new string[] {"DeviceName", "DeviceID", "HardWareID", "DeviceClass", "ClassGuid", "Manufacturer", "DriverProviderName", "DriverName", "DriverVersion", "DriverDate", "InfName", "IsSigned"};

        /// <summary>
        /// Reads the machine's devices and their drivers through WMI and saves them in the upload folder.
        /// </summary>
        protected void ScanDeviceInfomation(AnalyzerTaskExecutionOptions options)
        {
            SvcLogger logger = options.Logger;

            try
            {
                logger.Log(SvcLogger.LogLevel.INFO, "Scanning device information starts");

                List<XElement> deviceList = new List<XElement>();
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPSignedDriver");

                foreach (ManagementObject device in searcher.Get())
                {
                    XElement deviceXml = new XElement("Device");
                    foreach (string property in deviceProperties)
                    {
                        object value = device.GetPropertyValue(property);
                        // Null properties are skipped, so Device elements may carry different
                        // attribute sets. SetAttributeValue stores each value's string form.
                        if (value != null)
                        {
                            deviceXml.SetAttributeValue(property, value);
                        }
                    }
                    deviceList.Add(deviceXml);
                }

                logger.Log(SvcLogger.LogLevel.INFO, "device count: " + deviceList.Count);

                // With no devices nothing is saved, and any file already at that path is left as
                // it is.
                if (deviceList.Count != 0)
                {
                    logger.Log(SvcLogger.LogLevel.INFO, "Saving device information");
                    // The upload folder is not created here. If it is missing, Save throws and the
                    // catch below logs the error.
                    new XElement("Devices", deviceList).Save(Path.Combine(options.CollectorDataLocation, options.DefaultRelativeUploadDataLocation, "DeviceInformation.xml"));
                }
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "Error while scanning device information. Details: " + e.ToString());
            }
        }
    }
}
