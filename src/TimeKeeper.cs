using System;
using System.Windows.Threading;

namespace AutoShutdown
{
    /// <summary>
    /// Polls idle time once a second and raises the warning and expiry events.
    /// </summary>
    public class TimeKeeper
    {
        /// <summary>
        /// If the alert-before-action backgground timer is started, it raises an alert
        /// when the idle time, the last input time gets near a certain milliseconds value
        /// </summary>
        public event EventHandler ActionWarningTimerExpired;

        /// <summary>
        /// Raised when the idle time has ended
        /// </summary>
        public event EventHandler IdleTimerExpired;

        /// <summary>
        /// Timer that continuously checks the idle time against a constant
        /// </summary>
        private DispatcherTimer IdleTimer { get; set; }
       
        /// <summary>
        /// Timer that continuously checks the idle time against a different constant. If the
        /// the user specifies an alert-before-action, this timer raises an alert allowing the
        /// shutdown to be cancelled
        /// </summary>
        private DispatcherTimer ActionWarningTimer { get; set; }


        private bool ActionTimerRunning { get; set; }
        private bool ActionWarningExpired { get; set; }

        public TimeSpan ActionTimeout { get; private set; }
        public TimeSpan ActionWarningTimeout {get; private set;}

        /// <summary>
        /// Sets up the Idle Timers
        /// </summary>
        public TimeKeeper()
        {           
            // DispatcherTimer ticks on the dispatcher of the creating thread. Building this on the
            // UI thread lets handlers touch the UI, and Background priority runs them after input
            // and rendering.
            IdleTimer = new DispatcherTimer(DispatcherPriority.Background);
            IdleTimer.Interval = TimeSpan.FromSeconds(1);
            IdleTimer.Tick += IdleTimer_Tick;
            IdleTimer.Start();

            ActionWarningTimer = new DispatcherTimer(DispatcherPriority.Background);
            ActionWarningTimer.Interval = TimeSpan.FromSeconds(1);
            ActionWarningTimer.Tick += ActionWarningTimer_Tick;
            ActionWarningTimer.Start();
        }

        /// <summary>
        /// Used when a user has abdorted either a timespan input shutdown, or a scheduled OS shutdown.
        /// This re-calculates the timeout when the application resumes.
        /// </summary>
        public void AdjustActionTimeout(TimeSpan _timeout)
        {
            // Only stores the timeout. The next ticks compare idle time against it.
            this.ActionTimeout = _timeout;
        }

        void ActionWarningTimer_Tick(object sender, EventArgs e)
        {
            // No warning when the alert time is 0 or scheduling is off.
            if ((SettingsManager.AlertBeforeAction_Timeout == 0 || !SettingsManager.SchedulingEnabled))
            {
                return;
            }

            var idleTimeInfo = IdleTimeDetector.GetIdleTimeInfo();
            // Warning point is ActionTimeout minus the alert seconds. A 30 minute timeout with a
            // 60 second alert warns at 29 minutes idle.
            var warningPoint = ActionTimeout.Subtract(TimeSpan.FromSeconds(SettingsManager.AlertBeforeAction_Timeout));

            if (idleTimeInfo.IdleTime >= warningPoint)
            {
                // ActionWarningExpired is cleared once idle time drops below the warning point, so
                // the warning fires once each time the user goes idle.
                if (!ActionWarningExpired)
                {
                    ActionWarningExpired = true;
                    if (ActionWarningTimerExpired != null)
                    {
                        ActionWarningTimerExpired(this, null);
                    }
                }
            }
            else
            {
                ActionWarningExpired = false;
            }
        }

        void IdleTimer_Tick(object sender, EventArgs e)
        {
            // The idle action takes precedence. Scheduling is checked only when it is disabled.
            if (SettingsManager.IdleAction_Enabled)
            {
                var idleTimeInfo = IdleTimeDetector.GetIdleTimeInfo();
                // Raised on every tick while idle time stays at or above the timeout, so
                // subscribers must cope with repeats.
                if ((idleTimeInfo.IdleTime >= SettingsManager.IdleTimeout))
                {
                    if (IdleTimerExpired != null)
                    {
                        IdleTimerExpired(this, null);
                    }
                }
            }
            else if (SettingsManager.SchedulingEnabled)
            {                
                var idleTimeInfo = IdleTimeDetector.GetIdleTimeInfo();
                if (idleTimeInfo.IdleTime >= ActionTimeout)
                {                    
                    if (IdleTimerExpired != null)
                    {                        
                        IdleTimerExpired(this, null);
                    }
                }
            }
        }
    }    
}
