using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Etw;

namespace DiskTraceCPP;

/// <summary>
/// The half of the wrapper that drives event tracing: the kernel logger, the trace reader and the
/// queue of disk I/O records that TraceStatisticsCS sorts and drains. Paths come in as
/// NUL-terminated ASCII. A failure keeps its message for getExceptionErrorMessage and throws
/// SEHException, which the callers turn into DiskTraceCSException.
/// </summary>
public unsafe partial class DiskTraceCPPClass
{
	List<DiskIoRecord> records = new List<DiskIoRecord>();
	int firstRecord; // records before this index are removed
	bool traceRead;
	IntPtr exceptionErrorMessage;

	public void startTrace(sbyte* path)
	{
		string file = new string(path);
		Call(() => KernelLogger.Start(file));
	}

	// Stopping when no kernel logger runs is not an error: callers stop any earlier trace.
	public void stopTrace()
	{
		Call(() => { if (KernelLogger.Query() != null) KernelLogger.Stop(); });
	}

	// True when a kernel logger runs whose file is not in the folder of path.
	public bool otherKernelTracingExists(sbyte* path)
	{
		string file = new string(path);
		bool exists = false;
		Call(() =>
		{
			string folder = System.IO.Path.GetDirectoryName(KernelLogger.HostPath(file));
			string running = KernelLogger.Query();
			exists = running != null && System.IO.Path.GetDirectoryName(running) != folder;
		});
		return exists;
	}

	// ControlTrace's codes: 0 query, 1 stop, 3 flush the running kernel logger (2, update, takes
	// the new file name through controlTraceFilenameUpdate).
	public void controlTraceStopQueryFlush(int controlCode)
	{
		Call(() =>
		{
			switch (controlCode)
			{
				case 0: KernelLogger.Require(); break;
				case 1: KernelLogger.Stop(); break;
				case 3: KernelLogger.Flush(); break;
				default: throw new ArgumentException("Unknown trace control code " + controlCode);
			}
		});
	}

	public void controlTraceFilenameUpdate(sbyte* path)
	{
		string file = new string(path);
		Call(() => KernelLogger.UpdateFileName(file));
	}

	// Appends the trace's disk I/O records to the queue; the first trace read gives the boot disk.
	public void readTraceFile(sbyte* path)
	{
		string file = new string(path);
		Call(() =>
		{
			TraceFile trace = TraceReader.Read(file);
			DriveGeometry drive = DriveGeometry.Of(file);
			if (!traceRead)
			{
				Module1.jl = trace.BootDiskNumber;
				traceRead = true;
			}
			Module1.jh = drive.BytesPerSector;
			Module1.jg = drive.SectorsPerCluster;
			Module1.jf = drive.FreeClusters;
			Module1.je = drive.TotalClusters;
			records.AddRange(trace.Records);
		});
	}

	// Orders the remaining records by completion time.
	public void sortAllRecords()
	{
		records = records.Skip(firstRecord).OrderBy(r => r.CompletionTime).ToList();
		firstRecord = 0;
	}

	public int getNumberOfRecords() => records.Count - firstRecord;

	public long getFirstRecord_Timestamp() => First().CompletionTime;

	public long getFirstRecord_TransferDuration() => First().Duration;

	public long getFirstRecord_TransferSize() => First().Size;

	public int getFirstRecord_IOType() => (int)First().Type;

	public long getFirstRecord_ByteOffset() => First().ByteOffset;

	public void removeFirstRecord()
	{
		First();
		firstRecord++;
	}

	public bool getLidSwitch() => PowerCapabilities.LidSwitch();

	public bool getLongTermBatteries() => PowerCapabilities.LongTermBatteries();

	public sbyte* getExceptionErrorMessage() => (sbyte*)exceptionErrorMessage;

	DiskIoRecord First()
	{
		DiskIoRecord record = null;
		Call(() =>
		{
			if (getNumberOfRecords() == 0)
				throw new InvalidOperationException("No trace records are left");
			record = records[firstRecord];
		});
		return record;
	}

	void Call(Action call)
	{
		try
		{
			call();
		}
		catch (Exception exception)
		{
			Marshal.FreeHGlobal(exceptionErrorMessage);
			exceptionErrorMessage = Marshal.StringToHGlobalAnsi(exception.Message);
			throw new SEHException(exception.Message);
		}
	}
}
