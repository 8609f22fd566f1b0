/*
 * Runs one install, uninstall or status step each time the process starts. Main sets up logging
 * and calls Run. ProcessCommandLine turns one switch, plus an optional value, into runType and the
 * related fields, and Run sends it to one handler whose ExitCode becomes the process exit code.
 * Install steps place a certificate, run an optional external setup program, restore shortcuts,
 * create a directory symlink and write registry values. Uninstall steps unconfigure features and
 * remove shortcuts, WMI namespaces and the symlink. Each run is a separate process, so state
 * between steps lives on disk: the fixed temp folder and values under the product registry key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using Intel.SBA.Common;
using Intel.SBA.Common.Configuration;
using Intel.SBA.ServiceManager;
using Intel.SBA.ServiceManager.Common;
using Intel.SBA.Utils;
using Microsoft.Win32;

namespace SBA_Proxy
{
    public sealed class SBA : IDisposable
    {
        private readonly List<string> _hotfixShortcutsDeletionWorkaroundVersions = new List<string>() { "1.0.15", "1.0.16", "1.0.17", "1.0.19" };
        /// <summary>
        /// A fixed folder under the current user's temp path. It outlives this process, so a later
        /// PostInstall or PostInstallPreServiceStarting run can find the shortcuts that
        /// CanInstallHotfix saved. PostInstall deletes it after restoring them.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), "3b61da48-c568-47a0-9b63-4fc5501c5135");
        /// <summary>
        /// Resolved from the current working directory, not the executable's folder. With a working
        /// directory of D:\a\b\c, the parent is D:\a\b and the path becomes
        /// D:\a\b\..\..\Install\ExternalSetup.exe, which resolves to D:\Install\ExternalSetup.exe.
        /// The value is computed once, when the type is first used.
        /// </summary>
        public static readonly String CustomizedInstaller = Path.Combine(Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).FullName, @"..\..\Install"), "ExternalSetup.exe");

        #region typedefs

        /// <summary>
        /// Sent to the external setup program as its only argument through ToString, so that
        /// program receives the member names PreInstall and PostInstall.
        /// </summary>
        private enum CustomizationsStep
        {
            PreInstall = 0,
            PostInstall = 1
        };

        /// <summary>
        /// Main returns these values as the process exit code, so the numbers are what the calling
        /// step sees. Fail and UpgradeVersionNotSupported share the value 1, so an exit value of 1
        /// compares equal to both.
        /// </summary>
        private enum ExitCode
        {
            Success = 0,
            Fail = 1,
            UpgradeVersionNotSupported = 1,
            UpgradeSameVersion = 2,
            FailedToGetFwStatus = 3,
            PasswordLock = 4,
            ServiceIsNotRunning = 5,
            CannotStartCustomizedInstaller = 6,
            CustomizedInstallerFailed = 7,
            PostInstallFail = 8,
            PostInstallFailCreateShortcuts = 9,
            PostInstallFailResellerIdTempFolder = 10,
            PostInstallFailCreateResellerWmiNamespace = 11,
            PreInstallFail = 12,
            PreInstallFailInstallCertificates = 13,
        }
        /// <summary>
        /// Cast from the integer that follows -SetInstallationState. A number with no member, such
        /// as 5, still casts without error and lands in the default branch of SetInstallState.
        /// </summary>
        private enum InstallState
        {
            Unknown = 0,
            StartInstall = 1,
            InstallFinished = 2,
            InstallCanceled = 3,
            StartUpgrade = 11,
            UpgradeFinished = 12,
            UpgradeCanceled = 13,
            StartUninstall = 21,
            UninstallFinished = 22,
            UninstallCanceled = 23
        }

        /// <summary>
        /// Written only by ProcessCommandLine and read only by SetInstallState.
        /// </summary>
        private InstallState eInstallState;

        /// <summary>
        /// Set to 1 when -delFiles was given and left at 0 otherwise. DeleteFilesWhileUnconfiguring
        /// removes the backup data file only when it is 1.
        /// </summary>
        private int DelFilesSelected;

        /// <summary>
        /// A read-only password built from the value after -chkpw or -uncnfg, or an empty one for
        /// -isemptypass. It stays null for every other command.
        /// </summary>
        private System.Security.SecureString sPassword;

        /// <summary>
        /// P/Invoke binding to CreateSymbolicLinkW, which returns nonzero on success and zero on
        /// failure. CreateSymbolicLink passes flag 1 so that a directory link is made.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLinkW", CharSet = CharSet.Unicode)]
            public static extern int CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);
        }

        /// <summary>
        /// ProcessCommandLine picks the value. When several command switches appear, the last one
        /// wins, because each switch simply overwrites runType.
        /// </summary>
        private enum RUN_TYPE
        {
            rtNone,
            rtSetInstallState,
            rtIsSBA,
            rtIsConfigured,
            rtCanInstallHotfix,
            rtCheckPassword,
            rtCheckEmptyPassword,
            rtUnConfig,
            rtPreInstall,
            rtPostInstall,
            rtPostInstallPreServiceStarting,
            rtPreUnInstall,
            rtPostUnInstall
        }
        
        /// <summary>
        /// Stays rtNone when no command switch was recognised. Run then prints a message and
        /// returns Fail.
        /// </summary>
        private RUN_TYPE runType = RUN_TYPE.rtNone;

        #endregion

        /// <summary>
        /// Private, so Main is the only place an instance is created, one per process run.
        /// </summary>
        private SBA()
        {

        }

        #region private statics

        /// <summary>
        /// Points the logger at its folder before Init so that the first log lines go there, logs
        /// the masked arguments, then runs one command. An exception that escapes Run is logged and
        /// the process exits with 1. Otherwise the handler's ExitCode value is the exit code.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                CreateLoggerPath();
                SbaLogger.Instance.Init("IntelSBAInstaller");
                LogArguments(args);

                var proxy = new SBA();
                // note - exit codes are returned in case of specific errors from launched process
                var exitCode = proxy.Run(args);
                return (int)exitCode;
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex);
            }
            return 1;
        }

        /// <summary>
        /// Returns Fail when parsing failed or no command was given. The password checks with and
        /// without a value share CheckPassword; they differ only in how ProcessCommandLine filled
        /// sPassword.
        /// </summary>
        private ExitCode Run(string[] args)
        {
            ExitCode exitCode = ExitCode.Fail;
            // ProcessCommandLine may already have set runType when it returns false, but no
            // handler runs in that case.
            if (ProcessCommandLine(ref args))
            {
                switch (runType)
                {
                    case RUN_TYPE.rtNone:
                        Console.WriteLine("No command provided");
                        break;
                    case RUN_TYPE.rtSetInstallState:
                        exitCode = SetInstallState();
                        break;
                    case RUN_TYPE.rtCheckPassword:
                    case RUN_TYPE.rtCheckEmptyPassword:
                        exitCode = CheckPassword();
                        break;
                    case RUN_TYPE.rtIsSBA:
                        exitCode = IsSBA();
                        break;
                    case RUN_TYPE.rtCanInstallHotfix:
                        exitCode = CanInstallHotfix();
                        break;
                    case RUN_TYPE.rtIsConfigured:
                        bool isConfigured;
                        // For -iscfg, FailedToGetFwStatus (the firmware query threw) is reported
                        // as Success, and Success goes on to the service checks. Fail has no case,
                        // so exitCode keeps its initial Fail.
                        ExitCode result = IsFWConfigured();
                        switch (result)
                        {
                            case ExitCode.FailedToGetFwStatus:
                                exitCode = ExitCode.Success;
                                //error or unknown
                                break;
                            case ExitCode.Success:
                                //maybe configured
                                if (PlatformFeatureManager.Instance.MyPlatform == Platform.Discreet &&
                                    IsSBADisabled())
                                {
                                    // On discrete platforms, a service whose start mode is
                                    // Disabled gives Fail even though the firmware reports
                                    // configured.
                                    exitCode = ExitCode.Fail;
                                    break;
                                }
                                // Success only when the query returns IsSuccess and the service
                                // says it is configured. Any other status, or an unconfigured
                                // service, gives Fail.
                                var ret = ServiceConfiguration.IsServiceConfigured(out isConfigured);
                                exitCode = (ret == Status.IsSuccess && isConfigured) ? ExitCode.Success : ExitCode.Fail;
                                break;
                        }
                        break;
                    case RUN_TYPE.rtUnConfig:
                        exitCode = Unconfigure();
                        break;
                    case RUN_TYPE.rtPreInstall:
                        exitCode = PreInstall();
                        break;
                    case RUN_TYPE.rtPostInstall:
                        exitCode = PostInstall();
                        break;
                    case RUN_TYPE.rtPostInstallPreServiceStarting:
                        exitCode = PostInstallPreServiceStarting();
                        break;
                    case RUN_TYPE.rtPreUnInstall:
                        exitCode = PreUnInstall();
                        break;
                    case RUN_TYPE.rtPostUnInstall:
                        exitCode = PostUnInstall();
                        break;
                }
            }
            return exitCode;
        }

        /// <summary>
        /// Builds a logs folder under the root of the system directory's drive: a system directory
        /// of C:\Windows\system32 has root C:\, and the folder path starts there. Errors are
        /// swallowed, so if the folder can't be created, LogFilePath is simply not set and Main
        /// goes on to Init.
        /// </summary>
        private static void CreateLoggerPath()
        {
            try
            {
                var logsFolder = Path.Combine(Environment.SystemDirectory);
                var rootFolder = Path.GetPathRoot(logsFolder);
                var logsPath = $"{rootFolder}Intel\\Logs\\";

                if (!Directory.Exists(logsPath)) {
                    Directory.CreateDirectory(logsPath);
                }

                SbaLogger.LogFilePath = logsPath;
            }
            catch{}
        }

        /// <summary>
        /// Writes all arguments as one log line and replaces the value after chkpw or uncnfg with
        /// ****, so the password never reaches the log. Example: "-uncnfg pw -delFiles" is logged
        /// as "-uncnfg **** -delFiles ". Substring(1) drops the first character whatever it is, so
        /// both the - and / prefixes are masked the same way.
        /// </summary>
        private static void LogArguments(string[] args)
        {
            string argsStr = String.Empty;
            bool hideNext = false;
            foreach (string arg in args)
            {
                argsStr += (hideNext ? "****" : arg) + " ";
                // Computed after the argument is appended, so it masks the argument that follows,
                // not the switch itself. The length test keeps Substring(1) from throwing on an
                // empty argument.
                hideNext = arg.Length > 1 && (arg.Substring(1) == "chkpw" || arg.Substring(1) == "uncnfg");
            }

            SbaLogger.Instance.SupportInfo("======================= Command Recieved: " + argsStr + "===========================");
        }

        /// <summary>
        /// Always returns Success; what it does depends on the state number. StartUpgrade backs up
        /// the desktop shortcuts and records the installed version. UpgradeFinished and
        /// UpgradeCanceled restore those shortcuts. InstallFinished rewrites the product name.
        /// Every other state is only logged.
        /// </summary>
        private ExitCode SetInstallState()
        {
            SbaLogger.Instance.SupportInfo("InstallerState = " + eInstallState);

            switch (eInstallState)
            {
                case InstallState.StartUpgrade:
                    // The backup has to exist before the upgrade so that a later run, called with
                    // UpgradeFinished or UpgradeCanceled, has something to restore.
                    DeleteShortcutsHelper.BackupAllSbaShorcuts(WindowsUtils.GetPublicDesktopDirectory());
                    SetUpgradeState();
                    break;
                case InstallState.UpgradeFinished:
                case InstallState.UpgradeCanceled:
                    DeleteShortcutsHelper.RestoreAllSbaShorcuts(WindowsUtils.GetPublicDesktopDirectory());
                    break;
                case InstallState.InstallFinished:
                    IUMUtils.ChangeTheProductNameInsideRegistryXML(GlobalApplicationInfo.ProductName);
                    break;
                default:
                    break;
            }

            return ExitCode.Success;

        }

        /// <summary>
        /// Runs ExternalSetup.exe with the step name, waits for it, and maps its exit value to an
        /// ExitCode. Values 0 to 13 pass through as the matching member: 0 is Success and 7 is
        /// CustomizedInstallerFailed. Any other value, such as 20 or -1, becomes
        /// CustomizedInstallerFailed. The launcher results -2 and -3 are logged and give
        /// CannotStartCustomizedInstaller. When the program is absent, the PostInstall step builds
        /// shortcuts from the link saved in _tempFolder and returns Success.
        /// </summary>
        private ExitCode ApplyCustomizations(CustomizationsStep step)
        {
            if (File.Exists(CustomizedInstaller))
            {
                SbaLogger.Instance.Info("ApplyCustomizations File exists: " + CustomizedInstaller);

                SbaLogger.Instance.Info("calling process start with " + CustomizedInstaller + " and " + step);

                const bool isWaitForExit = true;
                const bool shouldWriteLog = false;
                int exitVal = Intel.SBA.Common.UI.CommandLauncher.LaunchWaitForExit(CustomizedInstaller, step.ToString(), isWaitForExit, shouldWriteLog);
                if (exitVal == -2)
                {
                    SbaLogger.Instance.Error("process is NULL");
                    return ExitCode.CannotStartCustomizedInstaller;
                }
                else if (exitVal == -3)
                {
                    SbaLogger.Instance.Error("The file: " + CustomizedInstaller + " is corrupted!");
                    return ExitCode.CannotStartCustomizedInstaller;
                }

                SbaLogger.Instance.Info("process exit with " + exitVal);
                //success or below is success
                return exitVal >= 0 && exitVal <= 13 ? (ExitCode)exitVal : ExitCode.CustomizedInstallerFailed;
            }
            else
            {
                if (step == CustomizationsStep.PostInstall)
                {
                    // GetLinkName is given _tempFolder, so the shortcuts are built from the copy
                    // that CanInstallHotfix saved there during an upgrade.
                    string destLink = DeleteShortcutsHelper.GetLinkName(_tempFolder);
                    DeleteShortcutsHelper.CreateShortcuts(destLink);
                }

                SbaLogger.Instance.Info("ApplyCustomizations File does not exists: " + CustomizedInstaller);
            }

            return ExitCode.Success;
        }

        /// <summary>
        /// Installs the certificate found two directory levels above the executable's base folder,
        /// then runs the PreInstall customization and returns its result. An exception from either
        /// call reaches Main, which exits with 1.
        /// </summary>
        private ExitCode PreInstall()
        {
            SbaLogger.Instance.Info("Enter PreInstall, command = " + CustomizationsStep.PreInstall);
            var certPath = GetCertificatePath();
            CertificateUtils.InstallCertificate(certPath);
            // All preinstall jobs needs to run BEFORE calling the customized setup
            return ApplyCustomizations(CustomizationsStep.PreInstall);
        }

        /// <summary>
        /// Runs the PostInstall customization first and the product-name rewrite second. The
        /// customization's ExitCode is what gets returned. If the rewrite throws, the method never
        /// returns normally and Main's catch ends the process with 1.
        /// </summary>
        private ExitCode PostInstallPreServiceStarting()
        {
            SbaLogger.Instance.Info("Enter PostInstallPreServiceStarting, command = " + CustomizationsStep.PreInstall);
            // All post install jobs that needs to run BEFORE SBA starts
            var returnValue = ApplyCustomizations(CustomizationsStep.PostInstall);
            IUMUtils.ChangeTheProductNameInsideRegistryXML(GlobalApplicationInfo.ProductName);
            return returnValue;
        }

        /// <summary>
        /// Restores the shortcuts saved in _tempFolder: the start-menu files are copied back with
        /// overwrite, the desktop shortcut is copied to the public desktop, and then the folder is
        /// deleted. A failure in any of these steps is logged and the method carries on. After that
        /// come the shortcut, symlink, app-id, NoMetro, discovery-zone and license steps, in that
        /// order. Returns Success unless one of the calls without a catch throws.
        /// </summary>
        private ExitCode PostInstall()
        {
            if (Directory.Exists(_tempFolder))
            {
                try
                {
                    // Move previous shortcut in start menu
                    CopyFolderContent(_tempFolder, DeleteShortcutsHelper.StartMenuFolder, true, null);

                    // Copy previous shortcut to desktop
                    var desktopShortcutPath = DeleteShortcutsHelper.GetLinkName(_tempFolder);
                    // Overwrites any desktop shortcut with the same file name that is already on
                    // the public desktop.
                    File.Copy(desktopShortcutPath, Path.Combine(WindowsUtils.GetPublicDesktopDirectory(), Path.GetFileName(desktopShortcutPath)), true);

                    // Runs only after both copies succeed. If a copy throws, the saved shortcuts
                    // stay in the temp folder.
                    Directory.Delete(_tempFolder, true);
                }
                catch (Exception ex)
                {
                    SbaLogger.Instance.Error(ex, "Failed to copy desktop shortcut");
                }
            }
            SbaShortcutHelper.ChangeDesktopAndStartMenuTarget();

            // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process takes the else branch
            // even on a 64-bit system.
            if (IntPtr.Size == 8) //if OS is 64 bit
            {
                SbaLogger.Instance.SupportInfo("This is a 64 bit machine - try to create the symlink");
                CreateSymbolicLink();
            }
            else
            {
                SbaLogger.Instance.SupportInfo("This is a 32 bit machine - no need to create symlink");
            }
            SbaShortcutHelper.AddAppIdToShortcut();
            SetNoMetroRegistryKey();
            DiscoveryZoneHandler.PrepareSbaToWorkWithDiscoveryZone();
            // The tile is removed only when the build is not customized and the discovery-zone
            // check returns true.
            if (!GlobalApplicationInfo.IsSbaCustomized && DiscoveryZoneHandler.IsSbaIntegratedWithIEC())
            {
                SbaShortcutHelper.RemoveTile();
            }

            ResetLicenseAccepted();

            return ExitCode.Success;
        }

        /// <summary>
        /// Clears the stored license acceptance only when NeedsEULARenewal is true. Any failure,
        /// including one inside that check, is logged and swallowed, so PostInstall still returns
        /// Success.
        /// </summary>
        private void ResetLicenseAccepted()
        {
            try
            {
                if (!NeedsEULARenewal()) { return; }
                AllUsersGuiData.Instance.LicenseAccepted = false;
                AllUsersGuiData.Instance.Save();
                SbaLogger.Instance.SupportInfo("LicenseAccepted set to false");
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error("An error occurred while trying to set LicenseAccepted to false");
                SbaLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// True only when the registry Version starts with "1." and the service is not configured.
        /// A missing key or value makes GetPrevSBAversion return "", which gives false. Example:
        /// "1.1.27" with an unconfigured service gives true, while "2.0.30" gives false.
        /// </summary>
        private bool NeedsEULARenewal()
        {
            var prevVersion = GetPrevSBAversion();
            var serviceManager = new Intel.SBA.ServiceManager.Common.ServiceManager();
            return (prevVersion.StartsWith("1.") && !serviceManager.IsServiceConfigured());
        }

        /// <summary>
        /// Returns "" instead of null when the key or the Version value is missing, so callers can
        /// call string methods on the result directly. The value is cast to string, so a Version
        /// stored as a non-string type would throw.
        /// </summary>
        private string GetPrevSBAversion()
        {
            const string key = @"Software\Intel\Intel(R) Small Business Advantage";
            var sbaRegistry = Registry.LocalMachine.OpenSubKey(key);
            if (sbaRegistry == null)
            {
                return "";
            }
            var version = (string)sbaRegistry.GetValue("Version");
            sbaRegistry.Close();
            if (version == null)
            {
                return "";
            }
            return version;
        }

        /// <summary>
        /// Makes sure the product key exists, creating it and reopening it for writing when it is
        /// absent. It then writes NoMetro as 0 when the startup link exists and 1 when it does not.
        /// If the key still can't be opened, nothing is written. Errors are logged and swallowed.
        /// </summary>
        private void SetNoMetroRegistryKey()
        {
            try
            {

                var sbaRegistry = Registry.LocalMachine.OpenSubKey(@"Software\Intel\Intel(R) Small Business Advantage", true);
                if (sbaRegistry == null)
                {
                    // The key returned by CreateSubKey is closed at once. SetValue uses the
                    // writable reopen on the next line.
                    Registry.LocalMachine.CreateSubKey(@"Software\Intel\Intel(R) Small Business Advantage")?.Close();
                    sbaRegistry = Registry.LocalMachine.OpenSubKey(@"Software\Intel\Intel(R) Small Business Advantage", true);
                }
                
                if (sbaRegistry == null) 
                { 
                    return;
                }

                sbaRegistry.SetValue("NoMetro", SbaShortcutHelper.SbaStartupLinkExists() ? 0 : 1);
                sbaRegistry.Close();
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Copies Version into UpgradedFromVersion under the product key. When the key or the value
        /// is missing, it logs a warning and changes nothing. Exceptions are logged and swallowed,
        /// so SetInstallState still returns Success.
        /// </summary>
        private void SetUpgradeState()
        {
            try
            {
                const string key = @"Software\Intel\Intel(R) Small Business Advantage";
                var sbaRegistry = Registry.LocalMachine.OpenSubKey(key, true);
                if (sbaRegistry == null)
                {
                    SbaLogger.Instance.Warning("Can't open SBA registry " + key);
                    return;
                }

                var version = (string)sbaRegistry.GetValue("Version");
                if (version == null)
                {
                    sbaRegistry.Close();
                    SbaLogger.Instance.Warning("Can't get Version key from SBA registry " + key);
                    return;
                }

                sbaRegistry.SetValue("UpgradedFromVersion", version);
                sbaRegistry.Close();
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Creates a hidden directory symlink under &lt;SystemDrive&gt;\Program Files (x86) that
        /// points to the same product folder under ProgramFiles, creating the parent folder first
        /// if needed. If a folder or link already exists at that path, it is left untouched.
        /// Exceptions are only logged, and a zero result from the native call only skips hiding the
        /// link.
        /// </summary>
        private static void CreateSymbolicLink()
        {
            try
            {
                SbaLogger.Instance.SupportInfo("Creating sym link");
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Intel\\Intel(R) Small Business Advantage";
                SbaLogger.Instance.SupportInfo("sym link target path is " + folderPath);
                // Rooted at the system drive, where DeleteSymbolicLink looks for it.
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                string pathToCreateSymLink = systemDrive + "\\Program Files (x86)\\Intel\\Intel(R) Small Business Advantage";
                SbaLogger.Instance.SupportInfo("sym link path is " + pathToCreateSymLink);

                if (!Directory.Exists(systemDrive + "\\Program Files (x86)\\Intel"))
                {
                    SbaLogger.Instance.SupportInfo("The path to Intel doesn't exist - create a folder");
                    Directory.CreateDirectory(systemDrive + "\\Program Files (x86)\\Intel");
                }

                if (Directory.Exists(pathToCreateSymLink))
                {
                    SbaLogger.Instance.SupportInfo("The sym link path already exists - return");
                    return;
                }
                SbaLogger.Instance.SupportInfo("Creating the sym link");
                // Flag 1 requests a directory link. The link path comes first and the target
                // second.
                int res = NativeMethods.CreateSymbolicLink(pathToCreateSymLink, folderPath, 1);
                SbaLogger.Instance.SupportInfo("res is " + res);
                if (res != 0)
                {
                    SbaLogger.Instance.SupportInfo("symlink was created successfully");
                    SbaLogger.Instance.SupportInfo("setting the file to be hidden");
                    // Runs only when the native call returned nonzero.
                    File.SetAttributes(pathToCreateSymLink, FileAttributes.Hidden);
                }
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Warning("Failed to create symbolic link");
                SbaLogger.Instance.Warning(ex);
                SbaLogger.Instance.SupportInfo("Failed to create symbolic link");
                SbaLogger.Instance.SupportInfo(ex);
            }

        }

        /// <summary>
        /// Decides whether this package may upgrade the installed version. It reads Version from
        /// the product key and returns Fail if the key or value is missing. It returns
        /// UpgradeSameVersion when that equals this assembly's version. Otherwise it returns
        /// Success only when the installed version contains an entry of the platform's list, after
        /// several best-effort preparation steps whose failures are only logged. No match, or any
        /// exception, gives Fail.
        /// </summary>
        private ExitCode CanInstallHotfix()
        {
            try
            {
                var supportedUpgradeVersions = PlatformFeatureManager.Instance.MyPlatform == Platform.Discreet ? new List<string> { "1.1", "2.0.12" } : new List<string> { "1.0.15", "1.0.16", "1.0.17", "1.0.19", "1.0.21", "1.0.22", "1.0.23", "1.0.24", "1.1.20", "1.1.21", "1.1.22", "1.1.25", "1.1.26", "1.1.27", "2.0.30", "2.0.31", "2.0.32", "2.1.32", "2.1.37", "2.2.38", "2.2.39", "2.2.40", "2.2.41", "2.2.42", "2.2.47", "2.2.48", "2.2.51", "3.0.40", "3.0.53", "3.1.53"};
                var sbaRegistry = Registry.LocalMachine.OpenSubKey(@"Software\Intel\Intel(R) Small Business Advantage");
                
                if (sbaRegistry == null)
                {
                    return ExitCode.Fail;
                }
                var currVersion = (string)sbaRegistry.GetValue("Version");
                sbaRegistry.Close();
                if (currVersion == null)
                {
                    return ExitCode.Fail;
                }

                var upgradeVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                SbaLogger.Instance.Info("Current Installed Version: " + currVersion);
                SbaLogger.Instance.Info("Upgrade Version: " + upgradeVersion);

                if (upgradeVersion.Equals(currVersion, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ExitCode.UpgradeSameVersion;
                }

                if (supportedUpgradeVersions.Any(ver => currVersion.Contains(ver)))
                {
                    if (Int32.Parse(upgradeVersion.Substring(0, 1)) >= 3 && Int32.Parse(currVersion.Substring(0, 1)) < 3)
                    {
                        // This is an Intel SBA 3.0 upgrade
                        // we need to save the AgentId:

                        BackUpAgentID();


                    }

                    #region Workaround for hotfix installation failure with Desktop shortcut startup not deleted
                    
                    try
                    {
                        // For the listed versions, the start-menu folder's files are saved into
                        // _tempFolder. If that folder is missing, the public desktop shortcut is
                        // saved instead, and a later PostInstall restores it.
                        if (_hotfixShortcutsDeletionWorkaroundVersions.Any(ver => currVersion.Contains(ver)))
                        {
                            var didCopy = CopyFolderContent(DeleteShortcutsHelper.StartMenuFolder, _tempFolder, true, null);
                            if (!didCopy)
                            {
                                // Move we couldn't move the start menu shortcut, move the desktop shortcut
                                string destPath = DeleteShortcutsHelper.GetLinkName(WindowsUtils.GetPublicDesktopDirectory());
                                FileInfo info = new FileInfo(destPath);
                                if (File.Exists(destPath))
                                {
                                    SbaLogger.Instance.Info("Coying shortcut " + destPath);
                                    // _tempFolder exists here because CopyFolderContent creates
                                    // its target even when the source is missing. Without
                                    // overwrite, File.Copy throws if an earlier run already saved
                                    // the shortcut; the surrounding catch logs that and the check
                                    // goes on.
                                    File.Copy(destPath, _tempFolder + Path.DirectorySeparatorChar + info.Name);
                                }
                                else
                                {
                                    SbaLogger.Instance.Info("Shortcut " + destPath + " not found");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SbaLogger.Instance.Info("Failed to copy the start menu folder");
                        SbaLogger.Instance.Info(ex);
                    }

                    #endregion

                    #region Workaround for permissions init order bug
                    try
                    {
                        try
                        {
                            // An ACL-clearing failure is caught on its own, so the zh-HK copy
                            // below still runs.
                            FileSystemAccessControl.ClearFolderAcls(GlobalApplicationInfo.ApplicationDataPath);
                        }
                        catch (Exception ex)
                        {
                            SbaLogger.Instance.Info("Failed to clear folder ACLs from :" + GlobalApplicationInfo.ApplicationDataPath);
                            SbaLogger.Instance.Info(ex);
                        }

                        // Copies the top-level files of the zh-HK data folder into zh-TW without
                        // overwriting and renames each one, so x.zh-HK.xml becomes x.zh-TW.xml. A
                        // missing zh-HK folder only logs a warning, but an empty zh-TW folder is
                        // still created.
                        CopyFolderContent(Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "zh-HK"), Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "zh-TW"), false, filename => { return filename.Replace("zh-HK", "zh-TW"); });
                    }
                    catch (Exception ex)
                    {
                        SbaLogger.Instance.Info("Failed to copy zh-HK folder to zh-TW folder");
                        SbaLogger.Instance.Info(ex);
                    }
                    #endregion

                    #region Workaround for hotfix not reseting wait time for update check

                    try
                    {
                        SbaLogger.Instance.Verbose("Try to ZeroLastUpdateDate");
                        var serviceManager = new Intel.SBA.ServiceManager.Common.ServiceManager();
                        // A failure here is logged as a warning and the result stays Success.
                        serviceManager.ZeroLastUpdateDate();
                    }
                    catch (Exception ex)
                    {
                        SbaLogger.Instance.Warning("Failed to ZeroLastUpdateDate");
                        SbaLogger.Instance.Warning(ex);
                    }

                    #endregion

                    return ExitCode.Success;
                }

                return ExitCode.Fail;
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Info(" exception in  CanInstallHotfix : " + ex);
            }
            return ExitCode.Fail;
        }

        /// <summary>
        /// Delegates to UnConfigureWhenMachineUnprovisioned. Any exception not handled there is
        /// logged and turned into Fail.
        /// </summary>
        private ExitCode PreUnInstall()
        {
            try
            {
                SbaLogger.Instance.Info(" entered  PreUnInstall");
                SbaLogger.Instance.Info(" 3.0 uninstaller is working to uninstall 2.2 ?????");

                return UnConfigureWhenMachineUnprovisioned();
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Info(" exception in  PreUnInstall : " + ex);
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// Runs the removal steps in order. The shortcut, WMI and symlink steps catch their own
        /// errors, so only an exception from the last three calls makes this return Fail, and that
        /// exception skips the calls after it.
        /// </summary>
        private ExitCode PostUnInstall()
        {
            try
            {
                SbaLogger.Instance.Info(" entered  PostUnInstall");

                //delete shortcut and start menu folder
                DeleteDesktopAndStartMenuShortcuts();

                DeleteWmiNamespaces();
                DeleteSymbolicLink();

                DiscoveryZoneHandler.RemoveDZHandlers();
                UnregisterCCF();
                TrayIconCleaner.RemovePhantomIcons();
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Info(" exception in  PostUnInstall : " + ex);
                return ExitCode.Fail;
            }

            return ExitCode.Success;
        }

        private void UnregisterCCF()
        {
            Intel.SBA.SbaCcf.SbaCcfCfg.UnregistrySbaFromCcf();
        }

        /// <summary>
        /// Deletes the link made by CreateSymbolicLink only when the path exists and carries the
        /// reparse-point attribute. A plain folder at that path is not deleted by this method.
        /// Errors are logged as warnings.
        /// </summary>
        private void DeleteSymbolicLink()
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(Environment.GetEnvironmentVariable("SystemDrive") + "\\Program Files (x86)\\Intel\\Intel(R) Small Business Advantage");
                bool isSymLink = (info.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
                if (info.Exists)
                {
                    if (isSymLink)
                        info.Delete();
                }
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Warning("Failed to delete symbolic link");
                SbaLogger.Instance.Warning(ex);
            }
        }

        /// <summary>
        /// Both namespaces are removed inside one try, so if the first removal throws, the second
        /// is not attempted.
        /// </summary>
        private static void DeleteWmiNamespaces()
        {
            try
            {
                SBA_InstallerHelper.DeleteWmiNamespace("Intel_SBA_Info");
                SBA_InstallerHelper.DeleteWmiNamespace("Intel_SBA");
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Warning(ex);
            }
        }

        /// <summary>
        /// Deletes the shortcuts from the public desktop and the public start folder, then removes
        /// the start-menu folder recursively. If that folder is not found, it tries again with (R)
        /// or (r) replaced by ®, so "Foo(R) Bar" becomes "Foo® Bar". Any exception ends the method
        /// with a warning and skips the steps after it.
        /// </summary>
        private static void DeleteDesktopAndStartMenuShortcuts()
        {
            try
            {
                SbaLogger.Instance.Info("Delete shortcut and start menu folder");
                //Desktop shortcut
                string destPath = DeleteShortcutsHelper.GetLinkName(WindowsUtils.GetPublicDesktopDirectory());
                SbaShortcutHelper.GetSbaStartMenuLink();
                DeleteShortcutsHelper.DeleteAllSbaShorcuts(Path.GetDirectoryName(destPath), false);
                WindowsUtils.GetPublicStartDirectory();

                //Intel® Small Business Advantage folder under start menu (contains start,stop,diagnostic and uninstaller)
                DeleteShortcutsHelper.DeleteAllSbaShorcuts(WindowsUtils.GetPublicStartDirectory(), false);

                string folderPath = DeleteShortcutsHelper.StartMenuFolder;
                if (Directory.Exists(folderPath))
                {
                    SbaLogger.Instance.Info("Deleting start menu folder " + folderPath);
                    File.SetAttributes(folderPath, FileAttributes.Normal);
                    Directory.Delete(folderPath, true);
                }
                else
                {
                    SbaLogger.Instance.Info("Start menu folder " + folderPath + " not found. Trying to delete with '®' instead of '(R)'/'(r)' too");
                    string folderPathV2 = folderPath.Replace("(R)", "®");
                    folderPathV2 = folderPathV2.Replace("(r)", "®");

                    if (Directory.Exists(folderPathV2))
                    {
                        SbaLogger.Instance.Info("Deleting start menu folder " + folderPathV2);
                        File.SetAttributes(folderPathV2, FileAttributes.Normal);
                        Directory.Delete(folderPathV2, true);
                    }
                }
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Warning(ex);
            }
        }

        /// <summary>
        /// Copies only the top-level files of sourcePath into targetPath, renaming each through
        /// filenameConverter when one is given. The target folder is created first, even when the
        /// source is missing. With overwrite false an existing destination file is kept; with true
        /// it is replaced. Returns true when the source exists, even if it is empty, and false
        /// otherwise. Copy errors reach the caller.
        /// </summary>
        private bool CopyFolderContent(string sourcePath, string targetPath, bool overwrite, Func<string, string> filenameConverter)
        {
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }
            if (Directory.Exists(sourcePath))
            {
                string[] files = Directory.GetFiles(sourcePath);
                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    if (filenameConverter != null)
                    {
                        fileName = filenameConverter(fileName);
                    }
                    string destFile = Path.Combine(targetPath, fileName);
                    if (overwrite || !File.Exists(destFile))
                    {
                        File.Copy(file, destFile, overwrite);
                    }
                    SbaLogger.Instance.Info(String.Format("Copied {0} -> {1}", file, destFile));
                }
                return true;
            }
            SbaLogger.Instance.Warning("Source path does not exist! " + sourcePath);
            return false;
        }

        /// <summary>
        /// Success only when the firmware query succeeds and answers yes. A non-success status, a
        /// no answer, or an exception each give Fail.
        /// </summary>
        private ExitCode IsSBA()
        {
            try
            {
                bool isSba;
                IntelSba.Status err = IntelSba.SbaFwManagerFactory.Instance.IsSbaMachine(out isSba);
                if (err != IntelSba.Status.Success)
                {
                    SbaLogger.Instance.Error("IsSbaMachine returned: " + err);
                    return ExitCode.Fail;
                }
                return isSba ? ExitCode.Success : ExitCode.Fail;
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.SupportInfo(ex, "Failed to check is sba machine");
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// Looks up the service by name through the WMI Win32_Service class and reports whether its
        /// StartMode is "Disabled". Only the first result is examined. A query error gives false,
        /// the same answer as a service that doesn't exist.
        /// </summary>
        private static bool IsSBADisabled()
        {
            string queryString = string.Format("SELECT * FROM Win32_Service WHERE Name = '{0}'", SbaServiceController.ServiceName);
            using (var query = new ManagementObjectSearcher(queryString))
            {
                try
                {
                    using (var results = query.Get())
                    {
                        foreach (var wmiServiceObject in results)
                        {
                            SbaLogger.Instance.Info(" StartMode of intelsba service is " + wmiServiceObject.GetPropertyValue("StartMode"));
                            return wmiServiceObject.GetPropertyValue("StartMode").ToString() == "Disabled";
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false; // service doesn't exist
        }

        /// <summary>
        /// Has three outcomes. Success means the firmware reports configured. Fail means the status
        /// call failed or reported not configured. FailedToGetFwStatus means the query threw.
        /// CheckPassword, Unconfigure and UnConfigureWhenMachineUnprovisioned test only for Fail,
        /// so a query that throws sends them down their configured path.
        /// </summary>
        private ExitCode IsFWConfigured()
        {
            ExitCode exitCode;
            try
            {
                var isFWConfig = false;
                IntelSba.Status retVal = IntelSba.SbaFwManagerFactory.Instance.IsFwConfigured(out isFWConfig);
                SbaLogger.Instance.Info(" IsFWConfigured - 0 if the system is configured, 1 if not, any other value is an error        IsFwConfigured = " + isFWConfig + "   status == Success = " + (retVal == IntelSba.Status.Success));
                if (retVal != IntelSba.Status.Success)
                {
                    SbaLogger.Instance.Error("IsSbaMachine returned: " + retVal);
                    return ExitCode.Fail;
                }
                exitCode = isFWConfig ? ExitCode.Success : ExitCode.Fail;
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex);
                exitCode = ExitCode.FailedToGetFwStatus;
            }
            return exitCode;
        }

        /// <summary>
        /// Stops the agent processes first. Only when IsFWConfigured returns Fail does it run the
        /// USB and health-center unconfiguration, in that order. The first of those two that throws
        /// ends the method with Fail and skips the second. Success covers both the configured case,
        /// where nothing is unconfigured, and a finished unconfiguration.
        /// </summary>
        private ExitCode UnConfigureWhenMachineUnprovisioned()
        {
            try
            {
                KillTcAgnet();
                SbaLogger.Instance.Info(" entered  installer function unconfigureWhenMachineUnprovisioned");

                if (IsFWConfigured() == ExitCode.Fail)
                {
                    try
                    {
                        SbaLogger.Instance.Info(" before UsbProcessing.UnconfigureWhenMachineUnprovisioned");
                        Intel.SBA.UsbBlocker.Service.UsbProcessing.UnconfigureWhenMachineUnprovisioned();
                        SbaLogger.Instance.Info(" after UsbProcessing.UnconfigureWhenMachineUnprovisioned");
                    }
                    catch (Exception ex)
                    {
                        SbaLogger.Instance.Error(ex);
                        return ExitCode.Fail;
                    }
                    try
                    {
                        SbaLogger.Instance.Info(" before HealthCenter.UnconfigureWhenMachineUnprovisioned");
                        Intel.SBA.PCHealthCenter.Service.HealthCenter.UnconfigureWhenMachineUnprovisioned();
                        SbaLogger.Instance.Info(" after HealthCenter.UnconfigureWhenMachineUnprovisioned");
                    }
                    catch (Exception ex)
                    {
                        SbaLogger.Instance.Error(ex);
                        return ExitCode.Fail;
                    }
                }
                return ExitCode.Success;
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex);
                return ExitCode.Fail;
            }
            
        }

        /// <summary>
        /// Returns Success when the firmware or the service is not configured. Returns
        /// ServiceIsNotRunning when the service is in any state other than Running, Fail for a
        /// wrong password, and PasswordLock for either lock status. For -isemptypass, the same
        /// check runs with an empty password.
        /// </summary>
        private ExitCode CheckPassword()
        {
            try
            {
                //return success if SBA is not configured
                if (IsFWConfigured() == ExitCode.Fail)
                {
                    return ExitCode.Success;
                }

                // The service is looked up by this name. If no such service exists, reading Status
                // throws, and the general catch below turns that into Fail.
                using (ServiceController sc = new ServiceController("Intel(R) Small Business Advantage"))
                {
                    //return fail if service is not running
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Running:
                            break;
                        default:
                            return ExitCode.ServiceIsNotRunning;
                    }
                }
                {
                    var serviceMngr = new Intel.SBA.ServiceManager.Common.ServiceManager();
                    if (serviceMngr.IsServiceConfigured())
                    {
                        if (!serviceMngr.IsServicePasswordOk(sPassword))
                        {
                            return ExitCode.Fail;
                        }
                    }
                    else
                    {
                        return ExitCode.Success;
                    }
                }
                return ExitCode.Success;
            }
            catch (CommunicationLayerException ex)
            {
                // Only the two lock statuses map to PasswordLock. Every other communication
                // failure gives Fail without being logged.
                if (ex.Status == IUMStatus.SvcPwdLocked || ex.Status == IUMStatus.SvcPwdResetLocked)
                {
                    return ExitCode.PasswordLock;
                }
                else
                {
                    return ExitCode.Fail;
                }
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex);
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// When the firmware is unconfigured, it calls UnConfigureWhenMachineUnprovisioned, deletes
        /// files, and returns that call's result. Otherwise it unconfigures the service with the
        /// command-line password if the service is configured, deletes files, and returns Success.
        /// Any exception, including one from the file deletion, gives Fail.
        /// </summary>
        private ExitCode Unconfigure()
        {
            try
            {
                KillTcAgnet();
                SbaLogger.Instance.Info("in Unconfigure");
                if (IsFWConfigured() == ExitCode.Fail)
                {
                    SbaLogger.Instance.Info("FW is not configured");
                    ExitCode functionResult = UnConfigureWhenMachineUnprovisioned();
                    DeleteFilesWhileUnconfiguring();
                    return functionResult;
                }

                var serviceMngr = new Intel.SBA.ServiceManager.Common.ServiceManager();

                if (serviceMngr.IsServiceConfigured())
                {
                    serviceMngr.UnconfigureService(sPassword);
                }
                DeleteFilesWhileUnconfiguring();
                return ExitCode.Success;
            }
            catch (Exception exception)
            {
                SbaLogger.Instance.Error(exception);
                return ExitCode.Fail;
            }
        }

        /// <summary>
        /// Always removes the GUI data folder recursively, and an error there reaches the caller.
        /// The backup data file, whose path is ApplicationDataPath plus an extension taken from the
        /// message table, is removed only when -delFiles was given, and errors there are only
        /// logged.
        /// </summary>
        private void DeleteFilesWhileUnconfiguring()
        {
            if (Directory.Exists(GlobalApplicationInfo.ApplicationGuiDataPath))
            {
                Directory.Delete(GlobalApplicationInfo.ApplicationGuiDataPath, true);
            }

            SbaLogger.Instance.Info(" DelFilesSelected ? NO=0, YES=1         DelFilesSelected=" + DelFilesSelected);
            if (DelFilesSelected == 1)
            {
                try
                {
                    string pathAlternate = GlobalApplicationInfo.ApplicationDataPath + LocalizedMessages.GetMessage(NonLocalizedMessagesId.BackupFileExtension);
                    SbaLogger.Instance.Info("trying to delete " + pathAlternate);
                    if (File.Exists(pathAlternate))
                    {
                        File.Delete(pathAlternate);
                    }
                    SbaLogger.Instance.Info("deleted " + pathAlternate);
                }
                catch (Exception ex)
                {
                    SbaLogger.Instance.Error(" failed to del servicedata.bin files ex= " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Kills every running process with this name. An exception leaves the loop, so processes
        /// after the failing one keep running, and the error is only logged.
        /// </summary>
        private void KillTcAgnet()
        {
            try
            {
                const string processName = "ismagent";
                Process[] unconfigProcesses = Process.GetProcessesByName(processName);
                foreach (var unconfigProcess in unconfigProcesses)
                {
                    unconfigProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(" failed to kill TC agnet process(ismagent) ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Scans every argument but acts only on those starting with - or /; other arguments are
        /// ignored unless a switch before them takes them as its value. Switch names match
        /// case-sensitively. Example: "/chkpw secret" sets rtCheckPassword, moves i to "secret",
        /// stores it as a secure string, and resumes after it. A missing value makes args[++i]
        /// throw, which sets the result to false. Unknown switches also give false, but scanning
        /// continues.
        /// </summary>
        private bool ProcessCommandLine(ref string[] args)
        {
            var res = true;
            for (var i = 0; i < args.Length; ++i)
            {
                var arg = args[i];
                if ((arg[0] == '-') || (arg[0] == '/'))
                {
                    var tempArg = arg.Substring(1);
                    switch (tempArg)
                    {
                        // Accepted and does nothing, so this switch is not reported as an unknown
                        // command.
                        case "postInstallPreUIStart": //internal use only
                            break;
                        case "SetInstallationState":
                            try
                            {
                                runType = RUN_TYPE.rtSetInstallState;
                                // Example: "-SetInstallationState 12" gives UpgradeFinished. A
                                // non-numeric value throws FormatException, which is logged and
                                // makes the parse return false.
                                eInstallState = (InstallState)System.Convert.ToInt32(args[++i]);
                            }
                            catch (Exception ex)
                            {
                                SbaLogger.Instance.SupportInfo("In SetInstallationState");
                                SbaLogger.Instance.Error(ex, "In SetInstallationState");
                                res = false;
                            }
                            break;
                        case "issba":
                            runType = RUN_TYPE.rtIsSBA;
                            break;
                        case "iscfg":
                            runType = RUN_TYPE.rtIsConfigured;
                            break;
                        case "caninstallhotfix":
                            runType = RUN_TYPE.rtCanInstallHotfix;
                            break;
                        case "chkpw":
                            try
                            {
                                runType = RUN_TYPE.rtCheckPassword;
                                sPassword = StringToSecureString(args[++i]);
                            }
                            catch
                            {
                                Console.WriteLine("Missing argument");
                                res = false;
                            }
                            break;
                        case "isemptypass":
                            try
                            {
                                runType = RUN_TYPE.rtCheckEmptyPassword;
                                sPassword = StringToSecureString(string.Empty);
                            }
                            catch
                            {
                                Console.WriteLine("Missing argument");
                                res = false;
                            }
                            break;
                        case "uncnfg":
                            try
                            {
                                runType = RUN_TYPE.rtUnConfig;
                                sPassword = StringToSecureString(args[++i]);
                            }
                            catch
                            {
                                Console.WriteLine("Missing argument");
                                res = false;
                            }
                            break;
                        case "delFiles":
                            DelFilesSelected = 1;
                            break;
                        case "preInstall":
                            runType = RUN_TYPE.rtPreInstall;
                            break;
                        case "postInstall":
                            runType = RUN_TYPE.rtPostInstall;
                            break;
                        case "postInstallPreServiceStarting":
                            runType = RUN_TYPE.rtPostInstallPreServiceStarting;
                            break;
                        case "PreUnInstall":
                            runType = RUN_TYPE.rtPreUnInstall;
                            break;
                        case "postUnInstall":
                            runType = RUN_TYPE.rtPostUnInstall;
                            break;
                        default:
                            Console.WriteLine("Unknown command");
                            res = false;
                            break;
                    }
                }
            }
            return res;
        }

        #endregion

        /// <summary>
        /// Copies the characters one by one into a SecureString and marks it read-only. Null input
        /// returns null. An empty string gives an empty read-only value, which the empty-password
        /// check uses.
        /// </summary>
        public System.Security.SecureString StringToSecureString(string str)
        {
            if (str == null)
            {
                return null;
            }
            var res = new System.Security.SecureString();
            foreach (var c in str)
            {
                res.AppendChar(c);
            }

            res.MakeReadOnly();
            return res;
        }

        /// <summary>
        /// Copies IUM\config_public.ini to BK_config_public.ini in the same folder, overwriting any
        /// earlier backup. It copies only when the text contains the agent id in one of the five
        /// listed casings; other casings don't match. A missing IUM folder is only logged, and any
        /// error is logged without changing the result of CanInstallHotfix.
        /// </summary>
        private void BackUpAgentID()
        {
            SbaLogger.Instance.Verbose("BackingUP AgentID");
            try {
                string pathToIUM = Path.Combine(GlobalApplicationInfo.ApplicationDataPath, "IUM");
                if (Directory.Exists(pathToIUM)) {
                    string pathToConfigPublic = Path.Combine(pathToIUM, "config_public.ini");
                    string pathToBackupConfigPublic = Path.Combine(pathToIUM, "BK_config_public.ini");
                    if (File.Exists(pathToConfigPublic))
                    {
                        var configPublicText = File.ReadAllText(pathToConfigPublic);
                        if (configPublicText.Contains("AgentID") || configPublicText.Contains("AgentId") || configPublicText.Contains("Agentid") || configPublicText.Contains("agentid") || configPublicText.Contains("AGENTID"))
                        {
                            File.Copy(
                                pathToConfigPublic, 
                                pathToBackupConfigPublic, 
                                true);
                        }
                    }
                }
                else {
                    SbaLogger.Instance.Verbose("AgentID hasn't been created yet, So SBA 3.0 can be installed and registered as a new device");
                }
            }
            catch (Exception ex)
            {
                SbaLogger.Instance.Error(ex, "Failed to backup AgentID");
            }
        }

        /// <summary>
        /// Builds the path of AddTrustRootCA.cer in the folder two levels above the application's
        /// base directory. PreInstall installs the certificate from there.
        /// </summary>
        public static string GetCertificatePath()
        {
            string certificatePath = string.Empty;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            DirectoryInfo dirInfo = new DirectoryInfo(baseDir);
            certificatePath = dirInfo.Parent.Parent.FullName + Path.DirectorySeparatorChar + "AddTrustRootCA.cer";
            return certificatePath;
        }

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops. The shared logger instance is
        /// disposed only on an explicit Dispose, not from the finalizer, because other managed
        /// objects may already have been finalized by then.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) { return; }

            if (disposing)
            {
                // Free other state (managed objects).
                SbaLogger.Instance.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// Suppresses finalization once the instance is disposed, so the finalizer's Dispose(false)
        /// does not run for it afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes false, so the logger instance is left alone when cleanup comes only from the
        /// finalizer.
        /// </summary>
        ~SBA()
        {
            Dispose(false);
        }

        #endregion
    }

}
