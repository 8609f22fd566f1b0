/*
 * Gives every test a fresh folder tree under the temp folder with its own copy of SBA_Proxy.exe,
 * and runs that copy under mono. Environment variables point its known folders, temp folder,
 * registry and platform inputs into the tree. The registry folder belongs to the test process and
 * is shared by every sandbox; each constructor clears its SOFTWARE and SYSTEM trees. That is why
 * test parallelization is switched off for the assembly. The static Set, Get and Exists helpers
 * work on that same registry from the test side.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SBA_Proxy.Tests
{
    /// <summary>
    /// Runs SBA_Proxy.exe as the installer does, in folders of its own. The registry folder is the test
    /// process's own too (Mono reads MONO_REGISTRY_PATH once), and each sandbox empties it.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public const string Product = "Intel(R) Small Business Advantage";
        public const string ProductKey = @"Software\Intel\" + Product;
        public const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\intelsba";
        public const string ParametersKey = ServiceKey + @"\Parameters";

        /// <summary>
        /// The process id keeps concurrent test processes on separate registry folders.
        /// </summary>
        private static readonly string RegistryPath = Path.Combine(Path.GetTempPath(), "sba-tests-registry-" + Process.GetCurrentProcess().Id);

        /// <summary>
        /// A new Guid per instance gives each sandbox its own Root.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "sba-tests-" + Guid.NewGuid());
        /// <summary>
        /// Firmware null removes SBA_FIRMWARE from the child's environment, and Platform null
        /// becomes Integrated; Output holds the last run's standard output.
        /// </summary>
        public string Firmware;
        public string Platform;
        public string Output;

        /// <summary>
        /// Runs before the first Sandbox use, so the test process's own Registry calls land in
        /// RegistryPath.
        /// </summary>
        static Sandbox()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
        }

        public Sandbox()
        {
            // Passing false makes a missing key no error, so the first sandbox also starts on an
            // empty registry.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            // Creating a/b/c also creates a/b, where the executable is copied.
            Directory.CreateDirectory(In("a", "b", "c"));
            Directory.CreateDirectory(Desktop);
            Directory.CreateDirectory(In("tmp"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SBA_Proxy.exe"), In("a", "b", "SBA_Proxy.exe"));
        }

        /// <summary>
        /// Joins the parts below Root, for example In("tmp", "x") gives Root/tmp/x.
        /// </summary>
        public string In(params string[] parts)
        {
            return Path.Combine(Root, Path.Combine(parts));
        }

        public string DataPath { get { return In("ProgramData", "Intel", Product); } }
        public string Desktop { get { return In("Public", "Desktop"); } }
        public string StartDirectory { get { return In("ProgramData", "Microsoft", "Windows", "Start Menu", "Programs"); } }
        public string StartMenuFolder { get { return Path.Combine(StartDirectory, Product); } }
        /// <summary>
        /// Lies under tmp, which the child sees as TMPDIR.
        /// </summary>
        public string ParkFolder { get { return In("tmp", "3b61da48-c568-47a0-9b63-4fc5501c5135"); } }
        public string GuiExecutable { get { return In("ProgramFiles", "Intel", Product, "SBA_GUI.exe"); } }
        /// <summary>
        /// Reads the log anew on each access and throws if the run wrote none.
        /// </summary>
        public string Log { get { return File.ReadAllText(In("tmp", "IntelSBAInstaller.log")); } }

        /// <summary>
        /// The working folder is Root/a/b/c, so the customized installer is Root/Install/ExternalSetup.exe;
        /// the exe is in Root/a/b, so the certificate is Root/AddTrustRootCA.cer.
        /// </summary>
        public int Run(params string[] args)
        {
            // Arguments are joined unquoted, so each argument must be free of spaces.
            var start = new ProcessStartInfo("mono", "\"" + In("a", "b", "SBA_Proxy.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = In("a", "b", "c")
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryPath;
            // Makes mono map Windows-style paths, backslashes and letter case, onto the sandbox's
            // files.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["ProgramData"] = In("ProgramData");
            start.EnvironmentVariables["PUBLIC"] = In("Public");
            start.EnvironmentVariables["ProgramFiles"] = In("ProgramFiles");
            start.EnvironmentVariables["TMPDIR"] = In("tmp");
            start.EnvironmentVariables["SystemDrive"] = Root;
            // Drops any inherited SBA_FIRMWARE, so only Firmware decides it.
            start.EnvironmentVariables.Remove("SBA_FIRMWARE");
            if (Firmware != null)
            {
                start.EnvironmentVariables["SBA_FIRMWARE"] = Firmware;
            }
            start.EnvironmentVariables["SBA_PLATFORM"] = Platform ?? "Integrated";
            using (var process = Process.Start(start))
            {
                // Reading stdout to the end before WaitForExit keeps the child from blocking on a
                // full pipe.
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void CustomizedInstaller(string script)
        {
            Write(In("Install", "ExternalSetup.exe"), script);
            // Waits for chmod so the script is executable before the next Run.
            Process.Start("chmod", "+x \"" + In("Install", "ExternalSetup.exe") + "\"").WaitForExit();
        }

        public static void InstallService(int start, int configured, string password)
        {
            Set(ServiceKey, "DisplayName", Product);
            Set(ServiceKey, "Start", start);
            Set(ParametersKey, "Configured", configured);
            Set(ParametersKey, "Password", password);
        }

        /// <summary>
        /// A null name creates the key only, with no value.
        /// </summary>
        public static void Set(string key, string name, object value)
        {
            using (var registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                if (name != null)
                {
                    registryKey.SetValue(name, value);
                }
            }
        }

        /// <summary>
        /// Returns null when the key or value is missing; DWORD values come back as boxed ints,
        /// matching the tests' int literals.
        /// </summary>
        public static object Get(string key, string name)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return registryKey?.GetValue(name);
            }
        }

        public static bool Exists(string key)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return registryKey != null;
            }
        }

        public void Dispose()
        {
            // Removes only Root; the registry is cleared by the next constructor.
            Directory.Delete(Root, true);
        }
    }
}
