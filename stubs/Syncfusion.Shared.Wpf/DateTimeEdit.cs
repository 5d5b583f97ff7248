// Stand-in for Syncfusion's DateTimeEdit (assembly Syncfusion.Shared.Wpf), a paid product that the
// registry does not serve. It holds only what AutoShutdown calls and hands the work to WPF's own
// DatePicker.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    /// <summary>
    /// A date editor: DateTime is the picker's selected date, and DateTimeChanged is raised when it
    /// changes.
    /// </summary>
    public class DateTimeEdit : DatePicker
    {
        public event PropertyChangedCallback DateTimeChanged;

        public System.DateTime? DateTime
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);

            if (DateTimeChanged != null)
            {
                object oldValue = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                DateTimeChanged(this, new DependencyPropertyChangedEventArgs(SelectedDateProperty, oldValue, SelectedDate));
            }
        }
    }
}
