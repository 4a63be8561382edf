using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using DriverInfoNamespace;
using Microsoft.Win32;

namespace IDUUDetection
{
    /// <summary>
    /// Detects the board, BIOS, processor and the drivers of the devices present, through WMI.
    /// </summary>
    public class IduuDetection
    {
        private const string NotApplicable = "N/A";

        /// <summary>
        /// The board's product name when Intel made it, else "N/A".
        /// </summary>
        public string GetMotherboardModelIfIntel()
        {
            foreach (ManagementObject board in new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard").Get())
            {
                string manufacturer = Convert.ToString(board["Manufacturer"]);
                string product = Convert.ToString(board["Product"]);
                if (manufacturer.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) >= 0 && !string.IsNullOrWhiteSpace(product))
                {
                    return product.Trim();
                }
            }
            return NotApplicable;
        }

        /// <summary>
        /// For each driver whose hwSignature (one id, or several joined by '|') is part of a present
        /// device's hardware id: marks hardwareFound, fills the current driver's data and reads the
        /// installed package's version and date from its registry subkey.
        /// Returns false only when detection itself fails.
        /// </summary>
        public bool GetDriverData(ref List<DriverInfo> drivers)
        {
            try
            {
                List<ManagementObject> devices = new ManagementObjectSearcher(new SelectQuery("Win32_PnPSignedDriver")).Get().ToList();
                foreach (DriverInfo di in drivers)
                {
                    string[] signatures = (di.hwSignature ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    ManagementObject device = devices.FirstOrDefault(d => signatures.Any(s => Convert.ToString(d["HardWareID"]).IndexOf(s.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
                    di.hardwareFound = device != null;
                    if (device == null)
                    {
                        continue;
                    }
                    di.currentDriverDescription = Convert.ToString(device["DeviceName"]);
                    di.currentDriverVersion = Convert.ToString(device["DriverVersion"]);
                    di.currentDriverDate = ToDate(Convert.ToString(device["DriverDate"]));
                    di.currentDriverManufacturer = Convert.ToString(device["Manufacturer"]);
                    di.currentDriverInstalled = !string.IsNullOrEmpty(di.currentDriverVersion);
                    di.DriverClassGUID = Convert.ToString(device["ClassGuid"]);
                    di.infFile = device["InfName"] != null ? Environment.GetEnvironmentVariable("windir") + "\\Inf\\" + device["InfName"] : string.Empty;
                    ReadPackageData(di);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("IDUU-Detection: detection failed: " + ex);
                return false;
            }
        }

        /// <summary>
        /// True when the processor is a tablet one (an Atom of the Z series).
        /// </summary>
        public static bool IsTabletProc()
        {
            return new ManagementObjectSearcher("SELECT * FROM Win32_Processor").Get()
                .Any(p => Regex.IsMatch(Convert.ToString(p["Name"]), @"Atom.*\bZ\d", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// The BIOS version (SMBIOSBIOSVersion), or an empty string.
        /// </summary>
        public static string GetBiosVersion()
        {
            ManagementObject bios = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS").Get().FirstOrDefault();
            return bios == null ? string.Empty : Convert.ToString(bios["SMBIOSBIOSVersion"]).Trim();
        }

        /// <summary>
        /// Reads PackageVersion and PackageDate, which IDUUInstall writes, from the driver's registry
        /// subkey under HKLM (32-bit view first, then 64-bit).
        /// </summary>
        private static void ReadPackageData(DriverInfo di)
        {
            if (string.IsNullOrWhiteSpace(di.registrySubkey))
            {
                return;
            }
            foreach (RegistryView view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(di.registrySubkey))
                {
                    if (key != null)
                    {
                        di.currentPackageVersion = Convert.ToString(key.GetValue("PackageVersion"));
                        di.currentPackageDate = Convert.ToString(key.GetValue("PackageDate"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// WMI gives dates as "yyyyMMddHHmmss.ffffff+zzz"; callers parse them with Convert.ToDateTime.
        /// </summary>
        private static string ToDate(string wmiDate)
        {
            DateTime date;
            if (wmiDate.Length >= 8 && DateTime.TryParseExact(wmiDate.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToString("yyyy-MM-dd");
            }
            return wmiDate;
        }
    }
}
