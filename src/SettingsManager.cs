/*
 * Keeps one SettingsData in memory and mirrors it to an XML file with XmlSerializer. InitSettings
 * loads the file; until then the properties give a fresh SettingsData's defaults. Every property
 * setter goes through Set, which stores the value and rewrites the whole file, and SetHotKeyState
 * and ResetToDefaults(true) also write it. StartWithWindows also edits the current user's Run key
 * before storing its flag.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using AutoShutdown.Hot_Key_Services;
using AutoShutdown.Serialization;
using Microsoft.Win32;

namespace AutoShutdown
{
    /// <summary>
    /// Holds the settings and keeps them in AutoShutdown\Settings.xml in the user's application
    /// data folder. Every setter saves at once.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoShutdown", "Settings.xml");

        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// A reset or a load replaces this whole object rather than changing its fields.
        /// </summary>
        private static SettingsData _settings = new SettingsData();

        /// <summary>
        /// Loads the settings file. Where there is none, or it can't be read, the defaults are
        /// taken and written.
        /// </summary>
        public static void InitSettings()
        {
            try
            {
                using (var stream = File.OpenRead(SettingsFile))
                {
                    // XmlSerializer builds a new SettingsData before filling it, so any element
                    // missing from the file keeps its initializer default.
                    _settings = (SettingsData)new XmlSerializer(typeof(SettingsData)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                // Any exception ends up here: a missing file or folder, or XML that doesn't parse.
                // Saving the defaults also creates the folder.
                ResetToDefaults(true);
            }
        }

        /// <summary>
        /// Every setting back to its default. With save false the file stays as it was until the
        /// next change.
        /// </summary>
        public static void ResetToDefaults(bool save)
        {
            // A new instance also recomputes ShutdownAtTime as one hour after the moment of the
            // reset.
            _settings = new SettingsData();
            if (save) Save();
        }

        /// <summary>
        /// Sets Enabled on the stored hot key that name stands for.
        /// </summary>
        public static void SetHotKeyState(string name, bool enabled)
        {
            // The names differ from the field names: "Restart" sets HotKey_RestartSystem and
            // "Shutdown" sets HotKey_ShutdownSystem. Because these are fields, setting Enabled
            // changes the stored struct itself rather than a copy.
            switch (name)
            {
                case "LockWindows": _settings.HotKey_LockWindows.Enabled = enabled;
                    break;
                case "Restart": _settings.HotKey_RestartSystem.Enabled = enabled;
                    break;
                case "Shutdown": _settings.HotKey_ShutdownSystem.Enabled = enabled;
                    break;
                case "StandBy": _settings.HotKey_StandBy.Enabled = enabled;
                    break;
                case "Hibernate": _settings.HotKey_Hibernate.Enabled = enabled;
                    break;
            }
            // This runs even when no case matched, so an unknown name changes nothing but still
            // rewrites the file.
            Save();
        }

        /// <summary>
        /// Also adds the program to the user's Run key, or removes it.
        /// </summary>
        public static bool StartWithWindows
        {
            get { return _settings.StartWithWindows; }
            set
            {
                // CreateSubKey opens the key or creates it. The quotes around the path keep a path
                // that contains spaces runnable. DeleteValue with false does not throw when the
                // value is absent.
                using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (value) key.SetValue("AutoShutdown", "\"" + Assembly.GetExecutingAssembly().Location + "\"");
                    else key.DeleteValue("AutoShutdown", false);
                }
                // The registry is written first, so if it throws, the flag stays unchanged and
                // nothing is saved.
                Set(ref _settings.StartWithWindows, value);
            }
        }

        public static bool SchedulingEnabled { get { return _settings.SchedulingEnabled; } set { Set(ref _settings.SchedulingEnabled, value); } }
        public static bool IdleAction_Enabled { get { return _settings.IdleAction_Enabled; } set { Set(ref _settings.IdleAction_Enabled, value); } }
        public static bool MinimizeToSystemTray { get { return _settings.MinimizeToSystemTray; } set { Set(ref _settings.MinimizeToSystemTray, value); } }
        public static bool MinimizeOnClose { get { return _settings.MinimizeOnClose; } set { Set(ref _settings.MinimizeOnClose, value); } }
        public static bool RestartOption_ForceCloseWindows { get { return _settings.RestartOption_ForceCloseWindows; } set { Set(ref _settings.RestartOption_ForceCloseWindows, value); } }
        public static bool ForceCloseWindows_IdleAction { get { return _settings.ForceCloseWindows_IdleAction; } set { Set(ref _settings.ForceCloseWindows_IdleAction, value); } }

        /// <summary>
        /// Minutes until the action in Timeout mode.
        /// </summary>
        public static int ShutdownInMinutes { get { return _settings.ShutdownInMinutes; } set { Set(ref _settings.ShutdownInMinutes, value); } }
        /// <summary>
        /// Seconds of warning before the action; 0 gives none.
        /// </summary>
        public static int AlertBeforeAction_Timeout { get { return _settings.AlertBeforeAction_Timeout; } set { Set(ref _settings.AlertBeforeAction_Timeout, value); } }
        public static ShutdownTimes ShutdownMode { get { return _settings.ShutdownMode; } set { Set(ref _settings.ShutdownMode, value); } }
        public static DateTime ShutdownAtTime { get { return _settings.ShutdownAtTime; } set { Set(ref _settings.ShutdownAtTime, value); } }
        public static Actions SelectedAction { get { return _settings.SelectedAction; } set { Set(ref _settings.SelectedAction, value); } }
        public static Actions IdleAction { get { return _settings.IdleAction; } set { Set(ref _settings.IdleAction, value); } }
        /// <summary>
        /// The file keeps this as IdleTimeoutTicks, because the TimeSpan field is not serialized.
        /// </summary>
        public static TimeSpan IdleTimeout { get { return _settings.IdleTimeout; } set { Set(ref _settings.IdleTimeout, value); } }

        /// <summary>
        /// These getters return copies of the structs, so changing a returned combo has no effect
        /// until it is assigned back through the setter.
        /// </summary>
        public static tagStruct_HotkeyCombo HotKey_LockWindows { get { return _settings.HotKey_LockWindows; } set { Set(ref _settings.HotKey_LockWindows, value); } }
        public static tagStruct_HotkeyCombo HotKey_RestartSystem { get { return _settings.HotKey_RestartSystem; } set { Set(ref _settings.HotKey_RestartSystem, value); } }
        public static tagStruct_HotkeyCombo HotKey_Hibernate { get { return _settings.HotKey_Hibernate; } set { Set(ref _settings.HotKey_Hibernate, value); } }
        public static tagStruct_HotkeyCombo HotKey_ShutdownSystem { get { return _settings.HotKey_ShutdownSystem; } set { Set(ref _settings.HotKey_ShutdownSystem, value); } }
        public static tagStruct_HotkeyCombo HotKey_StandBy { get { return _settings.HotKey_StandBy; } set { Set(ref _settings.HotKey_StandBy, value); } }

        /// <summary>
        /// The ref parameter lets one helper write any field of _settings. Nothing compares old and
        /// new values, so assigning the same value still rewrites the file.
        /// </summary>
        private static void Set<T>(ref T setting, T value)
        {
            setting = value;
            Save();
        }

        private static void Save()
        {
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            // File.Create truncates an existing file, so the whole XML is written fresh each time.
            using (var stream = File.Create(SettingsFile))
            {
                new XmlSerializer(typeof(SettingsData)).Serialize(stream, _settings);
            }
        }
    }
}
