/*
 * Covers -SetInstallationState, -preInstall and -postInstallPreServiceStarting. The tests check
 * backup and restore of shortcuts across state 11 and a finishing state, the rewriting of product
 * names in registry.xml, installing a root certificate that the executable finds in Root, and how
 * a customized installer script's exit codes map. Certificate tests copy the file from the test
 * output folder into Root. They then take the certificate out of the machine's Root store again,
 * because Dispose deletes only the sandbox folders.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace SBA_Proxy.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Two ProductName elements, one of them nested, so the test can count that both are
        /// rewritten.
        /// </summary>
        private const string RegistryXml = "<Registry><ProductName>Old</ProductName><App><ProductName>Old</ProductName></App></Registry>";

        /// <summary>
        /// Copies only when the file is missing, so it can be called again to load the same
        /// certificate, as RemoveCertificate does.
        /// </summary>
        private static X509Certificate2 PlaceCertificate(Sandbox sandbox)
        {
            if (!File.Exists(sandbox.In("AddTrustRootCA.cer")))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddTrustRootCA.cer"), sandbox.In("AddTrustRootCA.cer"));
            }
            return new X509Certificate2(sandbox.In("AddTrustRootCA.cer"));
        }

        /// <summary>
        /// Mono keeps the local machine's stores outside the sandbox, so the test certificate is taken out again.
        /// </summary>
        private static void RemoveCertificate(Sandbox sandbox)
        {
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(PlaceCertificate(sandbox));
            store.Close();
        }

        [Fact]
        public void SetInstallationStateBacksUpAndRestoresDesktopLinks()
        {
            using (var sandbox = new Sandbox())
            {
                // Only the two product-named links are expected in the backup; Other.lnk checks
                // that unrelated desktop links are skipped.
                var links = new[] { Sandbox.Product + ".lnk", Sandbox.Product + " Help.lnk" };
                foreach (var link in links)
                {
                    Sandbox.Write(Path.Combine(sandbox.Desktop, link), "target");
                }
                Sandbox.Write(Path.Combine(sandbox.Desktop, "Other.lnk"), "target");
                Sandbox.Set(Sandbox.ProductKey, "Version", "2.2.51");
                var backup = Path.Combine(sandbox.DataPath, "ShortcutsBackup");

                // Each pass runs state 11 and then a finishing state; a pass must end with the
                // backup folder gone, so the next state 11 starts from nothing.
                foreach (var finish in new[] { "12", "13" })
                {
                    // State 11 is expected to back up exactly the product links and copy Version
                    // into UpgradedFromVersion.
                    Assert.Equal(0, sandbox.Run("-SetInstallationState", "11"));
                    Assert.Equal(links.Length, Directory.GetFiles(backup).Length);
                    Assert.Equal("2.2.51", Sandbox.Get(Sandbox.ProductKey, "UpgradedFromVersion"));
                    // The links are deleted so that their return after the finishing state can
                    // only come from the backup.
                    Array.ForEach(links, link => File.Delete(Path.Combine(sandbox.Desktop, link)));

                    Assert.Equal(0, sandbox.Run("-SetInstallationState", finish));
                    Assert.All(links, link => Assert.True(File.Exists(Path.Combine(sandbox.Desktop, link))));
                    Assert.False(Directory.Exists(backup));
                }

                var registryXml = Path.Combine(sandbox.DataPath, "IUM", "registry.xml");
                Sandbox.Write(registryXml, RegistryXml);
                // State 5 must leave registry.xml byte for byte, while state 2 rewrites it;
                // splitting on the full element yields n+1 pieces for n matches, so 3 pieces means
                // both names were replaced.
                Assert.Equal(0, sandbox.Run("-SetInstallationState", "5"));
                Assert.Equal(RegistryXml, File.ReadAllText(registryXml));
                Assert.Equal(0, sandbox.Run("-SetInstallationState", "2"));
                Assert.DoesNotContain("Old", File.ReadAllText(registryXml));
                Assert.Equal(2, File.ReadAllText(registryXml).Split(new[] { "<ProductName>" + Sandbox.Product + "</ProductName>" }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void PreInstallInstallsTheCertificate()
        {
            using (var sandbox = new Sandbox())
            {
                // The thumbprint is read before the run so the lookup doesn't depend on the run's
                // outcome.
                var thumbprint = PlaceCertificate(sandbox).Thumbprint;
                var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                try
                {
                    Assert.Equal(0, sandbox.Run("-preInstall"));
                    store.Open(OpenFlags.ReadOnly);
                    // Single requires exactly one Root store entry with that thumbprint.
                    Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
                }
                finally
                {
                    // In finally so the certificate leaves the machine store even when an
                    // assertion fails.
                    store.Close();
                    RemoveCertificate(sandbox);
                }
            }
        }

        [Fact]
        public void CustomizedInstallerExitCodesAreMapped()
        {
            using (var sandbox = new Sandbox())
            {
                // Placing the certificate lets -preInstall reach the customized installer.
                PlaceCertificate(sandbox);
                // The script records its arguments in a file and exits with the code substituted
                // for {0}.
                var script = "#!/bin/sh\necho \"$@\" > \"" + sandbox.In("arguments") + "\"\nexit {0}\n";
                sandbox.CustomizedInstaller(string.Format(script, 3));
                // For PreInstall, exit code 3 passes through unchanged.
                Assert.Equal(3, sandbox.Run("-preInstall"));
                RemoveCertificate(sandbox);
                Assert.Equal("PreInstall", File.ReadAllText(sandbox.In("arguments")).Trim());
                sandbox.CustomizedInstaller(string.Format(script, 42));
                // For PostInstall, exit code 42 is expected to map to 7, and this path must not
                // create the park folder.
                Assert.Equal(7, sandbox.Run("-postInstallPreServiceStarting"));
                Assert.Equal("PostInstall", File.ReadAllText(sandbox.In("arguments")).Trim());
                Assert.False(Directory.Exists(sandbox.ParkFolder));
                // Deleting first drops the executable bit that chmod set, because overwriting in
                // place would keep the file's mode; the text file then cannot run, which is
                // expected to give 6.
                File.Delete(sandbox.In("Install", "ExternalSetup.exe"));
                Sandbox.Write(sandbox.In("Install", "ExternalSetup.exe"), "no program");
                Assert.Equal(6, sandbox.Run("-postInstallPreServiceStarting"));
            }
        }

        [Fact]
        public void PostInstallPreServiceStartingParksTheLink()
        {
            using (var sandbox = new Sandbox())
            {
                var registryXml = Path.Combine(sandbox.DataPath, "IUM", "registry.xml");
                Sandbox.Write(registryXml, RegistryXml);
                // With no customized installer the run parks a link whose first line, the target,
                // is the GUI executable, and it rewrites registry.xml.
                Assert.Equal(0, sandbox.Run("-postInstallPreServiceStarting"));
                Assert.Equal(sandbox.GuiExecutable, File.ReadAllLines(Path.Combine(sandbox.ParkFolder, Sandbox.Product + ".lnk"))[0]);
                Assert.DoesNotContain("Old", File.ReadAllText(registryXml));
            }
        }
    }
}
