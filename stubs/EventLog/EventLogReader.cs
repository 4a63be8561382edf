// Stand-in for the Windows Event Log reader (System.Diagnostics.Eventing.Reader), which Mono's
// runtime lacks. A log named "Application" is read from Application.xml in the folder named by the
// environment variable EVENT_LOG_REPOSITORY: a root element holding <Event> elements in Windows'
// event XML shape (System/Provider/@Name, System/TimeCreated/@SystemTime, EventData/Data).
// Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType { LogName = 1 }

    public class EventLogQuery
    {
        internal readonly string Path;
        internal readonly string Query;

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }
    }

    public class EventProperty
    {
        public object Value { get; private set; }

        internal EventProperty(object value)
        {
            Value = value;
        }
    }

    public class EventRecord : IDisposable
    {
        public IList<EventProperty> Properties { get; private set; }

        internal EventRecord(IList<EventProperty> properties)
        {
            Properties = properties;
        }

        // Windows' record holds a native event handle; here there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class EventLogReader : IDisposable
    {
        // One test of the query: System/<Element>[@<Attribute> <op> '<value>'], all joined by "and".
        static readonly Regex Condition = new Regex(@"(\w+)\[@(\w+)\s*(>=|<=|=|>|<)\s*'([^']*)'\]");

        readonly Queue<EventRecord> _records;

        public EventLogReader(EventLogQuery eventQuery)
        {
            string folder = Environment.GetEnvironmentVariable("EVENT_LOG_REPOSITORY");
            if (string.IsNullOrEmpty(folder))
                throw new InvalidOperationException("EVENT_LOG_REPOSITORY is not set");
            string file = System.IO.Path.Combine(folder, eventQuery.Path + ".xml");
            if (!File.Exists(file))
                throw new FileNotFoundException("The specified channel could not be found: " + eventQuery.Path, file);

            var conditions = Condition.Matches(eventQuery.Query ?? "").Cast<Match>().ToList();
            _records = new Queue<EventRecord>(XDocument.Load(file).Root.Elements()
                .Where(e => conditions.All(c => Matches(e, c)))
                .Select(e => new EventRecord(Children(e, "EventData").SelectMany(d => Children(d, "Data"))
                    .Select(d => new EventProperty(d.Value)).ToList())));
        }

        public EventRecord ReadEvent()
        {
            return _records.Count == 0 ? null : _records.Dequeue();
        }

        // Windows' reader holds a native query handle; here the unread records are dropped.
        public void Dispose()
        {
            _records.Clear();
        }

        static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        static bool Matches(XElement record, Match condition)
        {
            var attribute = Children(record, "System").SelectMany(s => Children(s, condition.Groups[1].Value))
                .Select(e => e.Attribute(condition.Groups[2].Value)).FirstOrDefault(a => a != null);
            if (attribute == null)
                return false;

            string expected = condition.Groups[4].Value;
            DateTime actualTime, expectedTime;
            const DateTimeStyles utc = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
            int order = DateTime.TryParse(attribute.Value, CultureInfo.InvariantCulture, utc, out actualTime)
                && DateTime.TryParse(expected, CultureInfo.InvariantCulture, utc, out expectedTime)
                ? actualTime.CompareTo(expectedTime)
                : string.CompareOrdinal(attribute.Value, expected);

            switch (condition.Groups[3].Value)
            {
                case "=": return order == 0;
                case ">=": return order >= 0;
                case "<=": return order <= 0;
                case ">": return order > 0;
                default: return order < 0;
            }
        }
    }
}
