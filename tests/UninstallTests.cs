/*
 * Checks uninstall. -PreUnInstall lifts the USB blocking and PCHealthCenter settings only when the
 * firmware is unconfigured. -postUnInstall removes product links, the product's WMI namespace
 * keys, the protocol handler and the CCF client key, and leaves unrelated entries in place.
 */
using System.IO;
using Xunit;

namespace SBA_Proxy.Tests
{
    public class UninstallTests
    {
        private const string UsbStorageKey = @"SYSTEM\CurrentControlSet\Services\USBSTOR";

        [Fact]
        public void PreUnInstallLiftsLocalFeaturesWhenFirmwareIsUnconfigured()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.Set(Sandbox.ProductKey + @"\UsbBlocker", "Blocked", 1);
                Sandbox.Set(Sandbox.ProductKey + @"\PCHealthCenter", "Enabled", 1);
                Sandbox.Set(UsbStorageKey, "Start", 4);
                // Configured firmware leaves both keys and USBSTOR Start 4. Unconfigured firmware
                // removes the keys and sets Start to 3.
                sandbox.Firmware = "configured";
                Assert.Equal(0, sandbox.Run("-PreUnInstall"));
                Assert.True(Sandbox.Exists(Sandbox.ProductKey + @"\UsbBlocker"));
                Assert.True(Sandbox.Exists(Sandbox.ProductKey + @"\PCHealthCenter"));
                Assert.Equal(4, Sandbox.Get(UsbStorageKey, "Start"));

                sandbox.Firmware = "unconfigured";
                Assert.Equal(0, sandbox.Run("-PreUnInstall"));
                Assert.False(Sandbox.Exists(Sandbox.ProductKey + @"\UsbBlocker"));
                Assert.False(Sandbox.Exists(Sandbox.ProductKey + @"\PCHealthCenter"));
                Assert.Equal(3, Sandbox.Get(UsbStorageKey, "Start"));
            }
        }

        [Fact]
        public void PostUnInstallRemovesTheProduct()
        {
            using (var sandbox = new Sandbox())
            {
                const string namespaces = @"SOFTWARE\Microsoft\WBEM\Namespaces\";
                const string handlerKey = @"Software\Classes\IntelSBADZ";
                const string ccfKey = @"Software\Intel\CCF\Clients\" + Sandbox.Product;
                // Each folder gets a product link and Other.lnk. StartMenuFolder lies inside
                // StartDirectory, and GetFiles lists only the top level, so each check sees one
                // folder's files.
                foreach (var folder in new[] { sandbox.Desktop, sandbox.StartDirectory, sandbox.StartMenuFolder })
                {
                    Sandbox.Write(Path.Combine(folder, Sandbox.Product + ".lnk"), "target");
                    Sandbox.Write(Path.Combine(folder, "Other.lnk"), "target");
                }
                foreach (var name in new[] { "Intel_SBA", "Intel_SBA_Info", "CIMV2" })
                {
                    // A null name creates empty keys; CIMV2 must survive as the unrelated
                    // namespace.
                    Sandbox.Set(namespaces + name, null, null);
                }
                Sandbox.Set(handlerKey, "URL Protocol", "");
                Sandbox.Set(ccfKey, "Registered", 1);

                Assert.Equal(0, sandbox.Run("-postUnInstall"));
                // Array equality requires Other.lnk to be the only file left.
                Assert.Equal(new[] { Path.Combine(sandbox.Desktop, "Other.lnk") }, Directory.GetFiles(sandbox.Desktop));
                Assert.Equal(new[] { Path.Combine(sandbox.StartDirectory, "Other.lnk") }, Directory.GetFiles(sandbox.StartDirectory));
                Assert.False(Directory.Exists(sandbox.StartMenuFolder));
                Assert.False(Sandbox.Exists(namespaces + "Intel_SBA"));
                Assert.False(Sandbox.Exists(namespaces + "Intel_SBA_Info"));
                Assert.True(Sandbox.Exists(namespaces + "CIMV2"));
                Assert.False(Sandbox.Exists(handlerKey));
                Assert.False(Sandbox.Exists(ccfKey));
                // The log is expected to record that the tray could not be reached.
                Assert.Contains("The tray could not be reached", sandbox.Log);
            }
        }
    }
}
