/*
 * Checks the queries -issba, -iscfg, -chkpw and -isemptypass, and the -uncnfg command. Inputs are
 * the Firmware and Platform values passed through the environment and the service keys that
 * InstallService writes. In these tests 0 means yes or success and 1 means no or failure. 4 marks
 * a locked password check and 5 a disabled service. The wrong-password count must survive between
 * separate processes.
 */
using System.IO;
using Xunit;

namespace SBA_Proxy.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void IsSbaAsksTheFirmware()
        {
            using (var sandbox = new Sandbox())
            {
                // "unconfigured" firmware still counts as yes; "none" and a missing variable give
                // 1, and the missing one is also logged as a failure.
                sandbox.Firmware = "unconfigured";
                Assert.Equal(0, sandbox.Run("-issba"));
                sandbox.Firmware = "none";
                Assert.Equal(1, sandbox.Run("-issba"));
                sandbox.Firmware = null;
                Assert.Equal(1, sandbox.Run("-issba"));
                Assert.Contains("Failed to check is sba machine", sandbox.Log);
            }
        }

        [Fact]
        public void IsCfgNeedsFirmwareAndServiceConfigured()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.InstallService(2, 1, "pw");
                sandbox.Firmware = "configured";
                // Configured firmware with Configured 1 gives 0, and Configured 0 gives 1.
                // Unconfigured firmware gives 1, and with no firmware at all the result is 0
                // again.
                Assert.Equal(0, sandbox.Run("-iscfg"));
                Sandbox.Set(Sandbox.ParametersKey, "Configured", 0);
                Assert.Equal(1, sandbox.Run("-iscfg"));
                sandbox.Firmware = "unconfigured";
                Assert.Equal(1, sandbox.Run("-iscfg"));
                sandbox.Firmware = null;
                Assert.Equal(0, sandbox.Run("-iscfg"));
            }
        }

        [Fact]
        public void ChkPwChecksThePassword()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.InstallService(2, 1, "right");
                sandbox.Firmware = "configured";
                Assert.Equal(0, sandbox.Run("-chkpw", "right"));
                Assert.Equal(1, sandbox.Run("-chkpw", "wrong"));
                sandbox.Firmware = "unconfigured";
                // With unconfigured firmware even a wrong password gives 0.
                Assert.Equal(0, sandbox.Run("-chkpw", "wrong"));
            }
        }

        [Fact]
        public void ThirdWrongPasswordInARowLocks()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.InstallService(2, 1, "right");
                sandbox.Firmware = "configured";
                // Two misses, then a right password that resets the count. After that, two misses
                // give 1 and the third gives 4, which stays for later tries.
                Assert.Equal(1, sandbox.Run("-chkpw", "wrong"));
                Assert.Equal(1, sandbox.Run("-chkpw", "wrong"));
                Assert.Equal(0, sandbox.Run("-chkpw", "right"));
                Assert.Equal(1, sandbox.Run("-chkpw", "wrong"));
                Assert.Equal(1, sandbox.Run("-chkpw", "wrong"));
                Assert.Equal(4, sandbox.Run("-chkpw", "wrong"));
                Assert.Equal(4, sandbox.Run("-chkpw", "wrong"));
            }
        }

        [Fact]
        public void DisabledService()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.InstallService(4, 1, "right");
                sandbox.Firmware = "configured";
                // Start 4 gives 5 even with the right password. -iscfg still gives 0 on Integrated
                // but 1 on Discreet, until Start 3 makes it 0.
                Assert.Equal(5, sandbox.Run("-chkpw", "right"));
                Assert.Equal(0, sandbox.Run("-iscfg"));
                sandbox.Platform = "Discreet";
                Assert.Equal(1, sandbox.Run("-iscfg"));
                Sandbox.Set(Sandbox.ServiceKey, "Start", 3);
                Assert.Equal(0, sandbox.Run("-iscfg"));
            }
        }

        [Fact]
        public void IsEmptyPassChecksTheEmptyPassword()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.InstallService(2, 1, "");
                sandbox.Firmware = "configured";
                Assert.Equal(0, sandbox.Run("-isemptypass"));
                Sandbox.Set(Sandbox.ParametersKey, "Password", "set");
                Assert.Equal(1, sandbox.Run("-isemptypass"));
            }
        }

        [Fact]
        public void UncnfgUnconfiguresAndDeletesFiles()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.InstallService(2, 1, "right");
                sandbox.Firmware = "configured";
                var guiData = Path.Combine(sandbox.DataPath, "GUI");
                // Sits beside the data folder, with ".bin" appended to the folder's path.
                var backupFile = sandbox.DataPath + ".bin";
                Sandbox.Write(Path.Combine(guiData, "AllUsersGuiData.xml"), "");
                Sandbox.Write(backupFile, "");

                // A wrong password changes nothing. The right one sets Configured to 0 and removes
                // the GUI folder, but keeps the .bin file unless -delFiles is passed.
                Assert.Equal(1, sandbox.Run("-uncnfg", "wrong"));
                Assert.Equal(1, Sandbox.Get(Sandbox.ParametersKey, "Configured"));
                Assert.True(Directory.Exists(guiData));

                Assert.Equal(0, sandbox.Run("-uncnfg", "right"));
                Assert.Equal(0, Sandbox.Get(Sandbox.ParametersKey, "Configured"));
                Assert.False(Directory.Exists(guiData));
                Assert.True(File.Exists(backupFile));

                Assert.Equal(0, sandbox.Run("-uncnfg", "right", "-delFiles"));
                Assert.False(File.Exists(backupFile));

                Sandbox.Set(Sandbox.ProductKey + @"\UsbBlocker", "Blocked", 1);
                Sandbox.Set(@"SYSTEM\CurrentControlSet\Services\USBSTOR", "Start", 4);
                // With unconfigured firmware a wrong password is accepted, the UsbBlocker key is
                // removed and USBSTOR Start goes from 4 to 3.
                sandbox.Firmware = "unconfigured";
                Assert.Equal(0, sandbox.Run("-uncnfg", "wrong"));
                Assert.False(Sandbox.Exists(Sandbox.ProductKey + @"\UsbBlocker"));
                Assert.Equal(3, Sandbox.Get(@"SYSTEM\CurrentControlSet\Services\USBSTOR", "Start"));
            }
        }
    }
}
