using System.Drawing;
using System.Windows.Forms;

namespace AutoShutdown
{
    /// <summary>
    /// A small borderless notice that stays on top at the bottom right of a screen's working area
    /// and closes itself after some seconds.
    /// </summary>
    public class ToastMessage : Form
    {
        private readonly Label _label = new Label();
        private readonly Timer _closeTimer = new Timer();

        public ToastMessage()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 80);
            BackColor = SystemColors.Info;

            _label.Dock = DockStyle.Fill;
            _label.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(_label);

            _closeTimer.Interval = 10000;
            _closeTimer.Tick += CloseTimer_Tick;
        }

        public void ShowToast(Screen screen, string message)
        {
            _label.Text = message;
            Location = new Point(screen.WorkingArea.Right - Width, screen.WorkingArea.Bottom - Height);
            Show();
            _closeTimer.Start();
        }

        private void CloseTimer_Tick(object sender, System.EventArgs e)
        {
            _closeTimer.Dispose();
            Close();
        }
    }
}
