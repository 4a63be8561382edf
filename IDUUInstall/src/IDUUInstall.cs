using DriverInfoNamespace;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;

namespace IDUUInstall
{
	public class IDUUInstall
	{
        /// <summary>
        /// The install driver function to install the driver
        /// </summary>
        /// <param name="di">Drivet Info</param>
        /// <param name="historyDriverVersion">History driver version data</param>
        /// <param name="historyPackageVersion">History package version data</param>
        public DriverInfo InstallDriver(DriverInfo di, string historyDriverVersion, string historyPackageVersion)
        {   
            try
            {
                Trace.TraceInformation("IDUU-Install: Starting installer");

                string extension = di.availablePackageName.Split('.').LastOrDefault();
                Trace.TraceInformation(string.Format("IDUU-Install: extension is {0}", extension));

                //Get the driver version that is installed on the device (before installation)
                if (!string.IsNullOrWhiteSpace(di.hwSignature) && !String.IsNullOrWhiteSpace(di.DriverClassGUID))
                {
                    DriverInfo driverInfo = GetDriverInfo(di.hwSignature, di.DriverClassGUID);
                    di.VersionBeforeInstallation = driverInfo == null ? String.Empty : driverInfo.currentDriverVersion;
                }


                //Install Zip Type file
                if (String.Equals(extension, "zip", StringComparison.OrdinalIgnoreCase))
                {
                    Trace.TraceInformation(string.Format("IDUU-Install: Beginning install of file {0}", di.availablePackageName));
                    InstallZipTypeFile(di);
                    Trace.TraceInformation("IDUU-Install: Installation is completed");
                }
                //Install MSI or exe installer
                else
                {
                    Trace.TraceInformation(string.Format("IDUU-Install: Beginning install of file {0}", di.availablePackageName));
                    InstallOtherTypeFile(di);
                    Trace.TraceInformation("IDUU-Install: Installation is completed");
                }
                
                RegistryKey pnpRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (pnpRegKey != null)
                {
                    using (RegistryKey baseKey = pnpRegKey)
                        pnpRegKey = baseKey.OpenSubKey(di.registrySubkey, true);
                }

                // if we're unable to find the subkey on 32-bit, we will check the subkey on 64-bit
                if (pnpRegKey == null && Environment.Is64BitOperatingSystem)
                {
                    Trace.TraceInformation("IDUU-Install: Couldn't find 32 bit subkey. Trying 64 bit.");
                    pnpRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    if (pnpRegKey != null)
                    {
                        using (RegistryKey baseKey = pnpRegKey)
                            pnpRegKey = baseKey.OpenSubKey(di.registrySubkey, true);
                    }
                }

                //Get the driver version that is installed on the device (after installation)
                if (!string.IsNullOrWhiteSpace(di.hwSignature) && !String.IsNullOrWhiteSpace(di.DriverClassGUID))
                {
                    DriverInfo driverInfo = GetDriverInfo(di.hwSignature, di.DriverClassGUID);
                    di.infFile = driverInfo == null ? String.Empty : driverInfo.infFile;
                    di.VersionAfterInstallation = driverInfo == null ? String.Empty : driverInfo.currentDriverVersion;
                }

                // if we're still unable to find the regkey, just give up:
                if (pnpRegKey == null)
                {
                    Trace.TraceInformation("IDUU-Install: Couldn't find registry subkey.  We're done here.");
                    di.IsInstallSuccessful = IsDriverSuccessfullyInstalled(di, historyDriverVersion, historyPackageVersion);
                    return di;
                }
                Trace.TraceInformation("IDUU-Install: Subkey open.");

                // give regkeys a chance to write, if they're still there
                Thread.Sleep(2000);

                Trace.TraceInformation("IDUU-Install: Subkey: " + di.registrySubkey);
                Trace.TraceInformation("IDUU-Install: Available Package Date: " + di.availablePackageDate);
                Trace.TraceInformation("IDUU-Install: Available Package Version: " + di.availablePackageVersion);

                // Write the package version and date to the target regkey again, in case the installer removed/rewrote it:
                pnpRegKey.SetValue("PackageDate", di.availablePackageDate);
                pnpRegKey.SetValue("PackageVersion", di.availablePackageVersion);
                pnpRegKey.Close();

                Trace.TraceInformation("IDUU-Install: Success writing package data.  Exiting.");

                // If we got this far, consider the installation successful:
                di.IsInstallSuccessful = true;

                return di;
            }
            catch (Exception exception)
            {
                Trace.TraceError(string.Format("IDUU-Install: Installation failed with exception: {0}", exception.ToString()));
                throw exception;
            }
        }

