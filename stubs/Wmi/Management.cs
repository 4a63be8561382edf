// Stand-in for Windows Management Instrumentation (System.Management): Windows' WMI is not on
// these machines and Mono's System.Management throws for every query.
//
// It answers "SELECT * FROM <class> [WHERE <property>=<value>]" (keywords and names in any case):
// - Win32_Process from this machine's live /proc (ProcessID, ParentProcessID, Name);
// - every other class from the repository folder named by the environment variable WMI_REPOSITORY:
//   one file <class>.xml per class, a root element with one child element per instance, the
//   instance's properties as attributes. A class without a file has no instances.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString { get; protected set; }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className) : base("SELECT * FROM " + className) { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only SELECT * with at most one equality test is accepted. Other WQL that
        /// System.Management accepts, such as property lists, AND or LIKE, throws
        /// ManagementException here.
        /// </summary>
        private static readonly Regex Wql = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*(?:'([^']*)'|""([^""]*)""|(\S+)))?\s*$", RegexOptions.IgnoreCase);
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(string query) : this(new ObjectQuery(query)) { }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(_query.QueryString);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query: " + _query.QueryString);
            }
            IEnumerable<ManagementObject> instances = Repository.Instances(m.Groups[1].Value);
            if (m.Groups[2].Success)
            {
                string property = m.Groups[2].Value;
                string value = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Success ? m.Groups[4].Value : m.Groups[5].Value;
                instances = instances.Where(o => string.Equals(Convert.ToString(o[property]), value, StringComparison.OrdinalIgnoreCase));
            }
            return new ManagementObjectCollection(instances.ToList());
        }

        public void Dispose() { }
    }

    public class ManagementClass
    {
        private readonly string _className;

        public ManagementClass(string className)
        {
            _className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.Instances(_className).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count => _objects.Count;

        public IEnumerator<ManagementObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        /// <summary>
        /// Here a property the instance lacks gives null, unlike System.Management, which throws
        /// ManagementException (Not found).
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            return _properties.TryGetValue(propertyName, out value) ? value : null;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    internal static class Repository
    {
        public const string Variable = "WMI_REPOSITORY";

        public static IEnumerable<ManagementObject> Instances(string className)
        {
            if (string.Equals(className, "Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                return Processes();
            }
            string folder = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Enumerable.Empty<ManagementObject>();
            }
            string file = Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), className, StringComparison.OrdinalIgnoreCase));
            // Here a class with no file gives an empty collection, unlike System.Management, where
            // querying an unknown class fails with ManagementException (Invalid class).
            if (file == null)
            {
                return Enumerable.Empty<ManagementObject>();
            }
            // Every repository property is a string here, whereas System.Management types each
            // value by its CIM type, for example uint for uint32.
            return XDocument.Load(file).Root.Elements()
                .Select(e => new ManagementObject(e.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value)))
                .ToList();
        }

        private static IEnumerable<ManagementObject> Processes()
        {
            var processes = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                uint pid;
                if (!uint.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(dir, "stat"));
                }
                catch (IOException)
                {
                    continue; // the process ended meanwhile
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                // "pid (name) state ppid ...": the name may hold spaces and parentheses.
                int open = stat.IndexOf('('), close = stat.LastIndexOf(')');
                string[] rest = stat.Substring(close + 2).Split(' ');
                processes.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "ProcessID", pid },
                    { "ParentProcessID", uint.Parse(rest[1]) },
                    { "Name", stat.Substring(open + 1, close - open - 1) },
                }));
            }
            return processes;
        }
    }
}
