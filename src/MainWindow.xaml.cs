/*
 * Runs the settings window of a shutdown scheduler. It loads stored settings into the controls,
 * writes each user change back through SettingsManager, and turns timer events and global hot keys
 * into StationManager calls such as Shutdown, Sleep or Lock. Setup starts in OnSourceInitialized,
 * which creates the HotKeyManager and the tray icon before InitSettings registers hot keys and
 * attaches handlers, so the window handle and both objects exist before any handler runs. A
 * TimeKeeper drives the schedule and idle actions: its warning event shows a toast, and its idle
 * event runs either SelectedAction or IdleAction. Each registered hot key's id is kept in the Tag
 * of its set button, where the press handler looks it up.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Interop;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using AutoShutdown.Interop_Services;
using System.Threading;
using AutoShutdown.Hot_Key_Services;
using AutoShutdown.Controls;
using AutoShutdown.Serialization;
using System.Windows.Input;

namespace AutoShutdown
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors

        /// <summary>
        /// Builds only the XAML controls. Stored settings, hot keys and the timer are applied later
        /// in OnSourceInitialized, once the window has a handle.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
        
        #endregion

        #region Methods

        protected override void OnClosing(CancelEventArgs e)
        {
            // MinimizeOnClose decides the path. True cancels the close and minimizes the window.
            // False tears down the tray icon and the hot keys.
            bool shouldClose = (!SettingsManager.MinimizeOnClose);

            //if "minimize to sys tray on close" is checked, cancel closing
            if (!shouldClose)
            {
                // Cancelling keeps the window, its hot keys and the TimeKeeper alive. Setting
                // Minimized next fires WindowStateChanged_Handler, which moves the window to the
                // tray when MinimizeToSystemTray is set.
                e.Cancel = true;

                WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                //Destroy the tray Icon
                if (TrayIcon != null)
                {
                    // The icon is hidden before it is disposed. The null check covers a close that
                    // happens before OnSourceInitialized has created it.
                    TrayIcon.Visibility = Visibility.Collapsed;
                    TrayIcon.Dispose();
                }

                // Runs only on a real close; a cancelled close leaves every registered combination
                // active.
                HotKey_Manager.UnregisterKeys();
            }

            // Called on both paths, so with e.Cancel set the base class sees the cancelled close.
            base.OnClosing(e);

            
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            #region Notes

            //We block registering the window messages until the window is actually diplayed and we're able to do so.

            #endregion

            HotKey_Manager = new HotKeyManager();
            // The handler is attached before InitSettings registers any key, so a press right
            // after registration already reaches HotKey_Manager_HotkeysPressed.
            HotKey_Manager.HotkeysPressed += HotKey_Manager_HotkeysPressed;

            // TrayIcon must exist before InitSettings attaches WindowStateChanged_Handler, which
            // uses it without a null check.
            if(TrayIcon == null)
            {
                TrayIcon = CreateTrayIcon();
            }
            
            //initiate controls with existing settings
            InitSettings();

            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// Finds the action by comparing the pressed combination's PID with the id that
        /// InitSettings or Hotkey_Creator_HotKeySet stored in each set button's Tag. Only the first
        /// matching branch runs, and it acts only if that key's enable checkbox is checked.
        /// </summary>
        void HotKey_Manager_HotkeysPressed(object sender, HotKeyEventArgs e)
        {
            tagStruct_HotkeyCombo hk = e.HotKey;
            int pid = hk.PID;

            // Tag holds a boxed short, so Convert.ToInt32 is used to compare it with the int PID.
            // A null Tag means that key never registered, and the branch is skipped. For example,
            // a Tag of 3 and a PID of 3 run Hibernate.
            if(btnSetCboGoToHibernation.Tag != null && Convert.ToInt32(btnSetCboGoToHibernation.Tag) == pid)
            {
                // An unchecked box leaves the key registered but makes the press do nothing.
                // HotKeyCheckbox_Clicked only stores the flag.
                if(chkGoToHibernation_HotKeys.IsChecked == true)
                {
                    StationManager.Hibernate();
                }

            }
            else if(btnSetCboGoToStandBy.Tag != null && Convert.ToInt32(btnSetCboGoToStandBy.Tag) == pid)
            {
                //goto sleep
                if (chkGoToStandBy_HotKeys.IsChecked == true)
                {
                    StationManager.Sleep();
                }
            }
            else if(btnSetCboLockComputer.Tag != null && Convert.ToInt32(btnSetCboLockComputer.Tag) == pid)
            {
                //lock windows
                if(chkLockComputer_HotKeys.IsChecked == true)
                {
                    StationManager.Lock();
                }
            }
            else if(btnSetCboRestartComputer.Tag != null && Convert.ToInt32(btnSetCboRestartComputer.Tag) == pid)
            {
                //restart comp
                if (chkRestartComputer_HotKeys.IsChecked == true)
                {
                    StationManager.Restart();
                }
            }
            else if(btnSetCboTurnOffComputer.Tag != null && Convert.ToInt32(btnSetCboTurnOffComputer.Tag) == pid)
            {
                //shutdown comp
                if (chkTurnOffComputer_HotKeys.IsChecked == true)
                {
                    StationManager.Shutdown();
                }
            }
        }

        /// <summary>
        /// Created once in OnSourceInitialized, shown by WindowStateChanged_Handler, hidden again
        /// by trayIcon_TrayLeftMouseUp, and disposed in OnClosing.
        /// </summary>
        private TaskbarIcon TrayIcon { get; set; }

        /// <summary>
        /// Builds the tray icon from the AutoShutdown.ico application resource, addressed by a pack
        /// URI. A left click on it restores the window.
        /// </summary>
        TaskbarIcon CreateTrayIcon()
        {
            TaskbarIcon icon = new TaskbarIcon();

            icon.IconSource = new BitmapImage(new Uri("pack://application:,,,/AutoShutdown.ico", UriKind.RelativeOrAbsolute));
            icon.TrayLeftMouseUp += trayIcon_TrayLeftMouseUp;
            return icon;
        }

        private void trayIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            // Restoring from the tray hides the icon again and puts the window back in the
            // taskbar. WindowStateChanged_Handler shows the icon the next time it is minimized.
            this.WindowState = WindowState.Normal;
            this.ShowInTaskbar = true;
            TrayIcon.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Copies each stored setting into its control and only then attaches that control's change
        /// handler, so loading a value never reaches a handler that would write it back.
        /// HotKey_Manager must already exist, because the last part registers the five stored hot
        /// keys.
        /// </summary>
        void InitSettings()
        {
            // These are the first subscriptions. The blocks below remove and re-add the same
            // handlers, so each event still ends with one subscription per handler.
            Time_Keeper = new TimeKeeper();
            Time_Keeper.ActionWarningTimerExpired += Time_Keeper_ActionWarningTimerExpired;
            Time_Keeper.IdleTimerExpired += Time_Keeper_IdleTimerExpired;

            // Subscribes to changes of WindowStateProperty through the descriptor field, so every
            // minimize reaches WindowStateChanged_Handler.
            dpdWindowStateChanged.AddValueChanged(this, WindowStateChanged_Handler);

            chkStartWithWindows.IsChecked = SettingsManager.StartWithWindows;

            // CheckBox_Click keeps scheduling and idle action mutually exclusive. The schedule
            // checkbox is loaded only when idle action is off; otherwise it is left as it is.
            if (!SettingsManager.IdleAction_Enabled)
            {
                chkScheduleEnabled.IsChecked = SettingsManager.SchedulingEnabled;

                if (Time_Keeper == null)
                {
                    Time_Keeper = new TimeKeeper();
                }

                // Removing before adding keeps exactly one subscription per handler, so one expiry
                // runs the action once.
                Time_Keeper.ActionWarningTimerExpired -= Time_Keeper_ActionWarningTimerExpired;
                Time_Keeper.IdleTimerExpired -= Time_Keeper_IdleTimerExpired;
                Time_Keeper.ActionWarningTimerExpired += Time_Keeper_ActionWarningTimerExpired;
                Time_Keeper.IdleTimerExpired += Time_Keeper_IdleTimerExpired;
            }
            
            chkScheduleEnabled.Click += CheckBox_Click;
            
            //====If minutes
            ntxtShutdownMinutes.Value = SettingsManager.ShutdownInMinutes;
            // Attached after the value is set, so the load does not reach
            // ntxtShutdownMinutes_ValueChanged.
            ntxtShutdownMinutes.ValueChanged += ntxtShutdownMinutes_ValueChanged;

            // Both modes load a countdown into Time_Keeper. Timeout uses the stored minutes, so 45
            // gives a 45-minute span.
            if(SettingsManager.ShutdownMode == ShutdownTimes.Timeout)
            {
                rdoShutdownMinutes.IsChecked = true;
                Time_Keeper.AdjustActionTimeout(TimeSpan.FromMinutes(SettingsManager.ShutdownInMinutes));
            }
            else
            {
                rdoShutdownDateTime.IsChecked = true;
                // DateTime mode measures from now to the stored moment. A target of 22:00 read at
                // 21:30 gives 30 minutes, and a moment already past gives a negative span.
                TimeSpan ts = SettingsManager.ShutdownAtTime.Subtract(DateTime.Now);
                Time_Keeper.AdjustActionTimeout(ts);

            }

            //====If datetime
            DateTimeEditor.DateTime = SettingsManager.ShutdownAtTime;
            // Both controls get the same stored moment. SetDateTime later takes the date from
            // DateTimeEditor and the time of day from MyTimePicker.
            MyTimePicker.Time = SettingsManager.ShutdownAtTime;

            //register event handlers
            DateTimeEditor.DateTimeChanged += DateTimeEditor_DateTimeChanged;
            // Attached only after both controls hold their values, so SetDateTime never runs while
            // one of them is still unloaded.
            MyTimePicker.TimeChanged += MyTimePicker_TimeChanged;

            //====If busy, do this
            switch(SettingsManager.SelectedAction)
            {
                // Checks the radio button for the stored action. A value outside these six leaves
                // none of them checked.
                case Actions.LogOff:
                    rdoLogOffUser.IsChecked = true;
                    break;
                case Actions.Restart:
                    rdoRestartComputer.IsChecked = true;
                    break;
                case Actions.Shutdown:
                    rdoTurnOffComputer.IsChecked = true;
                break;
                case Actions.StandBy:
                    rdoStandBy.IsChecked = true;
                    break;
                case Actions.LockComputer:
                    rdoLockComputer.IsChecked = true;
                    break;
                case Actions.Hibernate:
                    rdoHibernate.IsChecked = true;
                    break;
            }

            //attach event handlers
            rdoLogOffUser.Click += RadioButton_Click;
            // Every action button and both time-mode buttons share RadioButton_Click, which tells
            // them apart by reference.
            rdoRestartComputer.Click += RadioButton_Click;
            rdoLockComputer.Click += RadioButton_Click;
            rdoStandBy.Click += RadioButton_Click;
            rdoHibernate.Click += RadioButton_Click;
            rdoTurnOffComputer.Click += RadioButton_Click;
            rdoShutdownMinutes.Click += RadioButton_Click;
            rdoShutdownDateTime.Click += RadioButton_Click;

            chkForceWindowClosed_Action.IsChecked = SettingsManager.RestartOption_ForceCloseWindows;
            chkForceWindowClosed_Action.Click += CheckBox_Click;

            // Holds the seconds quoted in the warning toast. WarningTimerEnabled treats 0 as no
            // warning.
            ntxWarnTimeout.Value = SettingsManager.AlertBeforeAction_Timeout;
            ntxWarnTimeout.ValueChanged += ntxWarnTimeout_ValueChanged;

            chkMinToTray.IsChecked = SettingsManager.MinimizeToSystemTray;
            chkMinToTray.Click += CheckBox_Click;
            chkMinOnClose.IsChecked = SettingsManager.MinimizeOnClose;
            chkMinOnClose.Click += CheckBox_Click;
            
            //===========Idle Action/Hotkeys
            
            //if enabled, do this
            if (!SettingsManager.SchedulingEnabled)
            {
                // Loaded only when scheduling is off, mirroring the block above. With scheduling
                // on, the idle checkbox is left as it is.
                chkIdleActionEnabled.IsChecked = SettingsManager.IdleAction_Enabled;

                if (Time_Keeper == null)
                {
                    Time_Keeper = new TimeKeeper();
                }
                
                // Only the idle handler is re-subscribed here. Removing it first keeps it at one
                // subscription.
                Time_Keeper.IdleTimerExpired -= Time_Keeper_IdleTimerExpired;
                Time_Keeper.IdleTimerExpired += Time_Keeper_IdleTimerExpired;
            }

            chkIdleActionEnabled.Click += CheckBox_Click;

            switch (SettingsManager.IdleAction)
            {
                // There are only four idle actions. A stored Restart or Hibernate leaves no idle
                // radio button checked.
                case Actions.LogOff:
                    rdoLogOffUser_IdleAction.IsChecked = true;
                    break;
                case Actions.Shutdown:
                    rdoShutDownComputer_IdleAction.IsChecked = true;
                    break;
                case Actions.StandBy:
                    rdoStandBy_IdleAction.IsChecked = true;
                    break;
                case Actions.LockComputer:
                    rdoLockComputer_IdleAction.IsChecked = true;
                    break;
            }

            //attach event handlers
            rdoShutDownComputer_IdleAction.Click += RadioButton_Click;
            rdoLockComputer_IdleAction.Click += RadioButton_Click;
            rdoStandBy_IdleAction.Click += RadioButton_Click;
            rdoLogOffUser_IdleAction.Click += RadioButton_Click;

            chkForceWindowsClosed_IdleAction.IsChecked = SettingsManager.ForceCloseWindows_IdleAction;
            chkForceWindowsClosed_IdleAction.Click += CheckBox_Click;

            // Attached after loading, as above. timeSpanPicker1_ValueChanged stores later edits as
            // IdleTimeout.
            timeSpanPicker1.Value = SettingsManager.IdleTimeout;
            timeSpanPicker1.ValueChanged += timeSpanPicker1_ValueChanged;

            // AddHotKey's out flag is not read during loading; only the returned id matters here.
            bool result;
            
            //---Lock Computer Hotkey
            tagStruct_HotkeyCombo hkLock = SettingsManager.HotKey_LockWindows;
            // Each stored combination is registered under its set button's Name, the key
            // RemoveHotKey uses when Hotkey_Creator_HotKeySet replaces it. A non-zero id means
            // success and goes into the button's Tag for HotKey_Manager_HotkeysPressed. On 0 the
            // Tag and label stay empty, so presses are not matched to any action.
            short hkLock_id = HotKey_Manager.AddHotKey(btnSetCboLockComputer.Name, hkLock, out result);
            if (hkLock_id != 0)
            {
                btnSetCboLockComputer.Tag = hkLock_id;
                lblCboLockTheComputer.Content = hkLock.ToString();
            }

            // The checkbox follows the stored Enabled flag. The key is registered whether it is
            // enabled or not.
            chkLockComputer_HotKeys.IsChecked = hkLock.Enabled;
            // HotKeyCheckbox_Clicked persists later toggles. The same register, tag, label and
            // checkbox steps repeat for the other four keys.
            chkLockComputer_HotKeys.Click += HotKeyCheckbox_Clicked;

            //---Restart Comp Hotkey
            tagStruct_HotkeyCombo hkRestart = SettingsManager.HotKey_RestartSystem;
            short hkRestart_id = HotKey_Manager.AddHotKey(btnSetCboRestartComputer.Name, hkRestart, out result);
            if (hkRestart_id != 0)
            {
                btnSetCboRestartComputer.Tag = hkRestart_id;
                lblCboRestartComputer.Content = hkRestart.ToString();
            }

            chkRestartComputer_HotKeys.IsChecked = hkRestart.Enabled;
            chkRestartComputer_HotKeys.Click += HotKeyCheckbox_Clicked;

            //---Hibernate Hotkey
            tagStruct_HotkeyCombo hkHibernate = SettingsManager.HotKey_Hibernate;
            short hkHib_id = HotKey_Manager.AddHotKey(btnSetCboGoToHibernation.Name, hkHibernate, out result);
            if (hkHib_id != 0)
            {
                btnSetCboGoToHibernation.Tag = hkHib_id;
                lblCboGoToHibernation.Content = hkHibernate.ToString();
            }

            chkGoToHibernation_HotKeys.IsChecked = hkHibernate.Enabled;
            chkGoToHibernation_HotKeys.Click += HotKeyCheckbox_Clicked;

            //---Shutdown Hotkey
            tagStruct_HotkeyCombo hkShutdown = SettingsManager.HotKey_ShutdownSystem;
            short hkShutdown_id = HotKey_Manager.AddHotKey(btnSetCboTurnOffComputer.Name, hkShutdown, out result);
            if (hkShutdown_id != 0)
            {
                btnSetCboTurnOffComputer.Tag = hkShutdown_id;
                lblCboTurnOffComputer.Content = hkShutdown.ToString();
            }

            chkTurnOffComputer_HotKeys.IsChecked = hkShutdown.Enabled;
            chkTurnOffComputer_HotKeys.Click += HotKeyCheckbox_Clicked;
            
            //---Sleep Hotkey
            tagStruct_HotkeyCombo hkStandBy = SettingsManager.HotKey_StandBy;
            short hkStandBy_id = HotKey_Manager.AddHotKey(btnSetCboGoToStandBy.Name, hkStandBy, out result);
            if (hkStandBy_id != 0)
            {
                btnSetCboGoToStandBy.Tag = hkStandBy_id;
                lblCboGoToStandBy.Content = hkStandBy.ToString();
            }

            chkGoToStandBy_HotKeys.IsChecked = hkStandBy.Enabled;
            chkGoToStandBy_HotKeys.Click += HotKeyCheckbox_Clicked;
        }

        /// <summary>
        /// Handles the IdleTimerExpired event of the Time_Keeper.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Time_Keeper_IdleTimerExpired(object sender, EventArgs e)
        {
            // The checkbox, not the stored flag, picks the branch. When scheduling is checked, the
            // expiry runs SelectedAction, so this one event serves both the schedule and the idle
            // action.
            if (chkScheduleEnabled.IsChecked == true)
            {
                switch(SettingsManager.SelectedAction)
                {
                    case Actions.Hibernate: StationManager.Hibernate();
                        break;
                    case Actions.LockComputer: StationManager.Lock();
                        break;
                    case Actions.LogOff: StationManager.LogOff();
                        break;
                    case Actions.Restart: StationManager.Restart();
                        break;
                    case Actions.Shutdown: StationManager.Shutdown();
                        break;
                    case Actions.StandBy: StationManager.Sleep();
                        break;
                }
            }
            else
            {
                // The idle list handles only four actions; any other stored value does nothing.
                switch(SettingsManager.IdleAction)
                {
                    case Actions.LockComputer: StationManager.Lock();
                        break;
                    case Actions.LogOff: StationManager.LogOff();
                        break;
                    case Actions.Shutdown: StationManager.Shutdown();
                        break;
                    case Actions.StandBy:
                        StationManager.Sleep();
                        break;
                }
            }
        }
        
        /// <summary>
        /// Stores the enable flag under the name SettingsManager uses for that key. Registration is
        /// left untouched, and HotKey_Manager_HotkeysPressed reads the checkbox itself at press
        /// time.
        /// </summary>
        private void HotKeyCheckbox_Clicked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;

            // IsChecked.Value expects a two-state checkbox; a null state would throw
            // InvalidOperationException.
            bool chkState = chk.IsChecked.Value;

            if (chk == chkGoToStandBy_HotKeys)
            {
                SettingsManager.SetHotKeyState("StandBy", chkState);
            }
            else if (chk == chkGoToHibernation_HotKeys)
            {
                SettingsManager.SetHotKeyState("Hibernate", chkState);
            }
            else if (chk == chkLockComputer_HotKeys)
            {
                SettingsManager.SetHotKeyState("LockWindows", chkState);
            }
            else if (chk == chkRestartComputer_HotKeys)
            {
                SettingsManager.SetHotKeyState("Restart", chkState);
            }
            else if (chk == chkTurnOffComputer_HotKeys)
            {
                SettingsManager.SetHotKeyState("Shutdown", chkState);
            }
        }

        void Time_Keeper_ActionWarningTimerExpired(object sender, System.EventArgs e)
        {
            #region Notes
            
            /*  PURPOSE:
             *  
             *  Called when the application is set to perform its assigned action in N amount of seconds.
             *  This function notifies the user of that fact, and displays it on the screen.
            */

            #endregion

            string actionname = null;
            string message;

            // Maps SelectedAction to the action name shown in the toast text.
            switch (SettingsManager.SelectedAction)
            {
                case Actions.StandBy: actionname = "Stand-By";
                    break;

                case Actions.Shutdown: actionname = "Shutdown";
                    break;
                case Actions.Restart: actionname = "Restart";
                    break;
                case Actions.LogOff: actionname = "Log Off";
                    break;
                case Actions.LockComputer: actionname = "Lock Computer";
                    break;
                case Actions.Hibernate:
                    actionname = "Hibernate";
                    break;
            }
            
            //build message
            message = string.Concat("This computer is preparing to run the following action in ", SettingsManager.AlertBeforeAction_Timeout, " seconds:\r\n", actionname, " - Action");

            //show notification message
            IntPtr wndPointer = new WindowInteropHelper(this).Handle;

            // For example, a warning timeout of 30 with Shutdown gives "This computer is preparing
            // to run the following action in 30 seconds:", then a line break and "Shutdown -
            // Action".
            ToastMessage toastMessage = new ToastMessage();
            // Screen.FromHandle picks the monitor that holds most of this window, so the toast
            // appears there. The HWND comes from WindowInteropHelper because the Windows Forms
            // call needs a native handle.
            toastMessage.ShowToast(System.Windows.Forms.Screen.FromHandle(wndPointer), message);
        }

        /// <summary>
        /// Descriptor for the WindowState property, used by InitSettings to subscribe
        /// WindowStateChanged_Handler to every state change of this window.
        /// </summary>
        DependencyPropertyDescriptor dpdWindowStateChanged = DependencyPropertyDescriptor.FromProperty(Window.WindowStateProperty, typeof(MainWindow));
        /// <summary>
        /// Handles the WindowStateChanged event of the MainWindow.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void WindowStateChanged_Handler(object sender, EventArgs e)
        {
            // Acts only when the window is minimized with tray mode on; restoring is handled by
            // trayIcon_TrayLeftMouseUp. TrayIcon is used without a null check, which relies on
            // OnSourceInitialized creating it first.
            if (this.WindowState == WindowState.Minimized && SettingsManager.MinimizeToSystemTray)
            {
                this.ShowInTaskbar = false;
                TrayIcon.Visibility = Visibility.Visible;
                // A balloon tip is shown each time the window goes to the tray.
                TrayIcon.ShowBalloonTip("Auto Shutdown", "Running in the system tray.", BalloonIcon.Info);
            }
        }

        void timeSpanPicker1_ValueChanged(object sender, EventArgs e)
        {
            // Writes each picker change straight to IdleTimeout. Time_Keeper is not adjusted here.
            SettingsManager.IdleTimeout = timeSpanPicker1.Value;
        }

        /// <summary>
        /// Handles the Click event of the CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves several checkboxes, told apart by reference, and each branch
            // writes its setting at once.
            CheckBox chk = sender as CheckBox;

            if(chk == chkIdleActionEnabled)
            {
                // Stores the new state and keeps it in result. The (bool) cast expects a two-state
                // box.
                bool result = (SettingsManager.IdleAction_Enabled = (bool)chk.IsChecked);

                //disable the scheduling and switch
                if(result == true)
                {
                    // Turning idle action on switches scheduling off, in both the setting and the
                    // checkbox, so Time_Keeper_IdleTimerExpired then takes the idle branch.
                    // Turning it off changes nothing else.
                    SettingsManager.SchedulingEnabled = false;
                    chkScheduleEnabled.IsChecked = false;


                    if (Time_Keeper == null)
                    {
                        Time_Keeper = new TimeKeeper();
                    }

                    // Same remove-then-add pattern as InitSettings, so repeated clicks never stack
                    // subscriptions.
                    Time_Keeper.IdleTimerExpired -= Time_Keeper_IdleTimerExpired;
                    Time_Keeper.IdleTimerExpired += Time_Keeper_IdleTimerExpired;
                }
                              
            }
            else if (chk == chkForceWindowClosed_Action)
            {
                SettingsManager.RestartOption_ForceCloseWindows = (bool)chkForceWindowClosed_Action.IsChecked;
            }
            else if (chk == chkForceWindowsClosed_IdleAction)
            {
                SettingsManager.ForceCloseWindows_IdleAction = (bool)chkForceWindowsClosed_IdleAction.IsChecked;
            }
            else if (chk == chkScheduleEnabled)
            {
                // Mirror of the idle branch. Enabling scheduling clears idle action and leaves
                // each timer event with one subscription.
                bool result = SettingsManager.SchedulingEnabled = (bool)chkScheduleEnabled.IsChecked;
                if(result == true)
                {
                    //disable idle timer
                    SettingsManager.IdleAction_Enabled = false;
                    chkIdleActionEnabled.IsChecked = false;

                    if (Time_Keeper == null)
                    {
                        Time_Keeper = new TimeKeeper();
                    }

                    Time_Keeper.ActionWarningTimerExpired -= Time_Keeper_ActionWarningTimerExpired;
                    Time_Keeper.IdleTimerExpired -= Time_Keeper_IdleTimerExpired;
                    Time_Keeper.ActionWarningTimerExpired += Time_Keeper_ActionWarningTimerExpired;
                    Time_Keeper.IdleTimerExpired += Time_Keeper_IdleTimerExpired;
                }              
            }
            else if (chk == chkMinOnClose)
            {
                SettingsManager.MinimizeOnClose = (bool)chkMinOnClose.IsChecked;
            }
            
            //update state of minimze to systray following minimize click
            if (chk == chkMinToTray)
            {
                // This is a separate if rather than part of the chain, but only one checkbox can
                // match either way. WindowStateChanged_Handler reads this setting on the next
                // minimize.
                SettingsManager.MinimizeToSystemTray = (bool)chkMinToTray.IsChecked;
            }
        }

        /// <summary>
        /// Handles the Click event of the RadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Three groups are tested separately: action, time mode and idle action. One click
            // updates at most one setting in each group, and a button that is not checked changes
            // nothing.
            RadioButton rdo = sender as RadioButton;

            bool isChecked = (bool)rdo.IsChecked;

            if (rdo == rdoRestartComputer)
            {
                if (isChecked)
                {
                    SettingsManager.SelectedAction = Actions.Restart;
                }
            }
            else if (rdo == rdoStandBy)
            {
                if (isChecked)
                {
                    SettingsManager.SelectedAction = Actions.StandBy;
                } 
            }
            else if (rdo == rdoTurnOffComputer)
            {
                if (isChecked)
                {
                    SettingsManager.SelectedAction = Actions.Shutdown;   
                }
            }
            else if(rdo == rdoLockComputer)
            {
                if (isChecked)
                {
                    SettingsManager.SelectedAction = Actions.LockComputer;
                }
            }

            else if(rdo == rdoLogOffUser)
            {
                if (isChecked)
                {
                    SettingsManager.SelectedAction = Actions.LogOff;
                }
            }
            else if(rdo == rdoHibernate)
            {
                if(isChecked)
                {
                    SettingsManager.SelectedAction = Actions.Hibernate;
                }
            }
            // The time mode is stored in ShutdownMode, and the timer gets that mode's countdown as
            // InitSettings computes it.
            if(rdo == rdoShutdownMinutes)
            {
                if(isChecked == true)
                {
                    SettingsManager.ShutdownMode = ShutdownTimes.Timeout;
                    Time_Keeper.AdjustActionTimeout(TimeSpan.FromMinutes(SettingsManager.ShutdownInMinutes));
                }
            }
            else if(rdo == rdoShutdownDateTime)
            {
                if(isChecked)
                {
                    SettingsManager.ShutdownMode = ShutdownTimes.DateTime;
                    Time_Keeper.AdjustActionTimeout(SettingsManager.ShutdownAtTime.Subtract(DateTime.Now));
                }
            }

            // Idle-action group. Restart and Hibernate have no idle button, so they are never
            // stored from here.
            if(rdo == rdoLockComputer_IdleAction)
            {
                if(isChecked)
                {
                    SettingsManager.IdleAction = Actions.LockComputer;
                }
            }
            else if(rdo == rdoLogOffUser_IdleAction)
            {
                if(isChecked)
                {
                    SettingsManager.IdleAction = Actions.LogOff;
                }
            }
            else if(rdo == rdoShutDownComputer_IdleAction)
            {
                if(isChecked)
                {
                    SettingsManager.IdleAction = Actions.Shutdown;
                }
            }
            else if(rdo == rdoStandBy_IdleAction)
            {
                if(isChecked)
                {
                    SettingsManager.IdleAction = Actions.StandBy;
                }
            
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the lblSiteLabel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void lblSiteLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the fixed site address to Process.Start when the label is clicked.
            ProcessStartInfo info = new ProcessStartInfo("http://www.product-site.example");
            Process.Start(info);
        }
      
        private void chkStartWithWindows_Click(object sender, RoutedEventArgs e)
        {
            // Written on every click; InitSettings reads it back into the checkbox on the next
            // start.
            SettingsManager.StartWithWindows = (bool)chkStartWithWindows.IsChecked;
        }

        /// <summary>
        /// Handles the ValueChanged event of the ntxtShutdownMinutes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="AutoShutdown.Controls.NumericTextBox.ValueChangedEventArgs"/> instance containing the event data.</param>
        void ntxtShutdownMinutes_ValueChanged(object sender, NumericTextBox.ValueChangedEventArgs e)
        {
            // The value is stored immediately, and feeds the timer while the mode is Timeout.
            SettingsManager.ShutdownInMinutes = e.NewValue;
            if (SettingsManager.ShutdownMode == ShutdownTimes.Timeout) Time_Keeper.AdjustActionTimeout(TimeSpan.FromMinutes(e.NewValue));
        }

        /// <summary>
        /// Handles the Click event of the rdoShutdownMinutes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void rdoShutdownMinutes_Click(object sender, RoutedEventArgs e)
        {
            // Only stores ShutdownMode. Time_Keeper is not touched here; RadioButton_Click does
            // the timer update for this button.
            if(rdoShutdownMinutes.IsChecked == true)
            {
                SettingsManager.ShutdownMode = ShutdownTimes.Timeout;
            }
        }

        /// <summary>
        /// Handles the Click event of the rdoShutdownDateTime control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void rdoShutdownDateTime_Click(object sender, RoutedEventArgs e)
        {
            // Only stores ShutdownMode, like rdoShutdownMinutes_Click; the countdown to
            // ShutdownAtTime is set in RadioButton_Click.
            if(rdoShutdownDateTime.IsChecked == true)
            {
                SettingsManager.ShutdownMode = ShutdownTimes.DateTime;
            }
        }

        /// <summary>
        /// Handles the DateTimeChanged event of the DateTimeEditor control.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        void DateTimeEditor_DateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change in either control rebuilds the full moment in SetDateTime.
            SetDateTime();
        }

        /// <summary>
        /// Handles the TimeChanged event of the MyTimePicker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="AutoShutdown.Controls.TimePicker.TimeChangedEventArgs"/> instance containing the event data.</param>
        private void MyTimePicker_TimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
        {
            SetDateTime();
        }

        /// <summary>
        /// Joins the date from DateTimeEditor with the hour, minute and second from MyTimePicker,
        /// dropping milliseconds. A date of the 5th with a time of 21:15:30 gives the 5th at
        /// 21:15:30.
        /// </summary>
        private void SetDateTime()
        {
            // dt.Value throws InvalidOperationException if the editor holds no date.
            DateTime? dt = DateTimeEditor.DateTime;
            DateTime nt = MyTimePicker.Time;

            DateTime result = new DateTime(dt.Value.Year, dt.Value.Month, dt.Value.Day,
                nt.Hour, nt.Minute, nt.Second);

            SettingsManager.ShutdownAtTime = result;
            // The timer moves only while DateTime mode is active. In Timeout mode the new moment
            // is just stored until that mode is chosen.
            if (SettingsManager.ShutdownMode == ShutdownTimes.DateTime) Time_Keeper.AdjustActionTimeout(result.Subtract(DateTime.Now));
        }

        void ntxWarnTimeout_ValueChanged(object sender, NumericTextBox.ValueChangedEventArgs e)
        {
            // Stored only; Time_Keeper_ActionWarningTimerExpired reads it when it builds the toast
            // text.
            SettingsManager.AlertBeforeAction_Timeout = e.NewValue;
        }

        /// <summary>
        /// Opens the hot key popup next to the clicked set button and tells Hotkey_Creator which
        /// button asked. Its HotKeySet event then returns that Name as CallerID.
        /// </summary>
        private void Hotkey_SetButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            popHotKeyCreator.PlacementTarget = btn;
            if (btn != null)
            {
                Hotkey_Creator.SetCallerID(btn.Name);
                // StaysOpen false lets a click outside close the popup without setting a key.
                popHotKeyCreator.StaysOpen = false;
                popHotKeyCreator.IsOpen = true;
            }
        }

        /// <summary>
        /// Replaces the combination for the calling button. It builds the struct, removes the old
        /// registration under the same Name, registers the new one, and on success updates the
        /// label, Tag and stored setting.
        /// </summary>
        private void Hotkey_Creator_HotKeySet(object sender, HotKeyComboSetEventArgs e)
        {
            // The three modifiers are copied into the struct in the same Mod1, Mod2 and Mod3 slots
            // they arrived in.
            KeyModifiers isCtrl = e.Mod1;
            KeyModifiers isAlt = e.Mod2;
            KeyModifiers isShift = e.Mod3;
            string keyStr = e.TheKey;

            //convert the str to a Key enum value
            System.Windows.Input.Key theKey = System.Windows.Input.Key.None;
            string str;
            // For a one-character key string, this finds the Key whose lowercased enum name is
            // that single character, so "q" gives Key.Q. Names longer than one character, such as
            // D1 or F5, never match, so those keys leave theKey as Key.None.
            foreach (System.Windows.Input.Key k in Enum.GetValues(typeof(System.Windows.Input.Key)))
            {
                str = k.ToString().ToLower();

                if (str.Length == 1 && str.EndsWith(keyStr.ToLower()))
                {
                    theKey = k;
                    break;
                }
            }
            
            //try registering the hotkey. If it fails, tell the user
            tagStruct_HotkeyCombo hk = new tagStruct_HotkeyCombo()
            {
                Mod1 = isCtrl,
                Mod2 = isAlt,
                Mod3 = isShift,
                HotKey = theKey
            };

            //remove any hot key previously registered for this caller
            switch (e.CallerID)
            {
                // The old registration and its label are cleared before the new combination is
                // tried.
                case "btnSetCboLockComputer":
                    lblCboLockTheComputer.Content = null;
                    HotKey_Manager.RemoveHotKey(btnSetCboLockComputer.Name);
                    break;
                case "btnSetCboRestartComputer":
                    lblCboRestartComputer.Content = null;
                    HotKey_Manager.RemoveHotKey(btnSetCboRestartComputer.Name);
                    break;
                case "btnSetCboTurnOffComputer":
                    lblCboTurnOffComputer.Content = null;
                    HotKey_Manager.RemoveHotKey(btnSetCboTurnOffComputer.Name);
                    break;
                case "btnSetCboGoToStandBy":
                    lblCboGoToStandBy.Content = null;
                    HotKey_Manager.RemoveHotKey(btnSetCboGoToStandBy.Name);
                    break;
                case "btnSetCboGoToHibernation":
                    lblCboGoToHibernation.Content = null;
                    HotKey_Manager.RemoveHotKey(btnSetCboGoToHibernation.Name);
                    break;
            }


            //try to set the hot key. if it can't be because it has already been registered, tell the user that
            bool result;
            // Registered under CallerID, the same Name InitSettings used, so RemoveHotKey finds it
            // next time. A non-zero id means success. On 0 the out flag separates a combination
            // that is already taken from other failures.
            short pid = HotKey_Manager.AddHotKey(e.CallerID, hk, out result);
            if (pid != 0)
            {
                // The popup closes only on success, so after a failure the user can try another
                // combination straight away.
                popHotKeyCreator.IsOpen = false;

                switch (e.CallerID)
                {
                    case "btnSetCboLockComputer":
                        lblCboLockTheComputer.Content = hk.ToString();
                        btnSetCboLockComputer.Tag = pid;
                        // The new struct takes its Enabled flag from the current checkbox before
                        // it is saved, so replacing a key keeps its on or off state.
                        hk.Enabled = chkLockComputer_HotKeys.IsChecked == true;
                        SettingsManager.HotKey_LockWindows = hk;
                        break;
                    case "btnSetCboRestartComputer":
                        lblCboRestartComputer.Content = hk.ToString();
                        btnSetCboRestartComputer.Tag = pid;
                        hk.Enabled = chkRestartComputer_HotKeys.IsChecked == true;
                        SettingsManager.HotKey_RestartSystem = hk;
                        break;
                    case "btnSetCboTurnOffComputer":
                        lblCboTurnOffComputer.Content = hk.ToString();
                        btnSetCboTurnOffComputer.Tag = pid;
                        hk.Enabled = chkTurnOffComputer_HotKeys.IsChecked == true;
                        SettingsManager.HotKey_ShutdownSystem = hk;
                        break;
                    case "btnSetCboGoToStandBy":
                        lblCboGoToStandBy.Content = hk.ToString();
                        btnSetCboGoToStandBy.Tag = pid;
                        hk.Enabled = chkGoToStandBy_HotKeys.IsChecked == true;
                        SettingsManager.HotKey_StandBy = hk;
                        break;
                    case "btnSetCboGoToHibernation":
                        lblCboGoToHibernation.Content = hk.ToString();
                        btnSetCboGoToHibernation.Tag = pid;
                        hk.Enabled = chkGoToHibernation_HotKeys.IsChecked == true;
                        SettingsManager.HotKey_Hibernate = hk;
                        break;
                }
            }
            else
            {
                string message = null;
                // The out flag from AddHotKey picks which of the two failure messages is shown.
                if (result)
                {
                    message = "That hot key combination has already been registered.";
                }
                else
                {
                    message = "Failed to register that hot key combination.";
                }

                MessageBox.Show(message, "Auto Shutdown");
            }
        }

        #endregion

        #region Properties


        /// <summary>
        /// Created in OnSourceInitialized. Every registration and removal, and the final
        /// UnregisterKeys, go through this one instance.
        /// </summary>
        private HotKeyManager HotKey_Manager
        {
            get;
            set;
        }
        
        /// <summary>
        /// Created in InitSettings. The null checks in InitSettings and CheckBox_Click create one
        /// only if none exists.
        /// </summary>
        private TimeKeeper Time_Keeper
        {
            get;
            set;
        }

        /// <summary>
        /// True when the warning box holds any non-zero value; 0 means no warning.
        /// </summary>
        private bool WarningTimerEnabled
        {
            get
            {
                return !(ntxWarnTimeout.Value == 0);
            }

        }

        #endregion
    }
}
