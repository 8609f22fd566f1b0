/*
 * Drives SBA_Proxy.exe's -caninstallhotfix command through Sandbox and checks its exit codes and
 * what it leaves in the data folder, the registry and the park folder. State carries over between
 * runs inside one sandbox, so each later assertion depends on the runs before it. The first test
 * steps through three runs, changing the version or the links present before each. The second
 * walks the product Version and the platform through exit codes 0, 1 and 2.
 */
using System.IO;
using Xunit;

namespace SBA_Proxy.Tests
{
    public class HotfixTests
    {
        [Fact]
        public void CanInstallHotfixPreparesTheUpgrade()
        {
            using (var sandbox = new Sandbox())
            {
                // Start 2, Configured 1 and an empty password give the command a configured
                // service to read.
                Sandbox.InstallService(2, 1, "");
                Sandbox.Set(Sandbox.ParametersKey, "LastUpdateDate", "2026-12-01T00:00:00");
                Sandbox.Set(Sandbox.ProductKey, "Version", "2.2.51");
                Sandbox.Write(Path.Combine(sandbox.DataPath, "IUM", "config_public.ini"), "AgentID=7");
                Sandbox.Write(Path.Combine(sandbox.DataPath, "zh-HK", "a.zh-HK.txt"), "text");

                // From 2.2.51 the run is expected to do several things: back up config_public.ini
                // under a BK_ prefix, copy zh-HK files to zh-TW with the file names renamed to
                // match, reset LastUpdateDate to the minimal date string, log a
                // PlatformNotSupportedException, and create no park folder.
                Assert.Equal(0, sandbox.Run("-caninstallhotfix"));
                Assert.Equal("AgentID=7", File.ReadAllText(Path.Combine(sandbox.DataPath, "IUM", "BK_config_public.ini")));
                Assert.True(File.Exists(Path.Combine(sandbox.DataPath, "zh-TW", "a.zh-TW.txt")));
                Assert.StartsWith("0001-01-01", (string)Sandbox.Get(Sandbox.ParametersKey, "LastUpdateDate"));
                Assert.Contains("PlatformNotSupportedException", sandbox.Log);
                Assert.False(Directory.Exists(sandbox.ParkFolder));

                var parkedLink = Path.Combine(sandbox.ParkFolder, Sandbox.Product + ".lnk");
                Sandbox.Set(Sandbox.ProductKey, "Version", "1.0.16");
                // With Version 1.0.16 the desktop link is expected to be copied into the park
                // folder, and its text is compared.
                Sandbox.Write(Path.Combine(sandbox.Desktop, Sandbox.Product + ".lnk"), "desktop");
                Assert.Equal(0, sandbox.Run("-caninstallhotfix"));
                Assert.Equal("desktop", File.ReadAllText(parkedLink));

                Directory.Delete(sandbox.ParkFolder, true);
                // The desktop link is still present here, so the expected "start menu" text shows
                // that the Start Menu link wins when both exist.
                Sandbox.Write(Path.Combine(sandbox.StartMenuFolder, Sandbox.Product + ".lnk"), "start menu");
                Assert.Equal(0, sandbox.Run("-caninstallhotfix"));
                Assert.Equal("start menu", File.ReadAllText(parkedLink));
            }
        }

        [Fact]
        public void VersionRules()
        {
            using (var sandbox = new Sandbox())
            {
                Assert.Equal(1, sandbox.Run("-caninstallhotfix"));
                Sandbox.Set(Sandbox.ProductKey, "Version", "3.2.0.0");
                Assert.Equal(2, sandbox.Run("-caninstallhotfix"));
                Sandbox.Set(Sandbox.ProductKey, "Version", "9.9.9");
                Assert.Equal(1, sandbox.Run("-caninstallhotfix"));
                // Under the Discreet platform, 1.1.20 is accepted, while 2.2.51, which passed on
                // Integrated above, gives 1.
                sandbox.Platform = "Discreet";
                Sandbox.Set(Sandbox.ProductKey, "Version", "1.1.20");
                Assert.Equal(0, sandbox.Run("-caninstallhotfix"));
                Sandbox.Set(Sandbox.ProductKey, "Version", "2.2.51");
                Assert.Equal(1, sandbox.Run("-caninstallhotfix"));
            }
        }
    }
}
