using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Microsoft.Win32;
using DiskTraceCPP; // For DiskTraceCPP class, regsvr32 DiskTraceCPP.dll, set as Reference, Copy Local = false;

namespace DiskTraceCS
{

	/// <summary>
	/// Drives disk tracing through the native wrapper: a boot trace configured in the registry plus
	/// a standard trace, both writing .etl files into temp, later moved to analyze and summarised
	/// into one CSV.
	/// </summary>
	public class DiskTraceCSClass
	{
		public const int int_EVENT_TRACE_CONTROL_QUERY = 0;
		public const int int_EVENT_TRACE_CONTROL_STOP = 1;
		public const int int_EVENT_TRACE_CONTROL_UPDATE = 2;
		public const int int_EVENT_TRACE_CONTROL_FLUSH = 3;

		/// <summary>
		/// Full paths of the tracefiles in analyze; only set by system_stop and
		/// daily_trace_analysis, and must be set before generateStatisticsFile reads it.
		/// </summary>
		public String[] analyze_tracefiles;

		public String current_timestamp_filename = "";
		public String current_timestamp_fullpath = "";
		public String future_timestamp_filename = "";
		public String future_timestamp_fullpath = "";
		public String analysis_summary_filename = "";
		public String analysis_summary_fullpath = "";

		public String working_directory = ""; // Everything will be relative to this path
		public String temp_directory = "";
		public String analyze_directory = "";
		public String completed_directory = "";
		public String completed_directory_current_timestamp = "";

		// The constructor
		public DiskTraceCSClass(String working_folder_path)
		{
			working_directory = working_folder_path;
			directoryBuilder();
		}

		// Start disk_tracing
		public void system_start(bool override_tracing)
		{
			// The check runs before anything is started or stopped, so a refusal leaves the
			// registry and any running trace untouched.
			bool tracingExistsQ = OtherKernelTracingExists();
			if (!(override_tracing) && tracingExistsQ)
			{
				throw new DiskTraceCSException("Kernel Tracing already exists on this platform, disabling DiskTrace");
			}
			// Order matters: the registry boot logger is set up first, then the current standard
			// trace is stopped so startTrace can begin a new one under this run's timestamped file
			// name.
			startBootTrace();
			stopTrace(); // Need to stop any arbitrary traces. The boot trace will stop after 50 buffers are written
			startTrace();
		}

