using System;
using System.Xml.Serialization;
using AutoShutdown.Hot_Key_Services;

namespace AutoShutdown.Serialization
{
    /// <summary>
    /// The settings as SettingsManager keeps them in its XML file. A new instance holds the
    /// defaults.
    /// </summary>
    public class SettingsData
    {
        public bool StartWithWindows = false;
        public bool SchedulingEnabled = false;
        public bool IdleAction_Enabled = false;
        public bool MinimizeToSystemTray = true;
        public bool MinimizeOnClose = false;
        public bool RestartOption_ForceCloseWindows = false;
        public bool ForceCloseWindows_IdleAction = false;

        public int ShutdownInMinutes = 60;
        public int AlertBeforeAction_Timeout = 60;
        public ShutdownTimes ShutdownMode = ShutdownTimes.Timeout;
        public DateTime ShutdownAtTime = DateTime.Now.AddHours(1);
        public Actions SelectedAction = Actions.Shutdown;
        public Actions IdleAction = Actions.LockComputer;

        /// <summary>
        /// XmlSerializer writes a TimeSpan as an empty element, so the file keeps IdleTimeoutTicks
        /// instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan IdleTimeout = TimeSpan.FromMinutes(30);

        public long IdleTimeoutTicks
        {
            get { return IdleTimeout.Ticks; }
            set { IdleTimeout = new TimeSpan(value); }
        }

        public tagStruct_HotkeyCombo HotKey_LockWindows;
        public tagStruct_HotkeyCombo HotKey_RestartSystem;
        public tagStruct_HotkeyCombo HotKey_Hibernate;
        public tagStruct_HotkeyCombo HotKey_ShutdownSystem;
        public tagStruct_HotkeyCombo HotKey_StandBy;
    }
}
