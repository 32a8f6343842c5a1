// STAND-IN for Windows' System.Management (WMI). Mono's own System.Management throws
// NotImplementedException, so QuickSleep references this small assembly instead. It holds only the
// members that QuickSleep calls and answers the WMI classes that QuickSleep queries from Linux's
// /proc and /sys, read anew at each query. Queries take the form "select * from CLASS" with at
// most one "where PROPERTY = VALUE".
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only "select *" with one optional equality condition parses here, so Get throws "Invalid
        /// query" for other WQL that WMI itself accepts, such as a list of properties, AND or LIKE.
        /// </summary>
        private static readonly Regex QueryPattern = new Regex(
            @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);

        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string queryString) : this(@"root\CIMV2", queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope.Path, query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            Match match = QueryPattern.Match(query);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (ManagementObject item in LinuxClasses.Read(scope, match.Groups[1].Value))
            {
                if (!match.Groups[2].Success ||
                    string.Equals(Convert.ToString(item[match.Groups[2].Value]), match.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(item);
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        public ManagementObject()
        {
            Properties = new PropertyDataCollection();
        }

        public PropertyDataCollection Properties { get; private set; }

        /// <summary>
        /// As WMI does, an unknown property throws "Not found".
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                foreach (PropertyData property in Properties)
                {
                    if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        return property.Value;
                    }
                }
                throw new ManagementException("Not found");
            }
            set { Properties.Set(propertyName, value); }
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        public int Count
        {
            get { return items.Count; }
        }

        internal void Set(string name, object value)
        {
            items.RemoveAll(p => p.Name == name);
            items.Add(new PropertyData(name, value));
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
