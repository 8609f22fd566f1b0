// Stand-in for the platform query of the firmware interface: the platform is Discreet when the
// SBA_PLATFORM variable says so, and Integrated otherwise.
using System;

namespace Intel.SBA.Common
{
    public enum Platform
    {
        Integrated,
        Discreet
    }

    public sealed class PlatformFeatureManager
    {
        public static readonly PlatformFeatureManager Instance = new PlatformFeatureManager();

        public Platform MyPlatform
        {
            get { return Environment.GetEnvironmentVariable("SBA_PLATFORM") == "Discreet" ? Platform.Discreet : Platform.Integrated; }
        }
    }
}
