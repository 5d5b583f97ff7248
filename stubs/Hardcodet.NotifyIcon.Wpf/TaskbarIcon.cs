// Stand-in for the package Hardcodet.NotifyIcon.Wpf, which the registry does not serve. It holds
// only what AutoShutdown calls and hands the work to System.Windows.Forms.NotifyIcon.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info
    }

    /// <summary>
    /// An icon in the taskbar's notification area. It is shown from the start.
    /// </summary>
    public class TaskbarIcon : IDisposable
    {
        private readonly Forms.NotifyIcon _notifyIcon = new Forms.NotifyIcon();
        private ImageSource _iconSource;

        public event RoutedEventHandler TrayLeftMouseUp;

        public TaskbarIcon()
        {
            _notifyIcon.MouseUp += NotifyIcon_MouseUp;
            _notifyIcon.Visible = true;
        }

        /// <summary>
        /// The icon, a BitmapImage of an .ico resource of the application (a pack URI).
        /// </summary>
        public ImageSource IconSource
        {
            get { return _iconSource; }
            set
            {
                _iconSource = value;
                using (var stream = Application.GetResourceStream(((BitmapImage)value).UriSource).Stream)
                {
                    _notifyIcon.Icon = new System.Drawing.Icon(stream);
                }
            }
        }

        /// <summary>
        /// Visible shows the icon; Hidden or Collapsed hides it.
        /// </summary>
        public Visibility Visibility
        {
            get { return _notifyIcon.Visible ? Visibility.Visible : Visibility.Collapsed; }
            set { _notifyIcon.Visible = value == Visibility.Visible; }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _notifyIcon.ShowBalloonTip(5000, title, message, Forms.ToolTipIcon.Info);
        }

        public void Dispose()
        {
            _notifyIcon.Dispose();
        }

        private void NotifyIcon_MouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left && TrayLeftMouseUp != null)
            {
                TrayLeftMouseUp(this, new RoutedEventArgs());
            }
        }
    }
}
