using System.Management;
using Intel.SBA.Utils;

namespace Intel.SBA.Common
{
    public static class SBA_InstallerHelper
    {
        /// <summary>
        /// Deletes the WMI namespace root\name; WMI throws when it does not exist.
        /// </summary>
        public static void DeleteWmiNamespace(string name)
        {
            new ManagementObject(@"root:__NAMESPACE.Name='" + name + "'").Delete();
            SbaLogger.Instance.Info("Deleted WMI namespace root\\" + name);
        }
    }
}
