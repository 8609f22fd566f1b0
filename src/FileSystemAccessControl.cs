using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Intel.SBA.Utils
{
    public static class FileSystemAccessControl
    {
        /// <summary>
        /// Removes the folder's explicit access rules and lets it inherit its parent's again.
        /// </summary>
        public static void ClearFolderAcls(string path)
        {
            var directory = new DirectoryInfo(path);
            DirectorySecurity security = directory.GetAccessControl();
            foreach (FileSystemAccessRule rule in security.GetAccessRules(true, false, typeof(NTAccount)))
            {
                security.RemoveAccessRuleSpecific(rule);
            }
            security.SetAccessRuleProtection(false, false);
            directory.SetAccessControl(security);
        }
    }
}
