/*
 * Checks that bad command lines exit with 1 and print a reason to standard output, and that
 * password arguments never reach the log.
 */
using Xunit;

namespace SBA_Proxy.Tests
{
    public class StartTests
    {
        [Fact]
        public void BadCommandLinesFail()
        {
            using (var sandbox = new Sandbox())
            {
                // The cases are: no arguments, an unknown command, -chkpw without a password, a
                // non-numeric state and a missing state.
                Assert.Equal(1, sandbox.Run());
                Assert.Contains("No command provided", sandbox.Output);
                Assert.Equal(1, sandbox.Run("-bogus"));
                Assert.Contains("Unknown command", sandbox.Output);
                Assert.Equal(1, sandbox.Run("-chkpw"));
                Assert.Contains("Missing argument", sandbox.Output);
                Assert.Equal(1, sandbox.Run("-SetInstallationState", "x"));
                Assert.Equal(1, sandbox.Run("-SetInstallationState"));
            }
        }

        [Fact]
        public void PasswordIsMaskedInLog()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.Run("-chkpw", "secret");
                sandbox.Run("-uncnfg", "hidden", "-delFiles");
                // The expected log text has the password as four stars and a space after every
                // argument.
                Assert.Contains("Command Recieved: -chkpw **** ", sandbox.Log);
                Assert.Contains("Command Recieved: -uncnfg **** -delFiles ", sandbox.Log);
                Assert.DoesNotContain("secret", sandbox.Log);
                Assert.DoesNotContain("hidden", sandbox.Log);
            }
        }
    }
}
