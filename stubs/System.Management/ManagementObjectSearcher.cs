// Stand-in for System.Management, the .NET client of WMI (Windows Management Instrumentation),
// which is not on this machine (Mono's own assembly throws NotImplementedException). It holds only
// the members the code calls and answers their WQL queries from the instances listed in the XML
// file that the environment variable WMI_DATA_FILE names. The file looks like
//   <WMI>
//     <Win32_BIOS><SerialNumber>NX123</SerialNumber><ReleaseDate>20210315000000.000000+000</ReleaseDate></Win32_BIOS>
//     <Win32_SystemEnclosure><ChassisTypes type="UInt16[]"><v>10</v></ChassisTypes></Win32_SystemEnclosure>
//     <MSSmBios_RawSMBiosTables namespace="root\WMI"><SMBiosData type="Byte[]">base64</SMBiosData></MSSmBios_RawSMBiosTables>
//   </WMI>
// one element per instance, named after its class, in namespace root\cimv2 unless it says another;
// one child per property, typed as WMI types it (String when no type is given; UInt16, UInt32,
// UInt64, Boolean, arrays of them with <v> items, Byte[] as base64). A property that is missing or
// empty with null="true" is NULL.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class SelectQuery
    {
        public SelectQuery(string className)
        {
            QueryString = "SELECT * FROM " + className;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public const string DataFileVariable = "WMI_DATA_FILE";
        private readonly string _scope;
        private readonly string _query;

        public ManagementObjectSearcher(string queryString) : this(new ManagementScope(@"root\cimv2"), queryString) { }

        public ManagementObjectSearcher(SelectQuery query) : this(query.QueryString) { }

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query) : this(scope, query.QueryString) { }

        private ManagementObjectSearcher(ManagementScope scope, string queryString)
        {
            _scope = scope.Path;
            _query = queryString;
        }

        /// <summary>Runs the query against the instances of the data file.</summary>
        public ManagementObjectCollection Get()
        {
            WqlQuery query = WqlQuery.Parse(_query);
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (XmlElement instance in LoadInstances())
            {
                string space = instance.HasAttribute("namespace") ? instance.GetAttribute("namespace") : @"root\cimv2";
                // A class or namespace the data file lacks gives an empty collection here, whereas
                // WMI throws ManagementException with Invalid class or Invalid namespace.
                if (!string.Equals(instance.Name, query.ClassName, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(NormalizeNamespace(space), NormalizeNamespace(_scope), StringComparison.OrdinalIgnoreCase))
                    continue;
                // Only the properties written in the file exist, so system properties such as
                // __CLASS or __PATH, which WMI fills in, are missing here.
                Dictionary<string, object> properties = ReadProperties(instance);
                if (query.Matches(properties))
                    found.Add(new ManagementObject(query.Select(properties)));
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }

        /// <summary>
        /// A leading \\server part is dropped, so a scope on another machine reads the same local
        /// data file instead of connecting to it. For example, \\host\root\cimv2 loses \\host,
        /// leaving \root\cimv2, and the trim makes it root\cimv2.
        /// </summary>
        private static string NormalizeNamespace(string path)
        {
            path = path.Replace('/', '\\');
            if (path.StartsWith(@"\\"))
                path = path.Substring(path.IndexOf('\\', 2));
            return path.Trim('\\');
        }

        private static IEnumerable<XmlElement> LoadInstances()
        {
            string file = Environment.GetEnvironmentVariable(DataFileVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new ManagementException("No WMI data: " + DataFileVariable + " names no file.");
            XmlDocument document = new XmlDocument();
            document.Load(file);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node is XmlElement)
                    yield return (XmlElement)node;
            }
        }

        private static Dictionary<string, object> ReadProperties(XmlElement instance)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlNode node in instance.ChildNodes)
            {
                XmlElement property = node as XmlElement;
                if (property == null)
                    continue;
                string type = property.HasAttribute("type") ? property.GetAttribute("type") : "String";
                if (property.GetAttribute("null") == "true")
                    properties[property.Name] = null;
                else if (type == "Byte[]")
                    properties[property.Name] = Convert.FromBase64String(property.InnerText.Trim());
                else if (type.EndsWith("[]"))
                {
                    string itemType = type.Substring(0, type.Length - 2);
                    XmlNodeList items = property.SelectNodes("v");
                    Array values = Array.CreateInstance(ClrType(itemType), items.Count);
                    for (int i = 0; i < items.Count; i++)
                        values.SetValue(ToValue(itemType, items[i].InnerText), i);
                    properties[property.Name] = values;
                }
                else
                    properties[property.Name] = ToValue(type, property.InnerText);
            }
            return properties;
        }

        private static Type ClrType(string type)
        {
            switch (type)
            {
                case "String": return typeof(string);
                case "UInt16": return typeof(ushort);
                case "UInt32": return typeof(uint);
                case "UInt64": return typeof(ulong);
                case "Boolean": return typeof(bool);
                default: throw new ManagementException("Type not handled: " + type);
            }
        }

        private static object ToValue(string type, string text)
        {
            return type == "String" ? text : System.Convert.ChangeType(text.Trim(), ClrType(type), Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count { get { return _objects.Count; } }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        /// <summary>The property's value; null for a NULL or missing one.</summary>
        public object GetPropertyValue(string propertyName)
        {
            // For a name the object does not have, System.Management throws ManagementException
            // with status NotFound; this stub returns null instead.
            object value;
            return _properties.TryGetValue(propertyName, out value) ? value : null;
        }

        public void Dispose() { }
    }
}
