/*
 * Checks -postInstall. The tests cover placing the parked link on the desktop and in the Start
 * Menu folder, the NoMetro value, the IntelSBADZ open command, removing the Start Menu link when
 * the IEC key exists unless ResellerId is set, and resetting license acceptance after an upgrade
 * from 1.x with an unconfigured service. Runs are chained inside each sandbox.
 */
using System.IO;
using Xunit;

namespace SBA_Proxy.Tests
{
    public class PostInstallTests
    {
        [Fact]
        public void PostInstallPlacesTheParkedLink()
        {
            using (var sandbox = new Sandbox())
            {
                // This run creates the park folder that -postInstall consumes.
                Assert.Equal(0, sandbox.Run("-postInstallPreServiceStarting"));
                var desktopLink = Path.Combine(sandbox.Desktop, Sandbox.Product + ".lnk");
                var startMenuLink = Path.Combine(sandbox.StartMenuFolder, Sandbox.Product + ".lnk");
                // The parked link as an older version left it, so that retargeting shows.
                Sandbox.Write(Path.Combine(sandbox.ParkFolder, Sandbox.Product + ".lnk"), "old target");

                // Links use the two-line text format, target then AppUserModel ID. The desktop
                // link is expected with an empty ID, and the Start Menu link with the GUI's ID.
                Assert.Equal(0, sandbox.Run("-postInstall"));
                Assert.False(Directory.Exists(sandbox.ParkFolder));
                Assert.Equal(new[] { sandbox.GuiExecutable, "" }, File.ReadAllLines(desktopLink));
                Assert.Equal(new[] { sandbox.GuiExecutable, "Intel.SBA.GUI" }, File.ReadAllLines(startMenuLink));
                // NoMetro is 1 while the Startup folder has no product link; adding one flips it
                // to 0 on the next run.
                Assert.Equal(1, Sandbox.Get(Sandbox.ProductKey, "NoMetro"));
                // The open command quotes both the GUI path and the %1 placeholder.
                Assert.Equal("\"" + sandbox.GuiExecutable + "\" \"%1\"", Sandbox.Get(@"Software\Classes\IntelSBADZ\shell\open\command", ""));
                Assert.Contains("Failed to create symbolic link", sandbox.Log);

                Sandbox.Write(Path.Combine(sandbox.StartDirectory, "Startup", Sandbox.Product + ".lnk"), "");
                Assert.Equal(0, sandbox.Run("-postInstall"));
                Assert.Equal(0, Sandbox.Get(Sandbox.ProductKey, "NoMetro"));
            }
        }

        [Fact]
        public void TileIsRemovedWithIecUnlessCustomized()
        {
            using (var sandbox = new Sandbox())
            {
                var startMenuLink = Path.Combine(sandbox.StartMenuFolder, Sandbox.Product + ".lnk");
                // A null name creates only the key; its presence alone triggers removal of the
                // Start Menu link.
                Sandbox.Set(@"Software\Intel\IEC", null, null);
                Sandbox.Write(startMenuLink, "target");
                Assert.Equal(0, sandbox.Run("-postInstall"));
                Assert.False(File.Exists(startMenuLink));

                // A ResellerId value keeps the Start Menu link even with the IEC key present.
                Sandbox.Set(Sandbox.ProductKey, "ResellerId", "42");
                Sandbox.Write(startMenuLink, "target");
                Assert.Equal(0, sandbox.Run("-postInstall"));
                Assert.True(File.Exists(startMenuLink));
            }
        }

        [Fact]
        public void LicenseAcceptanceIsResetAfterUpgradeFromUnconfigured1x()
        {
            using (var sandbox = new Sandbox())
            {
                var guiData = Path.Combine(sandbox.DataPath, "GUI", "AllUsersGuiData.xml");
                const string accepted = "<AllUsersGuiData><LicenseAccepted>true</LicenseAccepted></AllUsersGuiData>";
                // Configured 0 marks the service as unconfigured.
                Sandbox.InstallService(2, 0, "");
                Sandbox.Write(guiData, accepted);
                Sandbox.Set(Sandbox.ProductKey, "Version", "2.2.51");
                // An upgrade from 2.2.51 leaves the GUI data file unchanged; only a 1.x Version
                // resets LicenseAccepted to false.
                Assert.Equal(0, sandbox.Run("-postInstall"));
                Assert.Equal(accepted, File.ReadAllText(guiData));

                Sandbox.Set(Sandbox.ProductKey, "Version", "1.0.16");
                Assert.Equal(0, sandbox.Run("-postInstall"));
                Assert.Contains("<LicenseAccepted>false</LicenseAccepted>", File.ReadAllText(guiData));
            }
        }
    }
}
