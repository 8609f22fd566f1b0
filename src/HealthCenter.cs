/*
 * Deletes the health center's key under the product's HKLM key; passing false means a missing key
 * is not an error.
 */
using Intel.SBA.Common;
using Microsoft.Win32;

namespace Intel.SBA.PCHealthCenter.Service
{
    public static class HealthCenter
    {
        public static void UnconfigureWhenMachineUnprovisioned()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Intel\" + GlobalApplicationInfo.ProductName + @"\PCHealthCenter", false);
        }
    }
}
