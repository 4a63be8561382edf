using System;

namespace Driver_Manager
{
    /// <summary>
    /// An operating system of the driver service's OS list.
    /// </summary>
    public struct OS
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public bool Is64Bit { get; set; }
        public bool IsServer { get; set; }
    }

    /// <summary>
    /// A board: its service id and name, and the model name read from the host.
    /// </summary>
    public struct Motherboard
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
    }

    /// <summary>
    /// A product line (chipset) of the driver service.
    /// </summary>
    public struct Chipset
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One version of the program offered for self-update.
    /// </summary>
    public class IduuVersionDetails
    {
        public Version VersionNumber { get; set; }
        public bool IsCriticalUpdate { get; set; }
        public string DownloadUrl { get; set; }
        public string LaunchFilePath { get; set; }
        public bool Is32BitApp { get; set; }
    }

    /// <summary>
    /// Thrown after an install that needs an immediate reboot: no further driver is installed.
    /// </summary>
    public class ImmediateRebootException : Exception
    {
        public ImmediateRebootException()
            : base("An immediate reboot is required")
        {
        }
    }
}