		// Stop the boot trace and the standard trace, move all tracefiles from temp into analyze,
		// generate the DiskTrace_Statistics.csv file, then move the tracefiles to our timestamped directory in completed
		// (debug output) or delete them, and finally remove temp
		public void system_stop(bool override_tracing, bool debug_output)
		{
			// Same guard as system_start; with override_tracing true the check still runs, but its
			// result is ignored.
			bool tracingExistsQ = OtherKernelTracingExists();
			if (!(override_tracing) && tracingExistsQ)
			{
				throw new DiskTraceCSException("Kernel Tracing already exists on this platform, disabling DiskTrace");
			}

			if (debug_output)
			{
				// The timestamped completed folder must exist before the debug branch deletes and
				// moves files into it.
				completedDirectoryBuilder();
			}


			// Kill boot trace by deleting registry key
			stopBootTrace();
			// We need to stop the standard trace currently running so we can move to analysis
			stopTrace();

			// Grab the names of all files (just the filename itself, not the preceding path) in temp and move them to analyze
			string[] temp_filenames = Directory.GetFiles(temp_directory).Select(path => Path.GetFileName(path)).ToArray();
			// Every file in temp moves, including the just-stopped standard trace, because both
			// traces were stopped above. File.Move throws if a file of the same name is already in
			// analyze.
			foreach (string tempFilename in temp_filenames)
			{
				File.Move(temp_directory + @"\" + tempFilename, analyze_directory + @"\" + tempFilename);
			}
			// I need an updated record of all of the tracefiles located in the analyzeDirectory
			analyze_tracefiles = Directory.GetFiles(analyze_directory);

			// Reads analyze_tracefiles, so it must come after the refresh above. Writes nothing
			// when the traces hold no read, write or flush operations.
			generateStatisticsFile();

			// The output gets copied to completed\current_timestamp only if debug_output == true
			if (debug_output)
			{
				string[] analyze_filenames = Directory.GetFiles(analyze_directory).Select(path => Path.GetFileName(path)).ToArray();
				foreach (string analyzeFilename in analyze_filenames)
				{
					// The statistics CSV is copied rather than moved, so it stays in analyze and
					// later runs keep appending to it.
					if (analyzeFilename != analysis_summary_filename)
					{
						// File.Delete does nothing when the file is absent, and clearing the
						// target lets File.Move succeed when the name already exists.
						File.Delete(completed_directory_current_timestamp + @"\" + analyzeFilename);
						File.Move(analyze_directory + @"\" + analyzeFilename, completed_directory_current_timestamp + @"\" + analyzeFilename);
					}
					else
					{
						// File.Copy without overwrite throws if the CSV is already in this
						// timestamped folder.
						File.Copy(analyze_directory + @"\" + analyzeFilename, completed_directory_current_timestamp + @"\" + analyzeFilename);
					}
				}
			}
			else
			{
				string[] analyze_filenames = Directory.GetFiles(analyze_directory).Select(path => Path.GetFileName(path)).ToArray();
				foreach (string analyzeFilename in analyze_filenames)
				{
					if (analyzeFilename != analysis_summary_filename)
					{
						// Without debug output the tracefiles are dropped once analysed; only the
						// cumulative CSV remains.
						File.Delete(analyze_directory + @"\" + analyzeFilename);
					}
				}
			}

			// Directory.Delete without recursion throws unless temp is empty, which holds only
			// because every file was moved out above.
			Directory.Delete(temp_directory);
		}

		// Both the tracing AND the analysis will occur on OS Resume
		public void daily_trace_analysis(bool override_tracing, bool debug_output)
		{
			// Restarts tracing and analyses everything except the standard trace that was just
			// restarted, leaving temp in place.
			bool tracingExistsQ = OtherKernelTracingExists();
			if (!(override_tracing) && tracingExistsQ)
			{
				throw new DiskTraceCSException("Kernel Tracing already exists on this platform, disabling DiskTrace");
			}

			if (debug_output)
			{
				completedDirectoryBuilder();
			}

			// Restarting first means the previous standard trace is closed and can be moved, while
			// the new one keeps the current name.
			startBootTrace();
			stopTrace(); // Need to stop any arbitrary traces. The boot trace will stop after 50 buffers are written
			startTrace();

			string[] temp_filenames = Directory.GetFiles(temp_directory).Select(path => Path.GetFileName(path)).ToArray();
			foreach (string tempFilename in temp_filenames)
			{
				// Don't touch our standard trace, it is PROBABLY continuing to run!
				if (tempFilename != current_timestamp_filename)
				{
					// Both earlier standard traces and boot traces qualify, since only the file
					// named with this run's timestamp is skipped.
					File.Move(temp_directory + @"\" + tempFilename, analyze_directory + @"\" + tempFilename);
				}
			}

			// I need an updated record of all of the tracefiles located in the analyzeDirectory
			analyze_tracefiles = Directory.GetFiles(analyze_directory);

			generateStatisticsFile();

			if (debug_output)
			{
				// Same archiving as system_stop; the CSV stays in analyze and the other files go
				// to the timestamped folder.
				string[] analyze_filenames = Directory.GetFiles(analyze_directory).Select(path => Path.GetFileName(path)).ToArray();
				foreach (string analyzeFilename in analyze_filenames)
				{
					if (analyzeFilename != analysis_summary_filename)
					{
						File.Delete(completed_directory_current_timestamp + @"\" + analyzeFilename);
						File.Move(analyze_directory + @"\" + analyzeFilename, completed_directory_current_timestamp + @"\" + analyzeFilename);
					}
					else
					{
						File.Copy(analyze_directory + @"\" + analyzeFilename, completed_directory_current_timestamp + @"\" + analyzeFilename);
					}
				}
			}
			else
			{
				string[] analyze_filenames = Directory.GetFiles(analyze_directory).Select(path => Path.GetFileName(path)).ToArray();
				foreach (string analyzeFilename in analyze_filenames)
				{
					if (analyzeFilename != analysis_summary_filename)
					{
						File.Delete(analyze_directory + @"\" + analyzeFilename);
					}
				}
			}
		}


		// analyze_all will assume that all *.etl files in the temp directory will be tracefiles ready for analysis
		// "max_filesize_MB" is specifically checked for to make sure enough data has been captured to enable analysis
		public void analyze_all(bool override_tracing, bool debug_output, int max_filesize_MB)
		{
			// When temp is too small nothing happens: no trace is restarted and no statistics are
			// written.
			if (tempFilesAreLargeEnoughToAnalyze(max_filesize_MB))
			{
				daily_trace_analysis(override_tracing, debug_output);
			}
		}		


		// Return false if the sum of the size of all tracefiles in temp is less than max_filesize_MB
		// Set max_filesize_MB to 0 to disable this function
		public bool tempFilesAreLargeEnoughToAnalyze(int max_filesize_MB)
		{
			// A value of 0 skips the check. A negative value never returns false, because the
			// quotient is never negative.
			if (max_filesize_MB != 0)
			{
				string[] temp_in_analyze_tracefiles = Directory.GetFiles(temp_directory);
				long file_size_B_temp = 0;
				// A megabyte is considered 1000^2 in this case
				foreach (string temp_analyze_tracefile in temp_in_analyze_tracefiles)
				{
					FileInfo temp_analyze_fileinfo = new FileInfo(temp_analyze_tracefile);
					file_size_B_temp += temp_analyze_fileinfo.Length;
				}
				// Integer division truncates, so 2,999,999 bytes count as 2 MB: a limit of 3
				// returns false and a limit of 2 returns true.
				if (max_filesize_MB > (file_size_B_temp / (1000 * 1000)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the GlobalLogger registry settings the kernel reads at the next boot to log disk
		/// I/O to future_timestamp_fullpath.
		/// </summary>
		public void startBootTrace()
		{
			RegistryKey registry_key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\WMI\GlobalLogger");
			registry_key.SetValue("Start", 1, RegistryValueKind.DWord);
			// Stored as an arithmetic expression: it resolves to 5, and 230 likewise to 1.
			registry_key.SetValue("LogFileMode", (6 - 1), RegistryValueKind.DWord);
			// 32 bytes are written with only byte 1 set; the comment on the next line gives the
			// flag this sets.
			byte[] enableKernelFlags = new byte[32];
			enableKernelFlags[1] = 1; // Sets EnableFlags = 0x0100, which is EVENT_TRACE_FLAG_DISK_IO
			registry_key.SetValue("EnableKernelFlags", enableKernelFlags, RegistryValueKind.Binary);
			registry_key.SetValue("BufferSize", 1024, RegistryValueKind.DWord); // We can change this value if 1024 KB buffer size is too big...
			// Equal minimum and maximum fix the buffer count at 50, and with 1024 KB buffers that
			// bounds the boot trace at about 50 MB.
			registry_key.SetValue("MinimumBuffers", 50, RegistryValueKind.DWord);
			registry_key.SetValue("MaximumBuffers", 50, RegistryValueKind.DWord);
			registry_key.SetValue("ClockType", (2 - 1), RegistryValueKind.DWord);
			// The boot file name carries a timestamp one second ahead, so it cannot collide with
			// the standard trace named from the current time.
			registry_key.SetValue("FileName", future_timestamp_fullpath, RegistryValueKind.String);
			registry_key.Close();
		}
		/// <summary>
		/// DeleteSubKeyTree throws ArgumentException if the key is already absent, so calling stop
		/// twice without a start fails.
		/// </summary>
		public void stopBootTrace()
		{
			// DeleteSubKeyTree will delete the entire subkey at once. Use this instead of having to call each DeleteValueName
			Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\WMI\GlobalLogger");
		}


		/// <summary>
		/// The native side expects a null-terminated narrow string, hence the appended NUL; ASCII
		/// turns any non-ASCII character in the path into '?'.
		/// </summary>
		public unsafe void startTrace()
		{
			DiskTraceCPP.DiskTraceCPPClass DiskTraceCPP_instance = new DiskTraceCPP.DiskTraceCPPClass();
			try
			{
				byte[] path_bytes = Encoding.ASCII.GetBytes(current_timestamp_fullpath + "\0");
				// Pinning keeps the GC from moving the buffer while native code holds the pointer;
				// the pointer is only valid inside this block.
				fixed (byte* path_pointer = path_bytes)
				{
					DiskTraceCPP_instance.startTrace((sbyte*)path_pointer);
				}
			}
			catch (System.Runtime.InteropServices.SEHException exception)
			{
				// CPP itself does not catch exceptions, so catch it here
				DiskTraceCPPExceptionHandler(DiskTraceCPP_instance, exception);
			}
		}
		public void stopTrace()
		{
			DiskTraceCPP.DiskTraceCPPClass DiskTraceCPP_instance = new DiskTraceCPP.DiskTraceCPPClass();
			try
			{
				DiskTraceCPP_instance.stopTrace();
			}
			catch (System.Runtime.InteropServices.SEHException exception)
			{
				// CPP itself does not catch exceptions, so catch it here
				DiskTraceCPPExceptionHandler(DiskTraceCPP_instance, exception);
			}
		}

		/// <summary>
		/// Any native failure becomes a DiskTraceCSException, so this returns false only when the
		/// native call completed.
		/// </summary>
		public unsafe bool OtherKernelTracingExists()
		{
			bool otherKernelTracingExistsQ = false;
			DiskTraceCPP.DiskTraceCPPClass DiskTraceCPP_instance = new DiskTraceCPP.DiskTraceCPPClass();
			try
			{
				byte[] path_bytes = Encoding.ASCII.GetBytes(current_timestamp_fullpath + "\0");
				fixed (byte* path_pointer = path_bytes)
				{
					otherKernelTracingExistsQ = DiskTraceCPP_instance.otherKernelTracingExists((sbyte*)path_pointer);
				}
			}
			catch (System.Runtime.InteropServices.SEHException exception)
			{
				// CPP itself does not catch exceptions, so catch it here
				DiskTraceCPPExceptionHandler(DiskTraceCPP_instance, exception);
			}
			return otherKernelTracingExistsQ;
		}

		/// <summary>
		/// Every native call here uses a fresh wrapper instance, so the error message read on
		/// failure belongs to that same instance.
		/// </summary>
		public void ControlTraceStopQueryFlush(int int_CONTROL_CODE)
		{
			DiskTraceCPP.DiskTraceCPPClass DiskTraceCPP_instance = new DiskTraceCPP.DiskTraceCPPClass();
			try
			{
				DiskTraceCPP_instance.controlTraceStopQueryFlush(int_CONTROL_CODE);
			}
			catch (System.Runtime.InteropServices.SEHException exception)
			{
				// CPP itself does not catch exceptions, so catch it here
				DiskTraceCPPExceptionHandler(DiskTraceCPP_instance, exception);
			}
		}

		// ETW: Another program called StartTrace, so I will try to update the file name of THAT logger
		public unsafe void ControlTraceFilenameUpdate()
		{
			DiskTraceCPP.DiskTraceCPPClass DiskTraceCPP_instance = new DiskTraceCPP.DiskTraceCPPClass();
			try
			{
				byte[] path_bytes = Encoding.ASCII.GetBytes(current_timestamp_fullpath + "\0");
				fixed (byte* path_pointer = path_bytes)
				{
					DiskTraceCPP_instance.controlTraceFilenameUpdate((sbyte*)path_pointer);
				}
			}
			catch (System.Runtime.InteropServices.SEHException exception)
			{
				// CPP itself does not catch exceptions, so catch it here
				DiskTraceCPPExceptionHandler(DiskTraceCPP_instance, exception);
			}
		}

		// Using the working directory string passed in during construction, 
		// Build all sub-directory strings, and then create all sub-directories
		private void directoryBuilder()
		{
			// All paths are joined with a literal backslash, so working_directory must not end
			// with one or the paths get a doubled separator.
			temp_directory = working_directory + @"\temp"; // Boot and standard traces are written here
			analyze_directory = working_directory + @"\analyze"; // Tracefiles ready for analysis and the statistics file are placed here
			completed_directory = working_directory + @"\completed"; // Only contains directories of dates. Creation of timestamped directory will include our timestamp 

			// Build the standard and boot trace filenames using timestamps now
			timestampFilenameBuilder();

			// Don't assume any sub-directories will exist. Create all sub-directories
			if (!Directory.Exists(temp_directory))
			{
				Directory.CreateDirectory(temp_directory);
				// Checking again after CreateDirectory turns a silent failure into a message
				// naming the directory.
				if (!Directory.Exists(temp_directory))
				{
					throw new DiskTraceCSException("DiskTraceCSEXE.exe was unable to create the following directory: " + temp_directory);
				}
			}

			if (!Directory.Exists(analyze_directory))
			{
				Directory.CreateDirectory(analyze_directory);
				if (!Directory.Exists(analyze_directory))
				{
					throw new DiskTraceCSException("DiskTraceCSEXE.exe was unable to create the following directory: " + analyze_directory);
				}
			}

			analysisFilenameBuilder();
		}

		// The completed subdirectory and its children timestamped directory will not be created for all cases
		private void completedDirectoryBuilder()
		{
			if (!Directory.Exists(completed_directory))
			{
				Directory.CreateDirectory(completed_directory);
				if (!Directory.Exists(completed_directory))
				{
					throw new DiskTraceCSException("DiskTraceCSEXE.exe was unable to create the following directory: " + completed_directory);
				}
			}

			// One folder per instance timestamp; a second debug run in the same second reuses it.
			if (!Directory.Exists(completed_directory_current_timestamp))
			{
				Directory.CreateDirectory(completed_directory_current_timestamp);
				if (!Directory.Exists(completed_directory_current_timestamp))
				{
					throw new DiskTraceCSException("DiskTraceCSEXE.exe was unable to create the following directory: " + completed_directory_current_timestamp);
				}
			}

		}


		private void timestampFilenameBuilder()
		{
			// Get timestamp and an estimated future timestamp for boot trace temp filename
			DateTime currentTime = System.DateTime.Now;
			// The one-second offset only separates the boot file name from the standard one; it
			// doesn't predict boot time.
			DateTime futureTime = currentTime.AddSeconds(1);

			// Set each desired full file path accordingly 
			current_timestamp_filename = currentTime.Year.ToString("D4") + "_" + currentTime.Month.ToString("D2") + "_" +
										currentTime.Day.ToString("D2") + "__" +
										currentTime.Hour.ToString("D2") + "_" + currentTime.Minute.ToString("D2") + "_" +
										currentTime.Second.ToString("D2") + "_standard.etl";
			future_timestamp_filename = futureTime.Year.ToString("D4") + "_" + futureTime.Month.ToString("D2") + "_" +
									   futureTime.Day.ToString("D2") + "__" +
									   futureTime.Hour.ToString("D2") + "_" + futureTime.Minute.ToString("D2") + "_" +
									   futureTime.Second.ToString("D2") + "_boot.etl";
			// We want to use the form 2014_08_14__20_36_15 for the completed diagnostic time format
			string completed_timestamp = currentTime.Year.ToString("D4") + "_" + currentTime.Month.ToString("D2") + "_" +
										currentTime.Day.ToString("D2") + "__" +
										currentTime.Hour.ToString("D2") + "_" + currentTime.Minute.ToString("D2") + "_" +
										currentTime.Second.ToString("D2");

			// Set all of the relevant output directory locations
			current_timestamp_fullpath = temp_directory + @"\" + current_timestamp_filename;
			future_timestamp_fullpath = temp_directory + @"\" + future_timestamp_filename;
			// Built with the same format as the standard trace name minus its suffix, e.g.
			// 2014_08_14__20_36_15.
			completed_directory_current_timestamp = completed_directory + @"\" + completed_timestamp;
		}

		private void analysisFilenameBuilder()
		{
			analysis_summary_filename = "DiskTrace_Statistics.csv";
			analysis_summary_fullpath = analyze_directory + @"\" + analysis_summary_filename;
		}



		private void generateStatisticsFile()
		{
			TraceStatisticsCS trace_output_tracefiles = new TraceStatisticsCS(analyze_tracefiles, analysis_summary_filename, completed_directory_current_timestamp);
			// A trace with no read, write or flush operations leaves the CSV untouched, so nothing
			// is appended for an idle capture.
			if ((trace_output_tracefiles.allDisksStats.readOperations > 0 || trace_output_tracefiles.allDisksStats.writeOperations > 0) || trace_output_tracefiles.allDisksStats.flushOperations > 0)
			{
				// Checked before AppendText creates the file, so the configuration header is
				// written only once, at the top of a new file.
				bool analysis_summary_file_existsQ = File.Exists(analysis_summary_fullpath);
				StreamWriter csv_results = File.AppendText(analysis_summary_fullpath);
				if (!analysis_summary_file_existsQ)
				{
					csv_results.WriteLine("DiskTrace System Configuration Below:");
					csv_results.WriteLine("Boot Disk Model," + trace_output_tracefiles.allDisksStats.diskModel);
					csv_results.WriteLine("System Memory in MiB," + trace_output_tracefiles.allDisksStats.systemMemoryInMiB);
					csv_results.WriteLine("Processor Model," + trace_output_tracefiles.allDisksStats.processorModel);
					csv_results.WriteLine("OS Version," + trace_output_tracefiles.allDisksStats.OSVersion);
					csv_results.WriteLine("Connected Standby Capable," + trace_output_tracefiles.allDisksStats.connnectedStandbyCapable);
					csv_results.WriteLine("Has a Lid Switch," + trace_output_tracefiles.allDisksStats.lidSwitch);
					csv_results.WriteLine("Has Long-Term Batteries," + trace_output_tracefiles.allDisksStats.longTermBatteries);
					csv_results.WriteLine();
				}
				csv_results.WriteLine("DiskTrace Statistics:");
				csv_results.WriteLine("Start Time Since 1601 In Microseconds," + trace_output_tracefiles.allDisksStats.startTimeInMicroseconds);
				csv_results.WriteLine("Elapsed Time In Microseconds," + trace_output_tracefiles.allDisksStats.elapsedTimeInMicroseconds);
				csv_results.WriteLine("Free Bytes Available," + trace_output_tracefiles.allDisksStats.freeBytesOnDrive);
				csv_results.WriteLine("Total Bytes Available," + trace_output_tracefiles.allDisksStats.totalBytesOnDrive);
				csv_results.WriteLine("Read Operations," + trace_output_tracefiles.allDisksStats.readOperations);
				csv_results.WriteLine("Write Operations," + trace_output_tracefiles.allDisksStats.writeOperations);
				csv_results.WriteLine("Flush Operations," + trace_output_tracefiles.allDisksStats.flushOperations);
				csv_results.WriteLine("Data Sectors Read," + trace_output_tracefiles.allDisksStats.dataSectorsRead);
				csv_results.WriteLine("Data Sectors Written," + trace_output_tracefiles.allDisksStats.dataSectorsWritten);
				csv_results.WriteLine("Disk Busy Time In Microseconds," + trace_output_tracefiles.allDisksStats.diskBusyTimeInMicroseconds);
				// These two labels keep a space after the comma, so the value cell starts with a
				// space.
				csv_results.WriteLine("Total Sequential I/Os, " + trace_output_tracefiles.allDisksStats.totalSequentialIos);
				csv_results.WriteLine("Total Random I/Os, " + trace_output_tracefiles.allDisksStats.totalRandomIos);

				csv_results.WriteLine("IO Idle Time Bins In Microseconds, Count, Time");
				for (int i = 0; i < trace_output_tracefiles.allDisksStats.IdleTimeBinMinimumsInMicroseconds.Length; i++)
				{
					csv_results.WriteLine(trace_output_tracefiles.allDisksStats.IdleTimeBinMinimumsInMicroseconds[i] + "," + trace_output_tracefiles.allDisksStats.IdleTimeCountsPerBin[i] + "," + trace_output_tracefiles.allDisksStats.IdleTimeSummedPerBin[i]);
				}
				// The heading says Time, but the third column is the summed value kept per
				// transfer size bin.
				csv_results.WriteLine("Transfer Size Bins In Sectors, Count, Time");
				for (int i = 0; i < trace_output_tracefiles.allDisksStats.TransferSizeBinMinimumsInSectors.Length; i++)
				{
					csv_results.WriteLine(trace_output_tracefiles.allDisksStats.TransferSizeBinMinimumsInSectors[i] + "," + trace_output_tracefiles.allDisksStats.TransferSizeCountsPerBin[i] + "," + trace_output_tracefiles.allDisksStats.TransferSizeSummedPerBin[i]);
				}

				csv_results.WriteLine("Sequential Size Bins in Sectors");
				for (int i = 0; i < trace_output_tracefiles.allDisksStats.SequentialTransferSizeBinMinimumsInSectors.Length; i++)
				{
					csv_results.WriteLine(trace_output_tracefiles.allDisksStats.SequentialTransferSizeBinMinimumsInSectors[i] + "," + trace_output_tracefiles.allDisksStats.SequentialTransferSizeCountsPerBin[i]);
				}

				csv_results.WriteLine("Random Size Bins in Sectors");
				for (int i = 0; i < trace_output_tracefiles.allDisksStats.RandomTransferSizeBinMinimumsInSectors.Length; i++)
				{
					csv_results.WriteLine(trace_output_tracefiles.allDisksStats.RandomTransferSizeBinMinimumsInSectors[i] + "," + trace_output_tracefiles.allDisksStats.RandomTransferSizeCountsPerBin[i]);
				}

				csv_results.WriteLine("Queue Depth Bins and Counts");
				trace_output_tracefiles.qd.PrintLists(csv_results);
				csv_results.WriteLine("Touched LBA Ranges and Counts");
				trace_output_tracefiles.lbaRange.PrintLists(csv_results);

				csv_results.WriteLine();
				csv_results.Close();
			}
		}

		private unsafe void DiskTraceCPPExceptionHandler(DiskTraceCPP.DiskTraceCPPClass DiskTraceCPP_instance, System.Runtime.InteropServices.SEHException exception)
		{
			// Get the error message collected by the CPP side and pass it on
			sbyte* exception_error_message = DiskTraceCPP_instance.getExceptionErrorMessage();
			throw new DiskTraceCSException(new string(exception_error_message));
		}
	}
}
