// Stand-in for Windows' service control manager, which Mono leaves unimplemented on Linux. Services
// are the keys under HKLM\SYSTEM\CurrentControlSet\Services, found by key name or by DisplayName; a
// service whose Start is 4 (disabled) is stopped, any other is running.
using System;
using System.Linq;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : System.ComponentModel.Component
    {
        private const int Disabled = 4;

        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                using (var services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services"))
                {
                    var serviceName = services?.GetSubKeyNames().FirstOrDefault(name => IsNamed(services, name));
                    if (serviceName == null)
                    {
                        throw new InvalidOperationException("Service " + _name + " was not found on computer '.'.");
                    }
                    using (var service = services.OpenSubKey(serviceName))
                    {
                        return (int)service.GetValue("Start", 3) == Disabled ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running;
                    }
                }
            }
        }

        private bool IsNamed(RegistryKey services, string keyName)
        {
            using (var service = services.OpenSubKey(keyName))
            {
                return string.Equals(keyName, _name, StringComparison.OrdinalIgnoreCase) || _name == (string)service.GetValue("DisplayName");
            }
        }
    }
}
