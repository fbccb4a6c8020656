// Stand-in for WMI (System.Management) where WMI does not exist: the members that
// USB_UART_Bridge and P109 call. Its repository is the text file wmi.txt beside the program:
// a line "[ClassName]" starts an instance, and each "Property=Value" line after it sets one
// of that instance's properties.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        internal readonly string ClassName;
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string className)
        {
            ClassName = className;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            string value;
            if (!Properties.TryGetValue(propertyName, out value))
                throw new ManagementException("Not found");
            // Values are always the strings from wmi.txt, whereas WMI returns typed values such as
            // integers.
            return value;
        }
    }

    public class ManagementObjectSearcher
    {
        /// <summary>
        /// Only SELECT * FROM one class, with at most one WHERE equality, is accepted here; WQL
        /// itself also takes column lists and other operators.
        /// </summary>
        static readonly Regex Query = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);

        readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public IEnumerable<ManagementObject> Get()
        {
            Match query = Query.Match(queryString);
            if (!query.Success)
                throw new ManagementException("Invalid query");

            List<ManagementObject> instances = new List<ManagementObject>();
            string repository = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.txt");
            if (File.Exists(repository))
            {
                foreach (string line in File.ReadAllLines(repository))
                {
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("["))
                        instances.Add(new ManagementObject(line.Trim('[', ']', ' ')));
                    else if (equals > 0 && instances.Count > 0)
                        instances[instances.Count - 1].Properties[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }

            string value;
            return instances.FindAll(instance =>
                string.Equals(instance.ClassName, query.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                (!query.Groups[2].Success || (instance.Properties.TryGetValue(query.Groups[2].Value, out value) &&
                                              string.Equals(value, query.Groups[3].Value, StringComparison.OrdinalIgnoreCase))));
        }
    }
}
