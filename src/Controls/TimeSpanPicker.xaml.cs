/*
 * Edits a duration through three numeric boxes for hours, minutes and seconds. It raises
 * ValueChanged with the old and new TimeSpan when a box changes or Value is set. Value is always
 * read back from the boxes, while _value keeps the last reported duration so that each event can
 * carry the previous one. The box handlers and the per-field minimums are wired on the first
 * Loaded event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AutoShutdown.Controls
{
    /// <summary>
    /// Interaction logic for TimeSpanPicker.xaml
    /// </summary>
    public partial class TimeSpanPicker : UserControl
    {
        /// <summary>
        /// Each box takes the matching Hours, Minutes or Seconds part of this value as its Minimum,
        /// so by default the seconds box starts at 10 and the others at 0.
        /// </summary>
        private TimeSpan _min = new TimeSpan(0,0,0,10); // Defauly minimum is 10 seconds
        private TimeSpan _value = new TimeSpan();

        /// <summary>
        /// Standard constructor
        /// </summary>
        public TimeSpanPicker()
        {
            InitializeComponent();

            this.Loaded += TimeSpanPicker_Loaded;
        }
                
        // Events ------------------------------------------------------
        
        /// <summary>
        /// Is raised when the timespan was changed
        /// </summary>
        public event EventHandler ValueChanged;
        protected void OnValueChanged(TimeSpan old)
        {
            if (ValueChanged != null)
            {
                // The event is declared as plain EventHandler, so a handler must cast e to
                // TimeSpanPickerEventArgs to read OldTimeSpan and NewTimeSpan.
                var args = new TimeSpanPickerEventArgs(old, this._value);
                ValueChanged(this, args);
            }
        }

        // Implementations ---------------------------------------------

        private void TimeSpanPicker_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= TimeSpanPicker_Loaded;

            numericTextBox1.ValueChanged += new EventHandler<Controls.NumericTextBox.ValueChangedEventArgs>(Value_Changed);
            numericTextBox2.ValueChanged += new EventHandler<Controls.NumericTextBox.ValueChangedEventArgs>(Value_Changed);
            numericTextBox3.ValueChanged += new EventHandler<Controls.NumericTextBox.ValueChangedEventArgs>(Value_Changed);

            // Only each component is copied: a Minimum of 1:30:10 gives the boxes minimums of 1,
            // 30 and 10. Each box keeps its own default Maximum.
            numericTextBox1.Minimum = this.Minimum.Hours;
            numericTextBox2.Minimum = this.Minimum.Minutes;
            numericTextBox3.Minimum = this.Minimum.Seconds;

            numericTextBox1.RollOverMinMax = false;
            numericTextBox2.RollOverMinMax = false;
            numericTextBox3.RollOverMinMax = false; 
        }

        private void Value_Changed(object sender, NumericTextBox.ValueChangedEventArgs e)
        {
            var oldValue = _value;
            // The duration is rebuilt from all three boxes, so boxes showing 1, 5 and 0 report
            // 01:05:00.
            _value = this.Value;
            OnValueChanged(oldValue);
        }
                

        /// <summary>
        /// Gets/Sets the Minimum TimeSpan
        /// </summary>
        public TimeSpan Minimum
        {
            get { return _min; }
            set {
                _min = value;
                numericTextBox1.Minimum = value.Hours;
                numericTextBox2.Minimum = value.Minutes;
                numericTextBox3.Minimum = value.Seconds;
            }
        }

        /// <summary>
        /// Gets/Sets the Value for the TimeSpanPicker
        /// </summary>
        public TimeSpan Value
        {
            get
            {
                var hour = numericTextBox1.Value;
                var min = numericTextBox2.Value;
                var sec = numericTextBox3.Value;

                // Values over a field's range carry over: 0 hours, 90 minutes and 0 seconds give
                // 01:30:00.
                return new TimeSpan(hour, min, sec);
            }
            set
            {
                var oldValue = _value;
                _value = value;
                // After Loaded, setting each box raises that box's ValueChanged and then
                // Value_Changed, which fires this control's event before the final call below.
                numericTextBox1.Value = _value.Hours;
                numericTextBox2.Value = _value.Minutes;
                numericTextBox3.Value = _value.Seconds;
                OnValueChanged(oldValue);
            }
        }
    }
        
    /// <summary>
    /// Description of Event Arguments
    /// </summary>
    public class TimeSpanPickerEventArgs : EventArgs
    {
        public TimeSpan OldTimeSpan { get; private set; }
        public TimeSpan NewTimeSpan { get; private set; }

        public TimeSpanPickerEventArgs(TimeSpan ots, TimeSpan nts)
        {
            OldTimeSpan = ots;
            NewTimeSpan = nts;
        }
    }  
}
