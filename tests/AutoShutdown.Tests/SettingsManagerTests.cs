/*
 * Tests SettingsManager against the real settings file in the user's application data folder and
 * the current user's Run key. They therefore change that machine state. The round-trip tests clear
 * memory with ResetToDefaults(false) and then call InitSettings, so any value they check can only
 * have come from the file.
 */
using System;
using System.IO;
using System.Windows.Input;
using AutoShutdown.Hot_Key_Services;
using Microsoft.Win32;
using Xunit;

namespace AutoShutdown.Tests
{
    /// <summary>
    /// SettingsManager is static and keeps one file, so these tests run one after another, and each
    /// begins by writing the defaults.
    /// </summary>
    public class SettingsManagerTests
    {
        /// <summary>
        /// The same path SettingsManager builds, so the tests can read the file directly.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoShutdown", "Settings.xml");

        public SettingsManagerTests()
        {
            SettingsManager.ResetToDefaults(true);
        }

        [Fact]
        public void ChangedSettingsComeBackAtTheNextStart()
        {
            var at = new DateTime(2027, 3, 4, 22, 15, 7);
            // Mod3 and PID stay at their defaults. Struct equality compares every field, so all of
            // them must survive the trip through XML.
            var combo = new tagStruct_HotkeyCombo { Mod1 = KeyModifiers.Control, Mod2 = KeyModifiers.Alt, HotKey = Key.L, Enabled = true };

            SettingsManager.SchedulingEnabled = true;
            SettingsManager.ShutdownMode = ShutdownTimes.DateTime;
            SettingsManager.ShutdownAtTime = at;
            SettingsManager.SelectedAction = Actions.Hibernate;
            // 1 h 30 min 5 s is 5405 seconds, which the file holds as IdleTimeoutTicks
            // 54,050,000,000.
            SettingsManager.IdleTimeout = new TimeSpan(1, 30, 5);
            SettingsManager.HotKey_LockWindows = combo;

            // Nothing is written here, so the file still holds the values set above.
            SettingsManager.ResetToDefaults(false);
            SettingsManager.InitSettings();

            Assert.True(SettingsManager.SchedulingEnabled);
            Assert.Equal(ShutdownTimes.DateTime, SettingsManager.ShutdownMode);
            Assert.Equal(at, SettingsManager.ShutdownAtTime);
            Assert.Equal(Actions.Hibernate, SettingsManager.SelectedAction);
            Assert.Equal(new TimeSpan(1, 30, 5), SettingsManager.IdleTimeout);
            Assert.Equal(combo, SettingsManager.HotKey_LockWindows);
        }

        [Fact]
        public void ResetWithoutSaveGivesDefaultsAndLeavesTheFile()
        {
            SettingsManager.ShutdownInMinutes = 5;
            SettingsManager.MinimizeToSystemTray = false;
            // Taken after both setters have saved, so the file holds 5 and false.
            string before = File.ReadAllText(SettingsFile);

            SettingsManager.ResetToDefaults(false);

            Assert.Equal(60, SettingsManager.ShutdownInMinutes);
            Assert.True(SettingsManager.MinimizeToSystemTray);
            Assert.False(SettingsManager.SchedulingEnabled);
            Assert.Equal(Key.None, SettingsManager.HotKey_StandBy.HotKey);
            // An unchanged file shows that ResetToDefaults(false) wrote nothing.
            Assert.Equal(before, File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void UnreadableFileGivesDefaultsAndIsRewritten()
        {
            SettingsManager.ShutdownInMinutes = 5;
            // Not XML, so Deserialize throws and InitSettings falls back to the defaults.
            File.WriteAllText(SettingsFile, "not a settings file");

            SettingsManager.InitSettings();

            Assert.Equal(60, SettingsManager.ShutdownInMinutes);
            // Shows that the defaults were written back over the bad file, not just loaded.
            Assert.Contains("<ShutdownInMinutes>60</ShutdownInMinutes>", File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void SetHotKeyStateEnablesOnlyTheNamedHotKey()
        {
            var names = new[] { "LockWindows", "Restart", "Shutdown", "StandBy", "Hibernate" };
            foreach (var name in names)
            {
                // Every round starts from defaults, where each Enabled is false, so exactly one
                // flag should be true afterwards.
                SettingsManager.ResetToDefaults(true);
                SettingsManager.SetHotKeyState(name, true);
                // Reloading from the file proves that SetHotKeyState saved.
                SettingsManager.InitSettings();

                Assert.Equal(name == "LockWindows", SettingsManager.HotKey_LockWindows.Enabled);
                Assert.Equal(name == "Restart", SettingsManager.HotKey_RestartSystem.Enabled);
                Assert.Equal(name == "Shutdown", SettingsManager.HotKey_ShutdownSystem.Enabled);
                Assert.Equal(name == "StandBy", SettingsManager.HotKey_StandBy.Enabled);
                Assert.Equal(name == "Hibernate", SettingsManager.HotKey_Hibernate.Enabled);
            }
        }

        [Fact]
        public void StartWithWindowsAddsAndRemovesTheRunValue()
        {
            const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // SettingsManager writes this location, wrapped in quotes.
            string exe = typeof(SettingsManager).Assembly.Location;

            SettingsManager.StartWithWindows = true;
            using (var key = Registry.CurrentUser.OpenSubKey(runKey))
            {
                Assert.Equal("\"" + exe + "\"", key.GetValue("AutoShutdown"));
            }

            SettingsManager.StartWithWindows = false;
            using (var key = Registry.CurrentUser.OpenSubKey(runKey))
            {
                // GetValue returns null for a value that doesn't exist.
                Assert.Null(key.GetValue("AutoShutdown"));
            }
        }
    }
}
