// Stand-in for WMI, which Mono leaves unimplemented. It answers only what this program asks:
// Win32_Service by Name, whose StartMode comes from the Start value of the service's key under
// HKLM\SYSTEM\CurrentControlSet\Services, and the namespaces under root, which are the subkeys of
// HKLM\SOFTWARE\Microsoft\WBEM\Namespaces.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementObjectSearcher : System.ComponentModel.Component
    {
        private static readonly string[] StartModes = { "Boot", "System", "Auto", "Manual", "Disabled" };

        private readonly Match _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = Regex.Match(queryString, @"^SELECT \* FROM Win32_Service WHERE Name = '([^']*)'$", RegexOptions.IgnoreCase);
            if (!_query.Success)
            {
                throw new NotSupportedException("Query not supported: " + queryString);
            }
        }

        public ManagementObjectCollection Get()
        {
            var found = new ManagementObjectCollection();
            using (var service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + _query.Groups[1].Value))
            {
                if (service != null)
                {
                    found.Add(new ManagementObject(new Dictionary<string, object> { { "StartMode", StartModes[(int)service.GetValue("Start", 3)] } }));
                }
            }
            return found;
        }
    }

    /// <summary>
    /// Holds the objects found; disposing it lets them go.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
            Clear();
        }
    }

    public class ManagementObject
    {
        private const string NamespacesKey = @"SOFTWARE\Microsoft\WBEM\Namespaces";

        private readonly Dictionary<string, object> _properties;

        private readonly Match _path;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Only namespaces under root are known: root:__NAMESPACE.Name='name'.
        /// </summary>
        public ManagementObject(string path)
        {
            _path = Regex.Match(path, @"^root:__NAMESPACE\.Name='([^']*)'$", RegexOptions.IgnoreCase);
            if (!_path.Success)
            {
                throw new NotSupportedException("Path not supported: " + path);
            }
        }

        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }

        /// <summary>
        /// Throws when the namespace does not exist, as WMI does.
        /// </summary>
        public void Delete()
        {
            Registry.LocalMachine.DeleteSubKeyTree(NamespacesKey + @"\" + _path.Groups[1].Value);
        }
    }
}
