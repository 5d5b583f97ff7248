/*
 * Starts the app by resetting settings to defaults when the first argument is /r or -r in any
 * letter case, and loading them otherwise, then shows the main window; closing that window ends
 * the process.
 */
using System;
using System.Windows;

namespace AutoShutdown
{
    public partial class App : Application
    {
        private MainWindow m_window;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var isReset = false;
            if (e.Args.Length > 0)
            {
                var argument = e.Args[0];
                if (
                    argument.Equals("/r", StringComparison.InvariantCultureIgnoreCase) ||
                    argument.Equals("-r", StringComparison.InvariantCultureIgnoreCase)
                    )
                {
                    SettingsManager.ResetToDefaults(false);
                    isReset = true;
                }
            }

            // InitSettings runs only when no reset happened, and only the first argument is ever
            // checked.
            if (!isReset) SettingsManager.InitSettings();
            
            m_window = new MainWindow();
            m_window.Closed += m_window_Closed;
            m_window.Show();
        }
        
        private void m_window_Closed(object sender, EventArgs e)
        {
            m_window.Closed -= m_window_Closed;
            System.Environment.Exit(0);
        }
    }
}
