// Stand-in for the firmware interface (a device that this machine does not have). The firmware's
// state is read from the SBA_FIRMWARE variable: unset means no firmware interface, and the calls
// throw; "none", "unconfigured" and "configured" answer Success; any other value is a failure.
using System;

namespace IntelSba
{
    public enum Status
    {
        Success,
        UnknownFirmwareState
    }

    public sealed class SbaFwManagerFactory
    {
        public static readonly SbaFwManagerFactory Instance = new SbaFwManagerFactory();

        private static string FirmwareState
        {
            get
            {
                var state = Environment.GetEnvironmentVariable("SBA_FIRMWARE");
                if (state == null)
                {
                    throw new InvalidOperationException("No firmware interface found");
                }
                return state;
            }
        }

        public Status IsSbaMachine(out bool isSbaMachine)
        {
            var state = FirmwareState;
            isSbaMachine = state == "unconfigured" || state == "configured";
            return isSbaMachine || state == "none" ? Status.Success : Status.UnknownFirmwareState;
        }

        public Status IsFwConfigured(out bool isConfigured)
        {
            bool isSbaMachine;
            var status = IsSbaMachine(out isSbaMachine);
            isConfigured = FirmwareState == "configured";
            return status;
        }
    }
}
