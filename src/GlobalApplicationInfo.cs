/*
 * Provides the product name, the machine-wide data folders under ProgramData\Intel\<product>, and
 * a registry check for a customized install.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Intel.SBA.Common
{
    public static class GlobalApplicationInfo
    {
        public const string ProductName = "Intel(R) Small Business Advantage";

        public static string ApplicationDataPath
        {
            // ProgramData is read on each call, and if it is unset, Path.Combine throws
            // ArgumentNullException.
            get { return Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "Intel", ProductName); }
        }

        public static string ApplicationGuiDataPath
        {
            get { return Path.Combine(ApplicationDataPath, "GUI"); }
        }

        /// <summary>
        /// The customized installer leaves a ResellerId under the product's registry key.
        /// </summary>
        public static bool IsSbaCustomized
        {
            get
            {
                using (var sbaRegistry = Registry.LocalMachine.OpenSubKey(@"Software\Intel\" + ProductName))
                {
                    // Any ResellerId value counts, whatever its content or type.
                    return sbaRegistry != null && sbaRegistry.GetValue("ResellerId") != null;
                }
            }
        }
    }
}
