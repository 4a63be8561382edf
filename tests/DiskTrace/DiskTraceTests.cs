using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DiskTraceCS;
using Microsoft.Win32;
using Xunit;

namespace Tests.DiskTraceTests
{
    // Each test has its own working directory and kernel logger state (ETW_STATE_DIR); WMI comes
    // from the sample repository, powercfg from stubs/bin.
    public class DiskTraceTests : IDisposable
    {
        /// <summary>
        /// system_start writes FileName under this key. Dispose deletes the whole key, since the
        /// registry outlives the test.
        /// </summary>
        const string GlobalLogger = @"SYSTEM\CurrentControlSet\Control\WMI\GlobalLogger";
        /// <summary>
        /// Event completion times are offsets from T, so expected durations and idle times come out
        /// as small numbers.
        /// </summary>
        const long T = 13350000000000000; // microseconds since 1601
        /// <summary>
        /// Walks up from the test binary's folder to the first folder that holds
        /// stubs/bin/powercfg.
        /// </summary>
        static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        readonly string _tmp = Path.Combine(Path.GetTempPath(), "disktrace-" + Guid.NewGuid().ToString("N"));
        readonly string _dir;

        public DiskTraceTests()
        {
            _dir = Directory.CreateDirectory(Path.Combine(_tmp, "work")).FullName;
            Environment.SetEnvironmentVariable("ETW_STATE_DIR", Path.Combine(_tmp, "etw"));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Root, "stubs", "Wmi", "repository"));
            string bin = Path.Combine(Root, "stubs", "bin");
            // The constructor runs once per test in one process, so without this check PATH would
            // grow by one copy of bin for every test.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(bin))
                Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(GlobalLogger, false);
            Directory.Delete(_tmp, true);
        }

        static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "stubs", "bin", "powercfg")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        /// <summary>
        /// The class's paths may hold backslashes. This maps them to slashes only, without making
        /// them full paths.
        /// </summary>
        static string Host(string path) => path.Replace('\\', '/');

        // The file the kernel logger writes, or null when none runs.
        string Logger()
        {
            // This is the same file KernelLogger uses, because ETW_STATE_DIR points at _tmp/etw.
            string state = Path.Combine(_tmp, "etw", "NT Kernel Logger");
            return File.Exists(state) ? File.ReadAllText(state).Trim() : null;
        }

        // Disk I/O events as the kernel appends them: completion, duration, size, offset, type.
        static void Append(string trace, params string[] events) =>
            File.AppendAllLines(Host(trace), events.Select(e => e + " 0"));

        static string Csv(DiskTraceCSClass dt) => File.ReadAllText(Host(dt.analysis_summary_fullpath));

        /// <summary>
        /// Splitting gives one piece more than there are matches: "a,b,a" split on "a" gives three
        /// pieces, so the count is 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

        [Fact]
        public void SystemStartStartsTheTraceAndRefusesWhileAnotherFolderTraces()
        {
            var dt = new DiskTraceCSClass(_dir);
            // With false, starting is refused while another folder's trace runs. With true, the
            // second instance takes the logger over, as the calls further down show.
            dt.system_start(false);

            Assert.True(Directory.Exists(Host(dt.analyze_directory)));
            Assert.Equal(Host(dt.current_timestamp_fullpath), Logger());
            Assert.Equal("DiskTrace 0", File.ReadAllText(Logger()).Trim());
            using (var key = Registry.LocalMachine.OpenSubKey(GlobalLogger))
                Assert.Equal(dt.future_timestamp_fullpath, key.GetValue("FileName"));

            string other = Directory.CreateDirectory(Path.Combine(_tmp, "other")).FullName;
            var second = new DiskTraceCSClass(other);
            Assert.Throws<DiskTraceCSException>(() => second.system_start(false));
            Assert.Equal(Host(dt.current_timestamp_fullpath), Logger());
            second.system_start(true);
            Assert.Equal(Host(second.current_timestamp_fullpath), Logger());
        }

        [Fact]
        public void SystemStopSummarisesTheTracesIntoTheCsvAndRemovesTemp()
        {
            var dt = new DiskTraceCSClass(_dir);
            dt.system_start(false);
            // These events are appended after system_start, because starting rewrote the file with
            // its header only.
            Append(dt.current_timestamp_fullpath, $"{T + 100} 50 4096 1048576 read", $"{T + 1300} 200 8192 5000000 write", $"{T + 1400} 10 0 0 flush");
            dt.system_stop(false, true);

            string csv = Csv(dt);
            Assert.Contains("Read Operations,1", csv);
            Assert.Contains("Flush Operations,1", csv);
            // The elapsed time runs from the first event's start (T+100 minus 50) to the last
            // completion (T+1400): 1400 - 50 = 1350.
            Assert.Contains("Elapsed Time In Microseconds,1350", csv);
            Assert.Null(Logger());
            // After a stop the temp folder is gone, the trace and a copy of the CSV sit in the
            // completed folder, and the analyze folder keeps only the summary.
            Assert.False(Directory.Exists(Host(dt.temp_directory)));
            Assert.Null(Registry.LocalMachine.OpenSubKey(GlobalLogger));
            string completed = Host(dt.completed_directory_current_timestamp);
            Assert.True(File.Exists(Path.Combine(completed, dt.current_timestamp_filename)));
            Assert.Equal(csv, File.ReadAllText(Path.Combine(completed, dt.analysis_summary_filename)));
            Assert.Equal(new[] { dt.analysis_summary_filename }, Directory.GetFiles(Host(dt.analyze_directory)).Select(Path.GetFileName));

            // A second run appends a statistics block under the one configuration header.
            var next = new DiskTraceCSClass(_dir);
            next.system_start(false);
            Append(next.current_timestamp_fullpath, $"{T + 100} 50 4096 1048576 read");
            next.system_stop(false, false);
            csv = Csv(next);
            Assert.Equal(1, Count(csv, "DiskTrace System Configuration Below:"));
            Assert.Equal(2, Count(csv, "DiskTrace Statistics:"));
        }

        [Fact]
        public void DailyAndAnalyzeAllSummariseEveryTraceButTheRunningOne()
        {
            var dt = new DiskTraceCSClass(_dir);
            string earlier = Host(dt.temp_directory) + "/2000_01_01__00_00_00_standard.etl";
            // A trace left over from an earlier run, with boot disk 1 in its header.
            File.WriteAllText(earlier, "DiskTrace 1\n");
            Append(earlier, $"{T + 100} 50 4096 1048576 read");

            // With a single event, this call writes no CSV and starts no logger. After 30000 more
            // events it summarises the file and starts a new trace.
            dt.analyze_all(false, false, 1);
            Assert.False(File.Exists(Host(dt.analysis_summary_fullpath)));
            Assert.Null(Logger());

            Append(earlier, Enumerable.Range(1, 30000).Select(i => $"{T + i * 1000L} 50 4096 1048576 read").ToArray());
            dt.analyze_all(false, false, 1);

            string csv = Csv(dt);
            Assert.Contains("Read Operations,30001", csv);
            // The disk model comes from the WMI sample repository set in the constructor.
            Assert.Contains("Boot Disk Model,WDC WD10EZEX-00BN5A0", csv);
            Assert.Equal(Host(dt.current_timestamp_fullpath), Logger());
            // The earlier trace has been consumed, so the temp folder holds only the new running
            // trace.
            Assert.Equal(new[] { Logger() }, Directory.GetFiles(Host(dt.temp_directory)));
        }

        [Fact]
        public void ControlCallsActOnTheRunningKernelLogger()
        {
            var dt = new DiskTraceCSClass(_dir);
            dt.system_start(false);
            dt.ControlTraceStopQueryFlush(DiskTraceCSClass.int_EVENT_TRACE_CONTROL_QUERY);
            dt.ControlTraceStopQueryFlush(DiskTraceCSClass.int_EVENT_TRACE_CONTROL_FLUSH);

            // A Windows-style path: ControlTraceFilenameUpdate must map the backslash before the
            // logger records it.
            dt.current_timestamp_fullpath = dt.temp_directory + @"\renamed.etl";
            dt.ControlTraceFilenameUpdate();
            Assert.Equal(Host(dt.current_timestamp_fullpath), Logger());
            Assert.True(File.Exists(Logger()));

            dt.ControlTraceStopQueryFlush(DiskTraceCSClass.int_EVENT_TRACE_CONTROL_STOP);
            Assert.Null(Logger());
            var error = Assert.Throws<DiskTraceCSException>(() => dt.ControlTraceStopQueryFlush(DiskTraceCSClass.int_EVENT_TRACE_CONTROL_QUERY));
            Assert.Contains("not running", error.Message);
        }

        [Fact]
        public void WrongArgumentsPrintTheUsageAndExitWithOne()
        {
            // Three invocations that must each be refused: an unknown command, system_stop with
            // the extra option override_existing_tracing, and a folder that does not exist.
            foreach (var args in new[] { $"\"{_dir}\" system_restart", $"\"{_dir}\" system_stop debug_output override_existing_tracing", $"\"{_tmp}/missing\" system_start" })
            {
                // Standard output is read to its end before WaitForExit, so a full pipe cannot
                // stall the child process.
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiskTrace.exe")}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true };
                using (var process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.Equal(1, process.ExitCode);
                    Assert.StartsWith("Correct usages of DiskTrace.exe are listed below:", output);
                }
            }
        }

        [Fact]
        public void StatisticsBinIdleTimesSplitSequentialReadsAndCountQueueDepth()
        {
            string trace = Path.Combine(_tmp, "rules.etl");
            File.WriteAllText(trace, "DiskTrace 0\n");
            // Read A [50,100]; read B [60,110] overlaps it (queue depth 2) and follows it on disk;
            // write C [1100,1300] after 990 idle; read D [1390,1400] after 90 idle, random.
            Append(trace, $"{T + 100} 50 4096 1048576 read", $"{T + 110} 50 4096 1052672 read", $"{T + 1300} 200 4096 9000000 write", $"{T + 1400} 10 512 0 read");

            // The statistics are built directly over one trace, with no logger running.
            var stats = new TraceStatisticsCS(new[] { trace }, "DiskTrace_Statistics.csv", Path.Combine(_tmp, "error"));
            var s = stats.allDisksStats;

            // A, B and D are reads and C is a write.
            Assert.Equal(new long[] { 3, 1 }, new long[] { s.readOperations, s.writeOperations });
            // B is the only sequential I/O: A ends at 1048576 + 4096 = 1052672, which is B's
            // offset. A, C and D are random.
            Assert.Equal(new[] { 1, 3 }, new[] { s.totalSequentialIos, s.totalRandomIos });
            // B's 4096 bytes are 4096 / 512 sectors.
            Assert.Equal(1, s.SequentialTransferSizeCountsPerBin[5]); // 8 sectors
            // C starts at 1300 - 200 = 1100 and B ends at 110, which leaves 990 idle. D starts at
            // 1390 and C ends at 1300, which leaves 90 idle.
            Assert.Equal(990, s.IdleTimeSummedPerBin[Array.IndexOf(s.IdleTimeBinMinimumsInMicroseconds, 750L)]);
            Assert.Equal(90, s.IdleTimeSummedPerBin[Array.IndexOf(s.IdleTimeBinMinimumsInMicroseconds, 75L)]);
            // Busy time is the 1350 elapsed less the 990 + 90 = 1080 idle, which is 270.
            Assert.Equal(1350 - 1080, s.diskBusyTimeInMicroseconds);

            using (var memory = new MemoryStream())
            {
                var writer = new StreamWriter(memory);
                stats.qd.PrintLists(writer);
                writer.Flush();
                var depths = System.Text.Encoding.UTF8.GetString(memory.ToArray()).Split('\n').Select(l => l.Trim()).ToList();
                // The only overlap is A with B, which gives the one depth-2 entry "2,1". The other
                // three I/Os give "1,3".
                Assert.Contains("1,3", depths);
                Assert.Contains("2,1", depths);
            }
        }

        [Fact]
        public void AnUnreadableTraceGoesToTheErrorDirectoryAndTheStatisticsFail()
        {
            string broken = Path.Combine(_tmp, "broken.etl"), trace = Path.Combine(_tmp, "good.etl"), error = Path.Combine(_tmp, "error");
            File.WriteAllText(broken, "not a trace\n");
            File.WriteAllText(trace, "DiskTrace 0\n");
            Append(trace, $"{T + 100} 50 4096 1048576 read");

            // The unreadable trace is moved, unchanged, to error/Error.etl. The good trace stays
            // where it was, and the constructor throws with the reader's message.
            var e = Assert.Throws<DiskTraceCSException>(() => new TraceStatisticsCS(new[] { broken, trace }, "DiskTrace_Statistics.csv", error));

            Assert.Contains("not a kernel trace", e.Message);
            Assert.Equal("not a trace\n", File.ReadAllText(Path.Combine(error, "Error.etl")));
            Assert.False(File.Exists(broken));
            Assert.True(File.Exists(trace));
        }
    }
}
