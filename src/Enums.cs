/*
 * Shutdown reason codes as bit flags, plus how a shutdown time is given and which action to run.
 */
using System;

namespace AutoShutdown
{
    /// <summary>
    /// The Shutdown Reasons. Same as http://msdn.microsoft.com/en-us/library/system.windows.forms.shutdownreason.aspx
    /// </summary>
    [Flags]
    public enum ShutdownReasons : uint
    {
        /// <summary>
        /// Major codes use the third byte, minor codes the low byte, and the two Flag values the
        /// top bits, so one reason is built as major | minor | flags.
        /// </summary>
        MajorApplication = 0x00040000,
        MajorHardware = 0x00010000,
        MajorLegacyApi = 0x00070000, // Deprecated
        MajorOperatingSystem = 0x00020000,
        /// <summary>
        /// MajorOther and MinorOther are both 0, so OR-ing them adds nothing and HasFlag reports
        /// them present on any value.
        /// </summary>
        MajorOther = 0x00000000,
        MajorPower = 0x00060000, 
        MajorSoftware = 0x00030000,
        MajorSystem = 0x00050000,

        MinorBlueScreen = 0x0000000F,
        MinorCordUnplugged = 0x0000000b,
        MinorDisk = 0x00000007,
        MinorEnvironment = 0x0000000c,
        MinorHardwareDriver = 0x0000000d,
        MinorHotfix = 0x00000011,
        MinorHung = 0x00000005,
        MinorInstallation = 0x00000002,
        MinorMaintenance = 0x00000001,
        MinorMMC = 0x00000019,
        MinorNetworkConnectivity = 0x00000014,
        MinorNetworkCard = 0x00000009,
        MinorOther = 0x00000000,
        MinorOtherDriver = 0x0000000E,
        MinorPowerSupply = 0x0000000A,
        MinorProcessor = 0x00000008,
        MinorReconfig = 0x00000004,
        MinorSecurity = 0x00000013,
        MinorSecurityFix = 0x00000012,
        MinorSecurityFixUninstall = 0x00000018,
        MinorServicePack = 0x00000010,
        MinorServicePackUninstall = 0x00000016,
        MinorTermSrv = 0x00000020,
        MinorUnstable = 0x00000006,
        MinorUpgrade = 0x00000003,
        MinorWMI = 0x00000015,

        FlagUserDefined = 0x40000000,
        FlagPlanned = 0x80000000
    }

    public enum ShutdownTimes
    {
        Timeout,
        DateTime
    }

    public enum Actions
    {
        /// <summary>
        /// The numbers 0 to 5 are given explicitly, so reordering the members keeps each one's
        /// value.
        /// </summary>
        LogOff = 0,
        LockComputer = 1,
        Restart = 2,
        Shutdown = 3,
        StandBy = 4,
        Hibernate = 5
    }
}
