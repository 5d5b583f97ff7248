using System;
using System.Windows.Controls;

namespace AutoShutdown.Controls
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : UserControl
    {
        /// <summary>
        /// Standard constructor
        /// </summary>
        public TimePicker()
        {
            InitializeComponent();

            ntxHours.ValueChanged += Value_Changed;
            ntxMinutes.ValueChanged += Value_Changed;
            ntxSeconds.ValueChanged += Value_Changed;
        }

        // Events ------------------------------------------------------

        /// <summary>
        /// Description of Event Arguments
        /// </summary>
        public class TimeChangedEventArgs : EventArgs
        {
        }

        /// <summary>
        /// Is raised when the hours, minutes or seconds were changed
        /// </summary>
        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        private void Value_Changed(object sender, NumericTextBox.ValueChangedEventArgs e)
        {
            if (TimeChanged != null)
            {
                TimeChanged(this, new TimeChangedEventArgs());
            }
        }

        /// <summary>
        /// Gets/Sets the time of day. Only hours, minutes and seconds are kept: the getter gives
        /// them on today's date.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return DateTime.Today.Add(new TimeSpan(ntxHours.Value, ntxMinutes.Value, ntxSeconds.Value));
            }
            set
            {
                ntxHours.Value = value.Hour;
                ntxMinutes.Value = value.Minute;
                ntxSeconds.Value = value.Second;
            }
        }
    }
}
