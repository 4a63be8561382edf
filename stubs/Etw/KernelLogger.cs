// Stand-in for ETW's "NT Kernel Logger" session (StartTrace, ControlTrace stop/query/flush/update),
// which Linux lacks. The session is machine-wide and outlives the process that started it, so its
// state is a file in a state folder: ETW_STATE_DIR, or /var/lib/etw-standin when that is unset. The
// file holds the path of the trace the logger writes. Starting writes the trace's header (see
// TraceReader); the disk I/O events are appended to the file in TraceReader's format by whatever
// stands in for the kernel. Windows paths (backslashes) are mapped to this machine's.
using System;
using System.IO;
using System.Linq;

namespace Etw
{
	public static class KernelLogger
	{
		public const string SessionName = "NT Kernel Logger";

		static string StateFile
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("ETW_STATE_DIR");
				return Path.Combine(string.IsNullOrEmpty(folder) ? "/var/lib/etw-standin" : folder, SessionName);
			}
		}

		public static string HostPath(string path)
		{
			return Path.GetFullPath(path.Replace('\\', '/'));
		}

		/// <summary>The file the running logger writes, or null when no kernel logger runs.</summary>
		public static string Query()
		{
			return File.Exists(StateFile) ? File.ReadAllText(StateFile).Trim() : null;
		}

		public static void Start(string logFile)
		{
			if (Query() != null)
				throw new InvalidOperationException(SessionName + " is already running (writing " + Query() + ")");
			Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
			File.WriteAllText(StateFile, Open(logFile));
		}

		public static void Stop()
		{
			Require();
			File.Delete(StateFile);
		}

		public static void Flush()
		{
			// Events reach the file as they are written, so no buffer is left to flush: the running
			// logger's file must still be there.
			if (!File.Exists(Require()))
				throw new FileNotFoundException(SessionName + " lost its log file", Query());
		}

		public static void UpdateFileName(string logFile)
		{
			Require();
			File.WriteAllText(StateFile, Open(logFile));
		}

		/// <summary>The file the running logger writes; throws when no kernel logger runs.</summary>
		public static string Require()
		{
			return Query() ?? throw new InvalidOperationException(SessionName + " is not running");
		}

		// Creates the log file with its header and returns its full path.
		static string Open(string logFile)
		{
			string path = HostPath(logFile);
			File.WriteAllText(path, TraceReader.Header + " " + BootDiskNumber() + "\n");
			return path;
		}

		// Disks are numbered as Windows numbers them, in order; the boot disk holds the root file
		// system (0 when that is not a disk of this machine, e.g. in a container).
		static int BootDiskNumber()
		{
			string[] disks = Directory.Exists("/sys/block")
				? Directory.GetDirectories("/sys/block").Where(d => Directory.Exists(d + "/device")).Select(Path.GetFileName).OrderBy(d => d, StringComparer.Ordinal).ToArray()
				: new string[0];
			string root = File.ReadAllLines("/proc/mounts").Select(l => l.Split(' ')).Where(f => f.Length > 1 && f[1] == "/").Select(f => f[0]).LastOrDefault() ?? "";
			return Math.Max(0, Array.FindIndex(disks, d => root.StartsWith("/dev/" + d)));
		}
	}
}
