using System;
using System.Runtime.InteropServices;

namespace AutoShutdown
{  
    /// <summary>
    /// Used internally with the idle time detection
    /// </summary>
    internal struct LASTINPUTINFO
    {
        /// <summary>
        /// cbSize must hold the struct size before the call, or GetLastInputInfo fails.
        /// </summary>
        public uint cbSize;
        public uint dwTime;
    }  

    /// <summary>
    /// Class used to detect the number of idle milliseconds since user
    /// activity on the machine.  
    /// </summary>
    public static class IdleTimeDetector
    {
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Returns an IdleTimeInfo struct with information about the idle 
        /// time of the machine. 
        /// </summary>
        public static IdleTimeInfo GetIdleTimeInfo()
        {
            // TickCount and dwTime are both milliseconds since system start, so idle time is their
            // difference, e.g. 900000 - 840000 = 60000 ms, one minute.
            int systemUptime = Environment.TickCount;
            int lastInputTicks = 0;
            int idleTicks = 0;

            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0; 

            // If the call fails, idleTicks stays 0 and callers see no idle time.
            if (GetLastInputInfo(ref lastInputInfo))
            {
                lastInputTicks = (int)lastInputInfo.dwTime;
                idleTicks = systemUptime - lastInputTicks;
            }

            var retInfo = new IdleTimeInfo();
            retInfo.LastInputTime = DateTime.Now.AddMilliseconds(-1 * (Environment.TickCount - lastInputTicks));
            // Milliseconds-only constructor; 60000 gives 00:01:00.
            retInfo.IdleTime = new TimeSpan(0, 0, 0, 0, idleTicks);
            retInfo.SystemUptimeMilliseconds = systemUptime;

            return retInfo; 
        } 
    }

    public class IdleTimeInfo
    {
        public DateTime LastInputTime { get; internal set; }
        public TimeSpan IdleTime { get; internal set; }
        public int SystemUptimeMilliseconds { get; internal set; }
    }
}
