/*
 * The constructor creates the directory and fixes the file path; each Log call then opens, appends
 * one line to and closes that file while holding a lock.
 */
using System;
using System.IO;

namespace AnalyzerTask
{
    /// <summary>
    /// Appends timestamped lines with their level to "name".log in the given directory.
    /// </summary>
    public class SvcLogger
    {
        public enum LogLevel { DEBUG, INFO, WARNING, ERROR }

        private readonly object _lock = new object();
        public string LogFile { get; private set; }

        public SvcLogger(string directory, string name)
        {
            Directory.CreateDirectory(directory);
            LogFile = Path.Combine(directory, name + ".log");
        }

        public void Log(LogLevel level, string message)
        {
            // The lock is per instance, so it orders only this logger's writes.
            lock (_lock)
            {
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
