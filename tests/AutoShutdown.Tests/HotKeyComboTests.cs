/*
 * Checks that a combo's label joins the modifiers that aren't None, then the key, with " + ".
 */
using System.Windows.Input;
using AutoShutdown.Hot_Key_Services;
using Xunit;

namespace AutoShutdown.Tests
{
    public class HotKeyComboTests
    {
        [Fact]
        public void LabelShowsTheModifiersThatAreSetThenTheKey()
        {
            var withModifiers = new tagStruct_HotkeyCombo { Mod1 = KeyModifiers.Control, Mod2 = KeyModifiers.None, Mod3 = KeyModifiers.Shift, HotKey = Key.A };
            // A combo with every modifier None gives the key name alone.
            var keyAlone = new tagStruct_HotkeyCombo { HotKey = Key.Q };

            Assert.Equal("Control + Shift + A", withModifiers.ToString());
            Assert.Equal("Q", keyAlone.ToString());
        }
    }
}
