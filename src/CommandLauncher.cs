/*
 * Starts a program directly, without the shell, and can wait for it to end. It turns the outcome
 * into a single integer and logs each step when asked.
 */
using System.ComponentModel;
using System.Diagnostics;
using Intel.SBA.Utils;

namespace Intel.SBA.Common.UI
{
    public static class CommandLauncher
    {
        /// <summary>
        /// Returns the program's exit code when waiting for it and 0 when not; -2 when no process
        /// was started and -3 when the file cannot be started as a program.
        /// </summary>
        public static int LaunchWaitForExit(string file, string arguments, bool waitForExit, bool writeLog)
        {
            if (writeLog)
            {
                SbaLogger.Instance.Info("Launching " + file + " " + arguments);
            }
            // Only Win32Exception is caught; any other exception from Process.Start reaches the
            // caller.
            try
            {
                // With UseShellExecute off, file must be an executable, and a file that is missing
                // or not a program throws Win32Exception, which gives -3.
                using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
                {
                    if (process == null)
                    {
                        return -2;
                    }
                    // Without waiting, the result is 0 even if the program later fails, so 0 does
                    // not prove success.
                    int exitCode = 0;
                    if (waitForExit)
                    {
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                    if (writeLog)
                    {
                        SbaLogger.Instance.Info(file + " returned " + exitCode);
                    }
                    return exitCode;
                }
            }
            catch (Win32Exception ex)
            {
                if (writeLog)
                {
                    SbaLogger.Instance.Error(ex, "Cannot start " + file);
                }
                return -3;
            }
        }
    }
}
