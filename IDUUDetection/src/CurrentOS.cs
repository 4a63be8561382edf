using System;
using System.Linq;
using System.Management;

namespace IDUUDetection
{
    /// <summary>
    /// Facts about the running operating system that Environment does not give.
    /// </summary>
    public static class CurrentOS
    {
        /// <summary>
        /// True on a server edition: Win32_OperatingSystem's ProductType is 2 (domain controller)
        /// or 3 (server); 1 is a workstation.
        /// </summary>
        public static bool IsWindowsServer()
        {
            ManagementObject os = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get().FirstOrDefault();
            return os != null && os["ProductType"] != null && Convert.ToInt32(os["ProductType"]) != 1;
        }
    }
}
