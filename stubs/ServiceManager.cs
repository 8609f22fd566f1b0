// Stand-in for the product's Windows service, which the client classes below talk to. The service's
// state is kept in HKLM\SYSTEM\CurrentControlSet\Services\<service>\Parameters: Configured (1 or 0),
// Password, FailedAttempts and LastUpdateDate. Without that key the service is not there.
using System;
using System.Net;
using System.Security;
using Intel.SBA.Common;
using Intel.SBA.ServiceManager;
using Microsoft.Win32;

namespace Intel.SBA.ServiceManager.Common
{
    public class ServiceManager
    {
        private const int AttemptsBeforeLock = 3;

        private static RegistryKey OpenParameters()
        {
            var parameters = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + SbaServiceController.ServiceName + @"\Parameters", true);
            if (parameters == null)
            {
                throw new CommunicationLayerException(IUMStatus.ServiceNotFound);
            }
            return parameters;
        }

        public bool IsServiceConfigured()
        {
            using (var parameters = OpenParameters())
            {
                return (int)parameters.GetValue("Configured", 0) == 1;
            }
        }

        public bool IsServicePasswordOk(SecureString password)
        {
            using (var parameters = OpenParameters())
            {
                return CheckPassword(parameters, password);
            }
        }

        /// <summary>
        /// A right password resets the count of wrong ones; from the third wrong one in a row on,
        /// the service answers that the password is locked.
        /// </summary>
        private static bool CheckPassword(RegistryKey parameters, SecureString password)
        {
            if (new NetworkCredential(string.Empty, password).Password == (string)parameters.GetValue("Password", string.Empty))
            {
                parameters.SetValue("FailedAttempts", 0);
                return true;
            }
            var failedAttempts = (int)parameters.GetValue("FailedAttempts", 0) + 1;
            parameters.SetValue("FailedAttempts", failedAttempts);
            if (failedAttempts >= AttemptsBeforeLock)
            {
                throw new CommunicationLayerException(IUMStatus.SvcPwdLocked);
            }
            return false;
        }

        public void UnconfigureService(SecureString password)
        {
            using (var parameters = OpenParameters())
            {
                if (!CheckPassword(parameters, password))
                {
                    throw new CommunicationLayerException(IUMStatus.SvcPwdWrong);
                }
                parameters.SetValue("Configured", 0);
            }
        }

        public void ZeroLastUpdateDate()
        {
            using (var parameters = OpenParameters())
            {
                parameters.SetValue("LastUpdateDate", DateTime.MinValue.ToString("o"));
            }
        }
    }
}

namespace Intel.SBA.Common.Configuration
{
    public static class ServiceConfiguration
    {
        public static Status IsServiceConfigured(out bool isConfigured)
        {
            try
            {
                isConfigured = new Intel.SBA.ServiceManager.Common.ServiceManager().IsServiceConfigured();
                return Status.IsSuccess;
            }
            catch (CommunicationLayerException)
            {
                isConfigured = false;
                return Status.ServiceNotFound;
            }
        }
    }
}
