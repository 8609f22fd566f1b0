/*
 * Undoes the USB blocker by deleting its settings key and setting the USB storage driver's Start
 * value from 4 back to 3.
 */
using Intel.SBA.Common;
using Microsoft.Win32;

namespace Intel.SBA.UsbBlocker.Service
{
    public static class UsbProcessing
    {
        private const int UsbStorageEnabled = 3;
        private const int UsbStorageDisabled = 4;

        /// <summary>
        /// Lifts the USB blocker: drops its settings and lets USB storage start again.
        /// </summary>
        public static void UnconfigureWhenMachineUnprovisioned()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Intel\" + GlobalApplicationInfo.ProductName + @"\UsbBlocker", false);
            // The key is opened writable so that SetValue can change Start.
            using (var usbStorage = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\USBSTOR", true))
            {
                // Any Start value other than 4 is left alone, and a missing value counts as 3. A
                // Start value that is not a DWORD throws InvalidCastException.
                if (usbStorage != null && (int)usbStorage.GetValue("Start", UsbStorageEnabled) == UsbStorageDisabled)
                {
                    usbStorage.SetValue("Start", UsbStorageEnabled);
                }
            }
        }
    }
}
