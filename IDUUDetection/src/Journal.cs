using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace IDUUDetection
{
    /// <summary>
    /// The program's journal: timestamped lines written through System.Diagnostics.Trace (the debug
    /// log once Initialize has run), and the session's system description, one value per
    /// path and name, kept as XML in the session file.
    /// </summary>
    public static class Journal
    {
        private static readonly object _lock = new object();
        private static XDocument _session = new XDocument(new XElement("session"));
        private static string _sessionFile;

        /// <summary>
        /// Adds the debug log (logDirectory\fileName) to the trace listeners and keeps the session's
        /// system description in logDirectory\sessionName.xml.
        /// </summary>
        public static void Initialize(string logDirectory, string sessionName, string fileName)
        {
            // The window's first start passes its still empty LogDirectory setting: no files then.
            if (string.IsNullOrEmpty(logDirectory))
                return;
            Directory.CreateDirectory(logDirectory);
            lock (_lock)
            {
                Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(logDirectory, fileName)));
                Trace.AutoFlush = true;
                _session.Root.Name = sessionName;
                _sessionFile = Path.Combine(logDirectory, sessionName + ".xml");
                _session.Save(_sessionFile);
            }
        }

        public static void TraceInformation(string message)
        {
            Write("Information", message);
        }

        public static void TraceWarning(string message)
        {
            Write("Warning", message);
        }

        public static void TraceError(string message)
        {
            TraceError(message, true);
        }

        /// <summary>
        /// Writes an error line; with addToSession the error is also recorded under Errors in the
        /// session file.
        /// </summary>
        public static void TraceError(string message, bool addToSession)
        {
            Write("Error", message);
            if (addToSession)
            {
                lock (_lock)
                {
                    Element("Errors").Add(new XElement("Error", message));
                    Save();
                }
            }
        }

        /// <summary>
        /// Records one value of the system description, e.g. LogElement("Software/OS", "Name", "Windows 10").
        /// </summary>
        public static void LogElement(string path, string name, string value)
        {
            Write("Information", $"{path}/{name} = {value}");
            lock (_lock)
            {
                Element(path).SetAttributeValue(name, value);
                Save();
            }
        }

        private static void Write(string level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level}: {message}");
        }

        private static XElement Element(string path)
        {
            XElement element = _session.Root;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XElement child = element.Element(part);
                if (child == null)
                {
                    child = new XElement(part);
                    element.Add(child);
                }
                element = child;
            }
            return element;
        }

        private static void Save()
        {
            if (_sessionFile != null)
            {
                _session.Save(_sessionFile);
            }
        }
    }
}
