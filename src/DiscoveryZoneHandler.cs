/*
 * Registers and removes a machine-wide URL protocol under HKLM Software\Classes whose command
 * starts the GUI executable with the URL as its argument. It also reports whether the IEC key
 * exists.
 */
using Intel.SBA.Utils;
using Microsoft.Win32;

namespace Intel.SBA.Common
{
    /// <summary>
    /// The Discovery Zone opens the product through a URL protocol whose command runs the GUI.
    /// </summary>
    public static class DiscoveryZoneHandler
    {
        private const string HandlerKey = @"Software\Classes\IntelSBADZ";

        public static void PrepareSbaToWorkWithDiscoveryZone()
        {
            using (var handler = Registry.LocalMachine.CreateSubKey(HandlerKey))
            {
                handler.SetValue("", "URL:" + GlobalApplicationInfo.ProductName + " Discovery Zone");
                // The empty "URL Protocol" value is what marks the key as a URL protocol for
                // Windows.
                handler.SetValue("URL Protocol", "");
                using (var command = handler.CreateSubKey(@"shell\open\command"))
                {
                    // The path is quoted so spaces in Program Files work, and %1 is replaced by
                    // the whole URL.
                    command.SetValue("", "\"" + DeleteShortcutsHelper.GuiExecutablePath + "\" \"%1\"");
                }
            }
            SbaLogger.Instance.Info("Discovery Zone handler registered");
        }

        public static void RemoveDZHandlers()
        {
            // Passing false means that removing a handler that was never registered does not
            // throw.
            Registry.LocalMachine.DeleteSubKeyTree(HandlerKey, false);
            SbaLogger.Instance.Info("Discovery Zone handler removed");
        }

        public static bool IsSbaIntegratedWithIEC()
        {
            using (var iec = Registry.LocalMachine.OpenSubKey(@"Software\Intel\IEC"))
            {
                // Only the key's presence counts; none of its values are read.
                return iec != null;
            }
        }
    }
}
