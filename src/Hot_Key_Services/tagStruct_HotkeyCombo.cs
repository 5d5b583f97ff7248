using System.Linq;
using System.Windows.Input;

namespace AutoShutdown.Hot_Key_Services
{
    /// <summary>
    /// A hot key combination: up to three modifiers and one key. The settings keep one for each
    /// action, and PID is the id that HotKeyManager registered it under.
    /// </summary>
    public struct tagStruct_HotkeyCombo
    {
        public int PID { get; set; }
        public KeyModifiers Mod1 { get; set; }
        public KeyModifiers Mod2 { get; set; }
        public KeyModifiers Mod3 { get; set; }
        public Key HotKey { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// The modifiers that aren't None, then the key, e.g. "Control + Alt + A".
        /// </summary>
        public override string ToString()
        {
            var parts = new[] { Mod1, Mod2, Mod3 }
                .Where(m => m != KeyModifiers.None)
                .Select(m => m.ToString())
                .Concat(new[] { HotKey.ToString() });

            return string.Join(" + ", parts);
        }
    }
}
