/*
 * Builds the public desktop path from PUBLIC and the all-users Start Menu Programs path from
 * ProgramData. If either variable is missing, Path.Combine throws.
 */
using System;
using System.IO;

namespace Intel.SBA.Utils
{
    public static class WindowsUtils
    {
        public static string GetPublicDesktopDirectory()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("PUBLIC"), "Desktop");
        }

        public static string GetPublicStartDirectory()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "Microsoft", "Windows", "Start Menu", "Programs");
        }
    }
}