        /// <summary>
        /// install method for other  type file
        /// </summary>
        /// <param name="di">Drivet Info</param>
        private static void InstallOtherTypeFile(DriverInfo di)
        {
            Process installProcess = new Process();
            List<Process> otherProcess = new List<Process>();

            installProcess.StartInfo.FileName = di.availablePackagePath + @"\" + di.availablePackageName;
            // an MSI package is no program: Windows Installer installs it
            if (di.availablePackageName.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
                installProcess.StartInfo.Arguments = "/i \"" + installProcess.StartInfo.FileName + "\"";
                installProcess.StartInfo.FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
            }
            installProcess.StartInfo.UseShellExecute = false;
            installProcess.StartInfo.CreateNoWindow = true;
            installProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            installProcess.StartInfo.Verb = "runas";
            installProcess.StartInfo.WorkingDirectory = di.availablePackagePath;
            installProcess.Start();

            int installerProcessId = installProcess.Id;
            installProcess.WaitForExit();
            Trace.TraceInformation("IDUU-Install: Main process exit with ErrorCode = {0}", installProcess.ExitCode);

            //Get Child process of initial exe process to monitor
            ManagementObjectSearcher moSearch = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", installerProcessId));
            foreach (ManagementObject mo in moSearch.Get())
            {
                try
                {
                    otherProcess.Add(Process.GetProcessById(Convert.ToInt32(mo["ProcessID"])));
                }
                catch (ArgumentException)
                {
                    // the child process exited after the query
                }
            }

            //Wait till all child process exit 
            foreach (Process process in otherProcess)
            {
                if (!process.HasExited)
                {
                    process.WaitForExit();
                }
                Trace.TraceInformation("IDUU-Install: Child process exit with ErrorCode = {0}", process.ExitCode);
                process.Dispose();
            }

            Trace.TraceInformation("IDUU-Install: Child processes exit");
            installProcess.Dispose();
        }

        /// <summary>
        /// Install method for zip type file
        /// </summary>
        /// <param name="di">Driver info</param>
        private static void InstallZipTypeFile(DriverInfo di)
        {
            Process installProcess = new Process();

            string zipFile = di.availablePackagePath + @"\" + di.availablePackageName;
            string targetpath = di.availablePackagePath + @"\extract";

            // if extract folder is available, delete it
            if (Directory.Exists(targetpath))
            {
                Directory.Delete(targetpath, true);
            }

            // extract the zip file to extracted folder
            System.IO.Compression.ZipFile.ExtractToDirectory(zipFile, targetpath);
            Trace.TraceInformation(string.Format("IDUU-Install: zip file extraction success to path: {0}", targetpath));

            //Check if setup.exe available in the extracted path
            string[] exefiles = Directory.GetFiles(targetpath, "setup.exe", SearchOption.AllDirectories);

            if (exefiles.Any())
            {
                Trace.TraceInformation("IDUU-Install: IDUU was able to find setup.exe in extracted zip file");
                installProcess.StartInfo.FileName = exefiles.FirstOrDefault();
            }
            else
            {
                Trace.TraceInformation("IDUU-Install: IDUU was NOT able to find setup.exe in extracted zip file");

                //if setup.exe not available then check for any exe file available in the extracted path 
                exefiles = Directory.GetFiles(targetpath, "*.exe", SearchOption.AllDirectories);
                installProcess.StartInfo.FileName = exefiles.FirstOrDefault();
                Trace.TraceInformation(string.Format("IDUU-Install: Trying to run file - {0} from {1} file(s)", installProcess.StartInfo.FileName, string.Join(",", exefiles)));
            }

            installProcess.StartInfo.UseShellExecute = false;
            installProcess.StartInfo.Arguments = installProcess.StartInfo.Arguments.Replace(@"%IDUULOGFILEFOLDER%", di.logFileDirectory);
            Trace.TraceInformation("IDUU-Install: Command line parameters: " + installProcess.StartInfo.Arguments);

            installProcess.StartInfo.CreateNoWindow = true;
            installProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            installProcess.StartInfo.Verb = "runas";

            try
            {
                installProcess.Start();
                installProcess.WaitForExit();
            }
            finally
            {
                installProcess.Dispose();

                // delete the extracted folder
                if (Directory.Exists(targetpath))
                {
                    Directory.Delete(targetpath, true);
                }
            }
        }

