/*
 * Deletes the product's client key under HKLM Software\Intel\CCF\Clients; a missing key is not an
 * error.
 */
using Intel.SBA.Common;
using Microsoft.Win32;

namespace Intel.SBA.SbaCcf
{
    public static class SbaCcfCfg
    {
        public static void UnregistrySbaFromCcf()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Intel\CCF\Clients\" + GlobalApplicationInfo.ProductName, false);
        }
    }
}
