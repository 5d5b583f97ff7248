using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace AutoShutdown.Hot_Key_Services
{
    /// <summary>
    /// Registers global hot keys on the main window and raises HotkeysPressed when one is pressed.
    /// It must be created once the main window's handle exists.
    /// </summary>
    public class HotKeyManager
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private const int WM_HOTKEY = 0x0312;
        private const int ERROR_HOTKEY_ALREADY_REGISTERED = 1409;

        /// <summary>
        /// The registered combinations by caller ID, each with its PID set.
        /// </summary>
        private readonly Dictionary<string, tagStruct_HotkeyCombo> _hotKeys = new Dictionary<string, tagStruct_HotkeyCombo>();
        private readonly IntPtr _handle;
        private short _lastId = 0;

        public event EventHandler<HotKeyEventArgs> HotkeysPressed;

        public HotKeyManager()
        {
            _handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            HwndSource.FromHwnd(_handle).AddHook(WndProc);
        }

        /// <summary>
        /// Registers the combination under callerID and returns its id, or 0 when it can't be
        /// registered. alreadyRegistered tells a combination held already, here or by another
        /// program, apart from any other failure. A combination without a key is not registered.
        /// </summary>
        public short AddHotKey(string callerID, tagStruct_HotkeyCombo combo, out bool alreadyRegistered)
        {
            alreadyRegistered = false;
            if (combo.HotKey == Key.None)
            {
                return 0;
            }

            uint modifiers = (uint)(combo.Mod1 | combo.Mod2 | combo.Mod3);
            if (_hotKeys.Values.Any(k => (uint)(k.Mod1 | k.Mod2 | k.Mod3) == modifiers && k.HotKey == combo.HotKey))
            {
                alreadyRegistered = true;
                return 0;
            }

            short id = (short)(_lastId + 1);
            if (!RegisterHotKey(_handle, id, modifiers, (uint)KeyInterop.VirtualKeyFromKey(combo.HotKey)))
            {
                alreadyRegistered = Marshal.GetLastWin32Error() == ERROR_HOTKEY_ALREADY_REGISTERED;
                return 0;
            }

            _lastId = id;
            combo.PID = id;
            _hotKeys[callerID] = combo;
            return id;
        }

        /// <summary>
        /// Unregisters and forgets the hot key of callerID, if it has one.
        /// </summary>
        public void RemoveHotKey(string callerID)
        {
            tagStruct_HotkeyCombo combo;
            if (_hotKeys.TryGetValue(callerID, out combo))
            {
                UnregisterHotKey(_handle, combo.PID);
                _hotKeys.Remove(callerID);
            }
        }

        public void UnregisterKeys()
        {
            foreach (var combo in _hotKeys.Values)
            {
                UnregisterHotKey(_handle, combo.PID);
            }
            _hotKeys.Clear();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY)
            {
                foreach (var combo in _hotKeys.Values)
                {
                    if (combo.PID == wParam.ToInt32())
                    {
                        handled = true;
                        if (HotkeysPressed != null)
                        {
                            HotkeysPressed(this, new HotKeyEventArgs(combo));
                        }
                        break;
                    }
                }
            }
            return IntPtr.Zero;
        }
    }

    public class HotKeyEventArgs : EventArgs
    {
        public tagStruct_HotkeyCombo HotKey { get; private set; }

        public HotKeyEventArgs(tagStruct_HotkeyCombo hotKey)
        {
            HotKey = hotKey;
        }
    }
}
