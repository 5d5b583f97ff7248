using System;
using System.Windows;
using System.Windows.Controls;

namespace AutoShutdown.Controls
{
    /// <summary>
    /// Interaction logic for HotKeyCreator.xaml
    /// </summary>
    public partial class HotKeyCreator : UserControl
    {
        private string _callerID;

        /// <summary>
        /// Standard constructor
        /// </summary>
        public HotKeyCreator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Is raised when the user sets the combination
        /// </summary>
        public event EventHandler<HotKeyComboSetEventArgs> HotKeySet;

        /// <summary>
        /// Names the caller that the next HotKeySet is raised for.
        /// </summary>
        public void SetCallerID(string callerID)
        {
            _callerID = callerID;
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            if (HotKeySet != null)
            {
                HotKeySet(this, new HotKeyComboSetEventArgs(
                    chkCtrl.IsChecked == true ? KeyModifiers.Control : KeyModifiers.None,
                    chkAlt.IsChecked == true ? KeyModifiers.Alt : KeyModifiers.None,
                    chkShift.IsChecked == true ? KeyModifiers.Shift : KeyModifiers.None,
                    txtKey.Text,
                    _callerID));
            }
        }
    }

    /// <summary>
    /// Description of Event Arguments
    /// </summary>
    public class HotKeyComboSetEventArgs : EventArgs
    {
        public KeyModifiers Mod1 { get; private set; }
        public KeyModifiers Mod2 { get; private set; }
        public KeyModifiers Mod3 { get; private set; }
        public string TheKey { get; private set; }
        public string CallerID { get; private set; }

        public HotKeyComboSetEventArgs(KeyModifiers mod1, KeyModifiers mod2, KeyModifiers mod3, string theKey, string callerID)
        {
            Mod1 = mod1;
            Mod2 = mod2;
            Mod3 = mod3;
            TheKey = theKey;
            CallerID = callerID;
        }
    }
}
