using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AutoShutdown.Controls
{
    /// <summary>
    /// TextBox that holds an integer Value. Typing and the mouse wheel report changes through
    /// ValueChanged, but only the wheel handler compares against Minimum and Maximum.
    /// </summary>
    internal class NumericTextBox : TextBox
    {
        private int _max = 32768;
        private int _min = -32767;

        /// <summary>
        /// Digits compared with the end of a key name in KeyUp.
        /// </summary>
        string[] Numbers = {"0","1","2","3","4","5","6","7","8","9"};

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public NumericTextBox()
        {
            // Setup waits for Initialized, which fires after XAML has applied property values such
            // as DoubleDigits.
            Initialized += NumericTextBox_Initialized;
        }

        // Events ---------------------------------------------------------------------------------

        /// <summary>
        /// Description of Event Arguments
        /// </summary>
        public class ValueChangedEventArgs : EventArgs
        {
            public int OldValue { get; private set; }
            public int NewValue { get; private set; }

            public ValueChangedEventArgs(int _old, int _new)
            {
                OldValue = _old;
                NewValue = _new;
            }
        }

        /// <summary>
        /// Registration of the Event
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        /// <summary>
        /// Raises ValueChanged with both values. Nothing is raised when no handler is attached.
        /// </summary>
        protected void OnValueChanged(int _oldValue, int _newValue)
        {
            if (ValueChanged != null)
                ValueChanged(this, new ValueChangedEventArgs(_oldValue, _newValue));
        }

        // Properties -----------------------------------------------------------------------------
        
        /// <summary>
        /// Determines whether the TextBox displays single digits as double numbers (e.g. 01 instead of 1)
        /// </summary>
        private bool _doubleDigits = false;
        public bool DoubleDigits 
        {
            get { return _doubleDigits; }
            set { _doubleDigits = value; }
        }

        /// <summary>
        /// Determines whether MIN/MAX values are rolled over upon reaching MAX/MIN
        /// (using mouse scroll)
        /// </summary>
        private bool _rollOverMinMax = false;
        public bool RollOverMinMax
        {
            get { return _rollOverMinMax; }
            set { _rollOverMinMax = value; }
        }

        /// <summary>
        /// Gets/sets the TextBox's integer value and raises the ValueChanged event.
        /// </summary>
        private int _value = 0;        
        public int Value 
        {
            get { return _value; }
            set 
            {
                int oldValue = this._value;
                this._value = value;
                // With DoubleDigits set, 7 shows as "07" and 12 stays "12". Once the handlers are
                // attached, setting Text fires TextChanged, which raises ValueChanged before the
                // call below raises it again.
                this.Text = (DoubleDigits && value >= 0 && value < 10) ? "0" + this._value.ToString() : this._value.ToString();
                OnValueChanged(oldValue, this._value);
            }
        }

        /// <summary>
        /// Gets/sets the Maximum value.
        /// </summary>
        public int Maximum
        {
            get { return _max; }
            set
            {
                _max = value;
            }
        }

        /// <summary>
        /// Gets/sets the Minimum value.
        /// </summary>
        public int Minimum 
        {
            get { return _min; }
            set
            {
                _min = value;
            }
        }

        // Event Handlers -------------------------------------------------------------------------

        private void NumericTextBox_Initialized(object sender, EventArgs e)
        {
            // Removes itself so the handlers are attached only once.
            this.Initialized -= NumericTextBox_Initialized;

            this.Background = new SolidColorBrush(Colors.White);
            this.PreviewMouseWheel += new MouseWheelEventHandler(NumericTextBox_PreviewMouseWheel);
            this.KeyUp += new KeyEventHandler(NumericTextBox_KeyUp);
            this.TextChanged += new TextChangedEventHandler(NumericTextBox_TextChanged);
            this.TextAlignment = System.Windows.TextAlignment.Right;         
        }

        private void NumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {          
            // Stores the parsed text as the new value and reports it.
            int oldValue = this.Value;
            string currentText = this.Text.Trim();            

            if (currentText.StartsWith("-"))
            {
                // A leading minus is accepted only when Minimum is negative. Otherwise the text is
                // ignored.
                if (this.Minimum < 0) currentText = "-" + currentText.Substring(1).Trim();
                else
                {
                    e.Handled = true;
                    return;
                }
            }

            int newValue;
            // Empty text, non-digits and numbers beyond the int range raise nothing.
            if (!int.TryParse(currentText, out newValue))
            {
                e.Handled = true;
                return;
            }                                   

            this._value = newValue;
            OnValueChanged(oldValue, newValue);            
        }

        private void NumericTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            int oldValue = this.Value;
            string key = e.Key.ToString();
            int digit = -1;

            // A minus key only passes when Minimum is negative and the box is still empty, so a
            // sign can only start the text.
            if (key.ToLower().Contains("subtract") || key.ToLower().Contains("oemminus"))
            {
                if (this.Minimum >= 0 || this.Text.Length > 0)
                {
                    e.Handled = true;
                    return;
                }
            }

            // Digit key names end in the digit, e.g. D5 and NumPad5, so EndsWith covers both rows.
            for (int i = Numbers.Length-1; i >= 0; i--)
            {
                if (key.EndsWith(Numbers[i]))
                {
                    digit = Convert.ToInt32(Numbers[i]);
                    break;
                }
            }

            // Keys that are not digits raise nothing.
            if (digit == -1)
            {
                e.Handled = true;
                return;
            }

            int newValue;
            if (!int.TryParse(this.Text, out newValue))
            {                                      
                return;
            }

            OnValueChanged(oldValue, newValue);            
        }

        /// <summary>
        /// One step per wheel event whatever the Delta size. Up stops at Maximum and down stops at
        /// Minimum, unless RollOverMinMax wraps to the other bound, e.g. Maximum 59 at 59 goes to
        /// Minimum.
        /// </summary>
        private void NumericTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Value + 1 <= Maximum)
                    Value += 1;
                else if (this.RollOverMinMax) Value = Minimum;
            }
            else
            {
                if (Value - 1 >= Minimum)
                    Value -= 1;
                else if (this.RollOverMinMax) Value = Maximum;
            }
        }
    }
}