        /// <summary>
        /// Check if driver and package update is successfull
        /// </summary>
        /// <param name="di">Driver info</param>
        /// <param name="historyDriverVersion">History driver version data</param>
        /// <param name="historyPackageVersion">History package version data</param>
        /// <returns></returns>
        private bool IsDriverSuccessfullyInstalled(DriverInfo di, string historyDriverVersion, string historyPackageVersion)
        {
            bool isInstallSuccessful = false;

            // If driver version after installation is same or lager than the driver version before installation
            // Then installation is considered successful
            if (!String.IsNullOrWhiteSpace(di.VersionAfterInstallation) && !String.IsNullOrWhiteSpace(di.VersionBeforeInstallation))
            {
                if (new Version(di.VersionAfterInstallation).CompareTo(new Version(di.VersionBeforeInstallation)) >= 0)
                {
                    isInstallSuccessful = true;
                }
            }

            return isInstallSuccessful;
        }

        /// <summary>
        /// Get driver info based on the Hardware Id and driver class guid
        /// </summary>
        /// <param name="hwSignature">Hardware Id to get driver Info</param>
        /// <param name="driverClassGUID">driver class guid to get driver Info</param>
        /// <returns></returns>
        private DriverInfo GetDriverInfo(string hwSignature, string driverClassGUID)
        {
            List<DriverInfo> driversList = new List<DriverInfo>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Win32_PnPSignedDriver"));
            ManagementObjectCollection collection = searcher.Get();
            DriverInfo di;
            foreach (ManagementObject driver in collection)
            {
                di = new DriverInfo();
                di.currentDriverDescription = driver["DriverName"] != null ? driver["DriverName"].ToString() : String.Empty;
                di.currentDriverDate = driver["DriverDate"] != null ? driver["DriverDate"].ToString() : String.Empty;
                di.currentDriverVersion = driver["DriverVersion"] != null ? driver["DriverVersion"].ToString() : String.Empty;
                di.hwSignature = driver["HardWareID"] != null ? driver["HardWareID"].ToString() : string.Empty;
                di.DriverClassGUID = driver["ClassGuid"] != null ? driver["ClassGuid"].ToString() : String.Empty;
                di.currentDriverManufacturer = driver["Manufacturer"] != null ? driver["Manufacturer"].ToString() : String.Empty;
                di.infFile = driver["InfName"] != null ? Environment.GetEnvironmentVariable("windir") + "\\Inf\\" + driver["InfName"].ToString() : String.Empty;
                driversList.Add(di);
            }
            collection.Dispose();
            searcher.Dispose();

            // hwSignature holds one hardware id or several joined by '|'
            return driversList.Where(driver => hwSignature.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Any(s => driver.hwSignature.Contains(s)) && driver.DriverClassGUID.Contains(driverClassGUID)).FirstOrDefault();
        }
    }
}
