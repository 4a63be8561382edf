// Stand-ins for the Windows calls DiskTraceCPPClass made about its machine: GetDiskFreeSpace
// (drive geometry, from statvfs of the file system that holds a path) and the power capabilities'
// lid switch and long-term batteries (from /sys and /proc).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Etw
{
	public class DriveGeometry
	{
		public uint BytesPerSector;
		public uint SectorsPerCluster;
		public uint FreeClusters;
		public uint TotalClusters;

		[DllImport("libc", SetLastError = true)]
		static extern int statvfs(string path, ulong[] buf);

		/// <summary>Geometry of the file system that holds path; a cluster is its fragment size.</summary>
		public static DriveGeometry Of(string path)
		{
			// struct statvfs: f_bsize, f_frsize, f_blocks, f_bfree, f_bavail, ... (unsigned longs).
			ulong[] buf = new ulong[16];
			string file = KernelLogger.HostPath(path);
			if (statvfs(file, buf) != 0)
				throw new IOException("statvfs failed for " + file + " (errno " + Marshal.GetLastWin32Error() + ")");
			const uint sector = 512;
			return new DriveGeometry
			{
				BytesPerSector = sector,
				SectorsPerCluster = (uint)Math.Max(1, buf[1] / sector),
				FreeClusters = (uint)Math.Min(buf[4], uint.MaxValue),
				TotalClusters = (uint)Math.Min(buf[2], uint.MaxValue)
			};
		}
	}

	public static class PowerCapabilities
	{
		/// <summary>An ACPI lid device (PNP0C0D) or a lid button under /proc/acpi.</summary>
		public static bool LidSwitch()
		{
			return Entries("/sys/bus/acpi/devices").Any(d => Path.GetFileName(d).StartsWith("PNP0C0D"))
				|| Entries("/proc/acpi/button/lid").Any();
		}

		/// <summary>A system battery: a power supply of type Battery that powers the system (not a
		/// device's own battery, nor a UPS, whose batteries are short-term).</summary>
		public static bool LongTermBatteries()
		{
			return Entries("/sys/class/power_supply").Any(d => Read(d + "/type") == "Battery" && Read(d + "/scope") != "Device");
		}

		static string[] Entries(string dir)
		{
			return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir) : new string[0];
		}

		static string Read(string file)
		{
			return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
		}
	}
}
