/*
 * Runs the station actions through Win32 calls and WinForms. Shutdown and Restart first enable
 * SeShutdownPrivilege on the process token and then call ExitWindowsEx. LogOff calls ExitWindowsEx
 * without that step, Lock calls LockWorkStation, and Sleep and Hibernate go through
 * Application.SetSuspendState. Whether to force is read from SettingsManager through Force on
 * every call, so a changed setting applies to the next action.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AutoShutdown.Interop_Services
{
    /// <summary>
    /// Runs the actions on this station: log off, lock, restart, shut down, sleep and hibernate.
    /// </summary>
    public static class StationManager
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ExitWindowsEx(ExitWindows uFlags, ShutdownReasons dwReason);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool LockWorkStation();

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);

        /// <summary>
        /// TOKEN_PRIVILEGES holding one LUID_AND_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TOKEN_PRIVILEGES
        {
            /// <summary>
            /// PrivilegeCount 1 says one LUID and its attributes follow. Pack = 1 keeps the long
            /// Luid at offset 4, right after the count, as in the native layout, instead of padding
            /// it out to offset 8.
            /// </summary>
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        private const uint TOKEN_QUERY = 0x0008;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int SE_PRIVILEGE_ENABLED = 0x0002;

        /// <summary>
        /// Tells Windows the shutdown is planned, for application maintenance.
        /// </summary>
        private const ShutdownReasons Reason = ShutdownReasons.MajorApplication | ShutdownReasons.MinorMaintenance | ShutdownReasons.FlagPlanned;

        /// <summary>
        /// "Force windows to close" of the mode that runs: the idle action's while it is enabled,
        /// else the scheduled action's.
        /// </summary>
        private static bool Force
        {
            get
            {
                return SettingsManager.IdleAction_Enabled
                    ? SettingsManager.ForceCloseWindows_IdleAction
                    : SettingsManager.RestartOption_ForceCloseWindows;
            }
        }

        public static void Shutdown()
        {
            EnableShutdownPrivilege();
            // WithForce adds the Force flag only when the setting asks for it: with Force true
            // this passes ShutDown | Force, otherwise plain ShutDown.
            ExitWindowsEx(WithForce(ExitWindows.ShutDown), Reason);
        }

        public static void Restart()
        {
            EnableShutdownPrivilege();
            ExitWindowsEx(WithForce(ExitWindows.Reboot), Reason);
        }

        public static void LogOff()
        {
            // Ending only the user's session needs no shutdown privilege, so
            // EnableShutdownPrivilege is not called here.
            ExitWindowsEx(WithForce(ExitWindows.LogOff), Reason);
        }

        public static void Lock()
        {
            LockWorkStation();
        }

        public static void Sleep()
        {
            // The second argument forces the suspend when Force is true; false as the third
            // argument leaves wake events enabled.
            Application.SetSuspendState(PowerState.Suspend, Force, false);
        }

        public static void Hibernate()
        {
            Application.SetSuspendState(PowerState.Hibernate, Force, false);
        }

        private static ExitWindows WithForce(ExitWindows action)
        {
            return Force ? action | ExitWindows.Force : action;
        }

        /// <summary>
        /// Windows refuses to shut down or restart unless SeShutdownPrivilege is enabled on the
        /// process token.
        /// </summary>
        private static void EnableShutdownPrivilege()
        {
            IntPtr token;
            // If the token can't be opened, this returns quietly and the caller's ExitWindowsEx
            // runs without the privilege.
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
            {
                return;
            }

            var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
            // A null system name looks the privilege up on the local machine, and the LUID is
            // written straight into the struct's field.
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Luid))
            {
                // A buffer length of 0 and no previous-state buffer keep no record of the old
                // state, so the privilege stays enabled for the rest of the process.
                AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
            }
            // The token is closed whether or not the lookup succeeded.
            CloseHandle(token);
        }
    }
}
