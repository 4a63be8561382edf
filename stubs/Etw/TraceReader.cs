// Stand-in for ETW's trace reader (OpenTrace/ProcessTrace over a kernel .etl file): the traces here
// are plain text, written by KernelLogger and by whatever stands in for the kernel.
//
// Format: a header line "DiskTrace <boot disk number>", then one disk I/O event per line,
//   <completion time> <duration> <size> <byte offset> <type> <disk number>
// separated by blanks: completion time in microseconds since 1601-01-01 UTC, duration in
// microseconds, size and byte offset in bytes, type read, write or flush, disk number as Windows
// numbers disks. Example:
//   DiskTrace 0
//   13350000000000000 120 4096 1048576 read 0
// A file that is missing or breaks the format cannot be read: Read throws.
using System;
using System.Collections.Generic;
using System.IO;

namespace Etw
{
	public enum DiskIoType { Read, Write, Flush }

	public class DiskIoRecord
	{
		public long CompletionTime;
		public long Duration;
		public long Size;
		public long ByteOffset;
		public DiskIoType Type;
		public int DiskNumber;
	}

	public class TraceFile
	{
		public int BootDiskNumber;
		public List<DiskIoRecord> Records = new List<DiskIoRecord>();
	}

	public static class TraceReader
	{
		public const string Header = "DiskTrace";

		public static TraceFile Read(string path)
		{
			string file = KernelLogger.HostPath(path);
			string[] lines = File.ReadAllLines(file);
			string[] header = lines.Length > 0 ? lines[0].Split(' ') : new string[0];
			if (header.Length != 2 || header[0] != Header)
				throw new InvalidDataException(file + " is not a kernel trace: no \"" + Header + " <boot disk>\" header");
			TraceFile trace = new TraceFile { BootDiskNumber = int.Parse(header[1]) };
			for (int i = 1; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0)
					continue;
				string[] f = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				DiskIoType type;
				if (f.Length != 6 || !Enum.TryParse(f[4], true, out type))
					throw new InvalidDataException(file + " line " + (i + 1) + ": not a disk I/O event");
				trace.Records.Add(new DiskIoRecord
				{
					CompletionTime = long.Parse(f[0]), Duration = long.Parse(f[1]), Size = long.Parse(f[2]),
					ByteOffset = long.Parse(f[3]), Type = type, DiskNumber = int.Parse(f[5])
				});
			}
			return trace;
		}
	}
}
