using System.Security.Cryptography.X509Certificates;

namespace Intel.SBA.Utils
{
    public static class CertificateUtils
    {
        /// <summary>
        /// Adds the certificate file to the local machine's trusted root store.
        /// </summary>
        public static void InstallCertificate(string path)
        {
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(new X509Certificate2(path));
                SbaLogger.Instance.Info("Installed certificate " + path);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
