/*
 * Reads physical controllers and drives emulated gamepads. The window has a settings mode, where a
 * 100 ms timer shows live axes, POV and buttons for editing. It also has a game mode, where a
 * background loop calls Simulator.SimInput every workerInterval milliseconds. The volatile
 * isSuspended flag selects the mode: the loop skips SimInput while it is true, and the settings
 * timer is only started in settings mode. Devices live in the joysticks array, where null means
 * none are held; GrabJoysticks builds it, ApplyConfigToConnectedDevices hands each device a copy
 * of a matching deviceInfoList entry parsed by LoadXml, and DrawGridItems then UpdateMainFormUI
 * render the selected device. ReconnectAll pauses polling, optionally copies device edits back,
 * releases everything and rebuilds in that order. Per-configuration values go to a chosen XML file
 * and app-wide options to settings.xml under local application data, with notSaved tracking
 * unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Win32;
using OverlayWrapperNS;

namespace MeldaRa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Called to let the user pick a colour: it takes the owner window handle, the starting
        /// colour as a Win32 COLORREF and the dialog title as UTF-16 bytes, and its result is read
        /// back with ColorTranslator.FromWin32.
        /// </summary>
        [DllImport("melrarenHelper.dll", SetLastError = false)]
        public static extern int GetColor(IntPtr hwnd, int color, byte[] title);
        /// <summary>
        /// Shared helper for the startup-registration entry, read in the constructor and written by
        /// Autostart_menuItem_Click.
        /// </summary>
        private static readonly ModifyRegistry myRegistry = new ModifyRegistry();
        /// <summary>
        /// One-shot timer that delays a reconnect after a connectivity menu change; a new one
        /// replaces the old on each click, and it stays null until the first such click.
        /// </summary>
        System.Windows.Threading.DispatcherTimer ReconnectFromMenu_timer = null;

        /// <summary>
        /// The window's own copies of the two LED colours. LED_ColorCycle_menuItem_Click copies
        /// them back into EmbJoystick when cycling ends, and settings.xml stores them. These
        /// defaults match the fallbacks in LoadAppSettings.
        /// </summary>
        public RgbColor LedColorRegularRGB = new RgbColor(0, 0, 255);
        public RgbColor LedColorVibrationRGB = new RgbColor(255, 0, 0);

        /// <summary>
        /// Read inside the thread-pool task of CheckForUpdates. It is set from settings.xml and
        /// toggled from the Help menu.
        /// </summary>
        bool IsCheckForUpdates = false;
        /// <summary>
        /// Base name of the current configuration without extension, offered as the default name in
        /// the save dialog; it falls back to jstStr while no file is loaded.
        /// </summary>
        string fileName = "";
        /// <summary>
        /// Device names joined with " - " by GrabJoysticks, for example "Pad - Wheel".
        /// </summary>
        string jstStr = "";
        /// <summary>
        /// Full path of the loaded configuration. Empty means no file, which NewConfig,
        /// Layers_Button_Click and CreateOverlay treat differently, and which SaveAppSettings
        /// stores as an empty Path.
        /// </summary>
        public string filePath = "";

        /// <summary>
        /// At most one overlay of each kind exists: CreateOverlay destroys both before making new
        /// ones, and DestroyOverlay nulls each after stopping it.
        /// </summary>
        OverlayWrapper overlayMapping = null;
        OverlayWrapper overlaySettings = null;

        /// <summary>
        /// Device index used by CreateOverlay for the mapping overlay. A value of -1 makes
        /// CreateOverlay skip the mapping overlay.
        /// </summary>
        private int overlayJoyIndex = 0;

        /// <summary>
        /// Milliseconds the worker sleeps between SimInput calls. The default equals the polling
        /// box value ResetConfig sets, and OnPollingRateValueChanged updates it live.
        /// </summary>
        int workerInterval = 11;
        /// <summary>
        /// First and second command-line arguments. LoadAppSettings uses them once in place of the
        /// stored Path and Mode, then empties them.
        /// </summary>
        string cmdConfig = "";
        string cmdMode = "";

        /// <summary>
        /// Runs the emulation loop. Once started it only ends through CancelAsync in
        /// Window_Closing.
        /// </summary>
        System.ComponentModel.BackgroundWorker backgroundWorker1 = null;

        /// <summary>
        /// Connected devices, indexed the same as the jst_comboBox items. It is null whenever none
        /// are held, which most methods check before indexing.
        /// </summary>
        private EmbJoystick[] joysticks = null;
        /// <summary>
        /// Configurations parsed from the loaded file. Each device's ConfigIndex points into this
        /// list, and the device works on its own copy.
        /// </summary>
        public List<MelraRenDeviceInfo> deviceInfoList = null;

        /// <summary>
        /// True in settings mode. It is volatile because the worker thread reads it on every pass
        /// while the UI thread writes it.
        /// </summary>
        private volatile bool isSuspended = false;
        /// <summary>
        /// Set by user edits and cleared by a load, a completed save or declining the save prompt.
        /// SaveOnExit reads it before New, Load and Close.
        /// </summary>
        private bool notSaved = false;

        /// <summary>
        /// Axis names reported by the selected device. SetAxis shows only these, and AddAxisToList
        /// builds the deadzone list from them.
        /// </summary>
        private List<string> axes = null;
        readonly List<string> axesToRemove = null;
        /// <summary>
        /// Set by LoadAppSettings when the stored mode is not "Mapping". OnRenderingDone consumes
        /// it after connecting.
        /// </summary>
        private bool runOnStart = false;
        /// <summary>
        /// Non-null only while the wizard dialog is open, so Settings_timer_Tick and SetAxis can
        /// feed it live input.
        /// </summary>
        Wizard wizardForm = null;
        /// <summary>
        /// 100 ms poll of live input for settings mode, created in the constructor.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer settings_timer = null;
        /// <summary>
        /// Retries the connection every 3 seconds while no devices are held.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer autoConnect_timer = null;
        /// <summary>
        /// Axis names of the selected device that DrawGridItems found mapped to the left trigger,
        /// the right trigger and the pedals. The four deadzone setters and
        /// Deadzone_comboBox_SelectionChanged treat these axes differently from sticks; an empty
        /// string means no such mapping.
        /// </summary>
        string m_leftTriggerAxis = "";
        string m_rightTriggerAxis = "";
        List<string> m_pedals = new List<string>();
        /// <summary>
        /// Main window handle. It stays zero until OnRenderingDone and is passed to each
        /// EmbJoystick and to GetColor.
        /// </summary>
        private IntPtr Handle = (IntPtr)0;
        /// <summary>
        /// Tray icon taken from the window resources; its click handlers are attached in
        /// OnRenderingDone.
        /// </summary>
        readonly H.NotifyIcon.TaskbarIcon notifyIcon;
        /// <summary>
        /// Folder last used in the file dialogs. Empty selects the Config folder under local
        /// application data.
        /// </summary>
        string openFileDialogInitialDirectory = "";

        /// <summary>
        /// Prepares fields, timers and menu state but connects nothing; settings and devices are
        /// loaded later in OnRenderingDone.
        /// </summary>
        public MainWindow()
        {
            // The instance check goes by process name through PriorProcess. A second copy gets a
            // warning and a shutdown request.
            if (PriorProcess() != null)
            {
                CustomMsgBox csmb = new CustomMsgBox(null, "MelraRen XInput Emulator is already running!", "Padforge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                csmb.ShowDialog();
                Application.Current.Shutdown();
            }

            // The display size is stored for CreateOverlay, which uses it to centre the help
            // overlay.
            this.InitializeComponent();
            OverlayWrapper.DisplaySize = Utils.GetDisplaySize();

            // App.args holds the command line: index 0 is a configuration path and index 1 a mode
            // name, where "Mapping" means settings mode.
            if (App.args.Args.Length > 0)
            {
                cmdConfig = App.args.Args[0];
            }
            if (App.args.Args.Length > 1)
            {
                cmdMode = App.args.Args[1];
            }

            // Registering to handle power mode change events
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChange;

			System.Windows.Controls.MenuItem mi = GetMenuItemByName("Autostart_menuItem");
            mi.IsChecked = myRegistry.IsRegisteredInStartup();            
            // ChangeV_From sets IsChecked to the opposite of its first argument. Passing the
            // negation therefore keeps the registry state and only adds or clears the check icon.
            ChangeV_From(!mi.IsChecked, "Autostart_menuItem");

            notifyIcon = (H.NotifyIcon.TaskbarIcon)FindResource("NotifyIcon");
            notifyIcon.ForceCreate(false);

            // The worker is not started here. ConnectAll, ReconnectAll and SwitchToGameMode start
            // it when it is idle.
            backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            backgroundWorker1.DoWork += BackgroundWorker1_DoWork;
            backgroundWorker1.WorkerSupportsCancellation = true;

            // Send priority puts each tick ahead of other queued dispatcher work. The timer is
            // only started when entering or staying in settings mode.
            settings_timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
            settings_timer.Tick += Settings_timer_Tick;
            settings_timer.Interval = new TimeSpan(0, 0, 0, 0, 100);

            // Started by LoadAppSettings, the Autoconnect menu item and power resume;
            // AutoConnect_timer_Tick stops it when Autoconnect is off.
            autoConnect_timer = new System.Windows.Threading.DispatcherTimer();
            autoConnect_timer.Tick += AutoConnect_timer_Tick;
            autoConnect_timer.Interval = new TimeSpan(0, 0, 0, 0, 3000);

            // Sets the base theme. LoadAppSettings may later replace the accent colour from
            // settings.xml.
            ApplyTheme("Red");

            OverlayWrapper.GPUManufacturer = Utils.GetGPUManufacturer();
        }

        private static System.Diagnostics.Process PriorProcess(string name = "")
        // Returns a System.Diagnostics.Process pointing to
        // a pre-existing process with the same name as the
        // current one, if any; or null if the current process
        // is unique.
        {
            // An empty name means the current process's own name. ShowHidHide passes another name
            // to find a tool that is already running.
            var curr = System.Diagnostics.Process.GetCurrentProcess();
            if (name == "")
                name = curr.ProcessName;

            // Matching on the name while skipping the own Id means the current instance is never
            // returned.
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(name))
                if (process.Id != curr.Id &&
                    process.ProcessName == name)
                    return process;
            return null;
        }
        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread and, once started, never leaves the loop except through
            // cancellation. IsBusy therefore stays true, and later start requests are skipped.
            BackgroundWorker worker = sender as BackgroundWorker;

            while (true)
            {
                // Cancellation is only seen at the top of each pass. After CancelAsync, a SimInput
                // call already under way finishes first.
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    break;
                }
                // While suspended the loop keeps sleeping instead of exiting. That is how settings
                // mode pauses emulation without restarting the worker.
                if (isSuspended == false)
                {
                    Simulator.SimInput(joysticks);
                }
                // The pass period is workerInterval plus the time SimInput takes. At the default
                // 11 ms that is at most about 90 passes a second.
                System.Threading.Thread.Sleep(workerInterval);
            }
        }

        /// <summary>
        /// Left button drags the borderless window; right button opens the tray menu. Clicks whose
        /// source is one of these controls are left to the control. DragMove needs the left
        /// button down, hence the check.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is NumericUpDown || e.Source is ComboBox || e.Source is Button)
            {
                return;
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                (this.FindResource("contextualMenu") as System.Windows.Controls.ContextMenu).IsOpen = true;
            }
        }

        /// <summary>
        /// Polls every device on each timer tick in settings mode to show live input for the
        /// selected one. ConnectAll and ReconnectAll also call it once directly with null
        /// arguments.
        /// </summary>
        private void Settings_timer_Tick(object sender, EventArgs e)
        {
            if (joysticks == null || jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            int index = jst_comboBox.SelectedIndex;
            // Every device is polled, not only the selected one, so a failure on any of them
            // starts the missing-device path. The return stops this tick from reading any further.
            for (int i = 0; i < joysticks.Length; i++)
            {
                if (joysticks[i].UpdateStatus() == false)
                {
                    OnJoystickMissing(i);
                    return;
                }
            }
            // When IsEqual is true nothing is redrawn, so the labels keep their last text until
            // the input changes.
            if (joysticks[index].IsEqual == true)
            {
                return;
            }

            // A negative POV clears the eighth label. Otherwise the POV text goes both to the
            // wizard and to that label.
            int pov = joysticks[index].GetPov();
            if (pov >= 0)
            {
                if (wizardForm != null)
                {
                    wizardForm.SetJstCtrlText(Utils.PovValueToString(pov));
                }
                axis8_label.Content = "Pov " + pov.ToString();
            }
            else
            {
                axis8_label.Content = "";
            }

            // The loop stops at GetNumOfButtons() minus 8, so the last eight reported buttons are
            // never shown. The first pressed button wins and replaces any POV text in the eighth
            // label; for example, with 20 reported buttons, buttons 0 to 11 are scanned.
            for (int i = 0; i < joysticks[index].GetNumOfButtons() - 8; i++)
            {
                if (joysticks[index].GetButtons()[i] > 0)
                {
                    if (wizardForm != null)
                    {
                        wizardForm.SetJstCtrlText("Button " + i.ToString());
                    }
                    axis8_label.Content = "Button " + i.ToString();
                    break;
                }
            }

            // Axis labels are rebuilt only in settings mode. SetAxis leaves the eighth label
            // alone, so the POV or button text set above survives.
            if (isSuspended == true)
            {
                SetAxis(index);
            }
        }

        /// <summary>
        /// Fills the first empty label among the eight, in order; a value arriving when all eight
        /// hold text is dropped. ResetAxesLabels only clears the first seven, so the eighth takes
        /// an axis only when no POV or button text sits there.
        /// </summary>
        private void SetNextLabel(string str)
        {
            if (axis1_label.Content.ToString().Length == 0)
            {
                axis1_label.Content = str;
            }
            else if (axis2_label.Content.ToString().Length == 0)
            {
                axis2_label.Content = str;
            }
            else if (axis3_label.Content.ToString().Length == 0)
            {
                axis3_label.Content = str;
            }
            else if (axis4_label.Content.ToString().Length == 0)
            {
                axis4_label.Content = str;
            }
            else if (axis5_label.Content.ToString().Length == 0)
            {
                axis5_label.Content = str;
            }
            else if (axis6_label.Content.ToString().Length == 0)
            {
                axis6_label.Content = str;
            }
            else if (axis7_label.Content.ToString().Length == 0)
            {
                axis7_label.Content = str;
            }
            else if (axis8_label.Content.ToString().Length == 0)
            {
                axis8_label.Content = str;
            }
        }

        /// <summary>
        /// Adds one "Axis &lt;name&gt;" entry per name, skipping entries already present. It
        /// selects the first entry if nothing is selected, so the deadzone boxes have an axis to
        /// show.
        /// </summary>
        private void AddAxisToList(List<string> axes)
        {
            if (axes == null)
            {
                return;
            }

            foreach (string axis in axes)
            {
                if (deadzone_comboBox.Items.Contains("Axis " + axis) == false)
                {
                    if (axesToRemove == null || axesToRemove.Contains(axis) == false)
                    {
                        deadzone_comboBox.Items.Add("Axis " + axis);
                    }
                }
            }
            if (deadzone_comboBox.Items.Count > 0 && deadzone_comboBox.SelectedIndex == -1)
            {
                deadzone_comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Needs a valid jstIndex and an axes list taken from the same device. Only names found in
        /// axes are shown, in the fixed order below, up to the free labels.
        /// </summary>
        private void SetAxis(int jstIndex)
        {
            EmbJoystick joy = joysticks[jstIndex];
            if (joy.isConnected == false)
            {
                return;
            }

            // The eighth label is kept, so the POV or button text written by Settings_timer_Tick
            // stays visible.
            ResetAxesLabels();

            Action<string, object> showAxis = (name, value) =>
            {
                if (axes.Contains(name))
                {
                    SetNextLabel(name + ": " + value.ToString());
                }
            };

            // Example: a device reporting X, Y and Rz shows "X: …" in label 1, "Y: …" in label 2
            // and "Rz: …" in label 3.
            showAxis("X", joy.X);
            showAxis("Y", joy.Y);
            showAxis("Z", joy.Z);
            showAxis("ARx", joy.ARx);
            showAxis("ARy", joy.ARy);
            showAxis("ARz", joy.ARz);
            showAxis("AX", joy.AX);
            showAxis("AY", joy.AY);
            showAxis("AZ", joy.AZ);
            showAxis("FRx", joy.FRx);
            showAxis("FRy", joy.FRy);
            showAxis("FRz", joy.FRz);
            showAxis("FX", joy.FX);
            showAxis("FY", joy.FY);
            showAxis("FZ", joy.FZ);
            showAxis("Rx", joy.Rx);
            showAxis("Ry", joy.Ry);
            showAxis("Rz", joy.Rz);
            showAxis("VRx", joy.VRx);
            showAxis("VRy", joy.VRy);
            showAxis("VRz", joy.VRz);
            showAxis("VX", joy.VX);
            showAxis("VY", joy.VY);
            showAxis("VZ", joy.VZ);
            showAxis("U", joy.U);
            showAxis("V", joy.V);
            showAxis("VU", joy.VU);
            showAxis("VV", joy.VV);
            showAxis("AU", joy.AU);
            showAxis("AV", joy.AV);
            showAxis("FU", joy.FU);
            showAxis("FV", joy.FV);

            // The wizard receives the same eight strings that GetInitialAxes reads back from the
            // labels.
            if (wizardForm != null)
            {
                wizardForm.UpdateAxes(GetInitialAxes());
            }
        }

        /// <summary>
        /// Returns the window to a blank configuration in settings mode. Each connected joystick
        /// gets a blank MelraRenDeviceInfo and deviceInfoList is emptied, so
        /// ApplyConfigToConnectedDevices has nothing to hand out until a file is loaded. filePath
        /// is cleared and fileName falls back to the joined device names.
        /// </summary>
        public void ResetConfig(bool saveSettings)
        {
            SwitchToSettingsMode();
            // 11 matches workerInterval's default. 32767 is the centre; DrawGridItems reads a
            // trigger deadzone with all four fields at 32767 as untouched.
            pollingRate_numericUpDown.CurrentValue = 11;
            from_numericUpDown.CurrentValue = 32767;
            to_numericUpDown.CurrentValue = 32767;
            Simulator.ResetDeadzones(joysticks);
            Simulator.ResetSoftener(joysticks);
            OverlayWrapper.LeftStickX = "100";
            OverlayWrapper.LeftStickY = "100";
            UpdateOverlaySettingsValues();
            deviceInfoList = new List<MelraRenDeviceInfo>();
            if (joysticks != null)
            {
                foreach (EmbJoystick joy in joysticks)
                {
                    // Each device gets a fresh blank config with no grid rows; its ConfigIndex is
                    // left as it was.
                    joy.MelrarenDeviceInfo = new MelraRenDeviceInfo(joy.DeviceName, joy.DeviceTypeName, "", joy.Index);
                }
            }
            DrawGridItems();
            UpdateMainFormUI();
            filePath = "";
            fileName = jstStr;
            status_label.Content = filePath;
            // ChangeV_From inverts its argument. These three calls leave exclusive mode checked,
            // Handle Failures checked and single-gamepad unchecked, matching the two static flags
            // set beside them.
            ChangeV_From(false, "DirectInputExclusiveMode_menuItem");
            ChangeV_From(false, "HandleFailures_menuItem");
            EmbJoystick.HandleFailures = true;
            ChangeV_From(true, "EmulateSingleGamepad_menuItem");
            Simulator.emulateSingleDevice = false;
            vibration_checkBox.IsChecked = false;
            OverlayWrapper.Vibration = "OFF";
            if (axesToRemove != null)
            {
                axesToRemove.Clear();
                AddAxisToList(axes);
            }
            OverlayWrapper.ShowJoyInfo = false;
            OverlayWrapper.ShowJoyHelp = false;
            // Rebuilt so the overlays follow the cleared flags. With ShowJoyInfo and ShowJoyHelp
            // off, only a CPU or GPU settings overlay can remain.
            CreateOverlay();
            // With true, settings.xml is rewritten now. filePath was already emptied above, so it
            // stores an empty Path and the next start does not reopen the old file.
            if (saveSettings == true)
            {
                SaveAppSettings();
            }
            // The blank configuration counts as saved.
            notSaved = false;
        }

        private void AutoConnect_timer_Tick(object sender, EventArgs e)
        {
            // When Autoconnect is unchecked the timer is stopped, but this tick still makes its
            // one attempt; power resume relies on that single attempt.
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("Autoconnect_menuItem");
            if (mi != null && mi.IsChecked == false)
            {
                autoConnect_timer.Stop();
            }
            // Reconnects only while no devices are held. Game mode starts only when the reconnect
            // succeeded and the selected device already has mapping rows.
            if (joysticks == null && ReconnectAll(true) && dataGrid.Items.Count > 0)
            {
                SwitchToGameMode();
            }
        }

        /// <summary>
        /// Initial connection, called from OnRenderingDone. Unlike ReconnectAll it releases nothing
        /// and copies no edits back, and it keeps the mode LoadAppSettings chose through
        /// isSuspended.
        /// </summary>
        private void ConnectAll()
        {
            if (GrabJoysticks())
            {
                // Configs must be attached before DrawGridItems and UpdateMainFormUI, which both
                // read MelrarenDeviceInfo.
                ApplyConfigToConnectedDevices();
                DrawGridItems();
                UpdateMainFormUI();
                EnableControlsOnConnect();

                if (isSuspended)
                {
                    settings_timer.Start();
                }
                else
                {
                    // Game mode: the mapping is read from the new devices and the labels refreshed
                    // once. Then the worker is allowed to call SimInput and is started if idle.
                    Simulator.ReadMapping(joysticks);
                    Settings_timer_Tick(null, null);
                    Suspend(false);

                    if (backgroundWorker1.IsBusy == false)
                    {
                        backgroundWorker1.RunWorkerAsync();
                    }
                }
            }
            else
            {
                DisableAllControls();
            }
        }

        /// <summary>
        /// Copies each device's live MelraRenDeviceInfo back into the deviceInfoList slot named by
        /// its ConfigIndex, so edits survive the device array being rebuilt. Devices without a slot
        /// (ConfigIndex -1) lose their edits.
        /// </summary>
        private void SaveChangesBeforeReconnect()
        {
            if (joysticks == null || deviceInfoList == null)
            {
                return;
            }

            for (int i = 0; i < joysticks.Length; i++)
            {
                if (joysticks[i].ConfigIndex >= 0 && joysticks[i].ConfigIndex < deviceInfoList.Count)
                {
                    // A copy is stored, so later edits on the device reach the list only at the
                    // next save-back.
                    deviceInfoList[joysticks[i].ConfigIndex] = new MelraRenDeviceInfo(joysticks[i].MelrarenDeviceInfo);
                }
            }
        }

        /// <summary>
        /// /return (bool) true if reconnect is successful, otherwise false
        /// </summary>
        /// <param name="isSaveChanges"></param>
        /// <returns></returns>
        private bool ReconnectAll(bool isSaveChanges)
        {
            // The mode is remembered before suspending so it can be restored after the rebuild.
            bool currentIsSuspended = isSuspended;
            // Polling stops before the devices are released. The worker skips SimInput while
            // suspended, and the settings timer is stopped outright.
            if (isSuspended == false)
            {
                Suspend(true);
            }
            else
            {
                settings_timer.Stop();
            }

            // Callers pass false when deviceInfoList was just loaded, as Load_Button_Click does,
            // so the device copies do not overwrite the fresh entries.
            if (isSaveChanges)
            {
                SaveChangesBeforeReconnect();
            }
            // Emulated devices go first, then the physical ones, leaving joysticks null;
            // GrabJoysticks recreates both.
            Simulator.DestroyAllEmulatedDevices();
		    ReleaseDirectInputDevices();

            if (GrabJoysticks())
            {
                ApplyConfigToConnectedDevices();
                DrawGridItems();
                UpdateMainFormUI();
                if (currentIsSuspended)
				{
                    settings_timer.Start();
                }
                else
				{
                    // The mapping is read from the new array before the worker may call SimInput
                    // again.
                    Simulator.ReadMapping(joysticks);
                    Suspend(false);
                    Settings_timer_Tick(null, null);
                    // Clears axis text left from settings mode; game mode does not fill these
                    // labels.
                    ResetAxesLabels();

                    if (backgroundWorker1.IsBusy == false)
                    {
                         backgroundWorker1.RunWorkerAsync();
                    }
                }
                EnableControlsOnConnect();
                return true;
            }
            else
            {
                // On failure joysticks stays null and all device controls are off;
                // AutoConnect_timer_Tick can retry later.
                DisableAllControls();
                return false;
            }
        }        

    
        public void OnJoystickMissing(int jstIndex)
        {
            // Queued with BeginInvoke, so this returns at once and the UI work runs later on the
            // dispatcher thread. Settings_timer_Tick returns right after calling it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                OnJoystickMissingUpdateUI(jstIndex);
            }));
        }

        private void OnJoystickMissingUpdateUI(int jstIndex)
        {
            // The bounds check covers the array changing size between queuing and running.
            if (joysticks != null && jstIndex < joysticks.Length)
            {
                joysticks[jstIndex].MelrarenDeviceInfo = new MelraRenDeviceInfo(joysticks[jstIndex].DeviceName, joysticks[jstIndex].DeviceTypeName, "", joysticks[jstIndex].Index);
            }
            DrawGridItems();
            UpdateMainFormUI();
            model_label.Content = Translations.GetTextById(124, "One or more joysticks are not connected!");
            ResetAxesLabels();
            jst_comboBox.Items.Clear();
            settings_timer.Stop();
            Suspend(true);
            DisableAllControls();
            Simulator.DestroyAllEmulatedDevices();
		    // ReleaseDirectInputDevices nulls joysticks, so the save-back inside
		    // ReconnectAll(true) finds nothing to copy and deviceInfoList keeps its last contents.
		    // Since isSuspended is now true, a successful reconnect lands in settings mode with
		    // the timer running.
		    ReleaseDirectInputDevices();
            ReconnectAll(true);
            // Only the flags are cleared here; open overlay windows stay until the next
            // CreateOverlay.
            OverlayWrapper.ShowJoyInfo = false;
            OverlayWrapper.ShowJoyHelp = false;
            OverlayWrapper.ShowCPU = false;
            OverlayWrapper.ShowGPU = false;
        }

        private void ApplyConfigToConnectedDevices()
        {
            // Returns before detaching anything when there is no list, so ConfigIndex values and
            // configs stay as they are.
            if (deviceInfoList == null || joysticks == null || deviceInfoList.Count == 0)
            {
                return;
            }

            // Detach all configs from devices
            for (int i = 0; i < joysticks.Length; i++)
            {
                joysticks[i].ConfigIndex = -1;
            }

            // Greedy matching: config slots are taken in file order, and each goes to the first
            // still-unassigned device whose type name matches. For example, slots [A: type T, B:
            // type T, C: type U] with devices [T, U, T] give device 0 A, device 2 B and device 1
            // C. Unmatched devices keep their current config with ConfigIndex -1, and surplus
            // slots stay unused.
            for (int i = 0; i < deviceInfoList.Count; i++)
            {
                for (int j = 0; j < joysticks.Length; j++)
                {
                    if (Utils.IsEqualTypeNames(deviceInfoList[i].GetTypeName(), joysticks[j].DeviceTypeName) && joysticks[j].ConfigIndex == -1)
                    {
                        joysticks[j].ConfigIndex = i; // Assign it
                        // Each device gets its own copy, so its edits stay on the device until
                        // SaveChangesBeforeReconnect or a save to file.
                        joysticks[j].MelrarenDeviceInfo = new MelraRenDeviceInfo(deviceInfoList[i]);
                        break;
                    }
                }
            }
        }

        private bool GrabJoysticks()
        {
            // Returns false and leaves joysticks null when no controllers are found. Otherwise it
            // rebuilds the array, combo items, name strings and emulated devices.
            var controllers = EmbJoystick.GetControllers();
            int i = 0;
            if (jst_comboBox.Items.Count > 0)
            {
                jst_comboBox.Items.Clear();
            }
            // fileName is rebuilt from device names only while no file is loaded.
            if (filePath.Length == 0)
            {
                fileName = "";
            }
            jstStr = "";
            string comment = "";
            if (controllers > 0)
            {
                joysticks = new EmbJoystick[controllers];
                for (i = 0; i < controllers; i++)
                {
                    // Handle is zero if this runs before OnRenderingDone.
                    joysticks[i] = new EmbJoystick(Handle);
                    // The exclusive-mode menu state is read here. That is why a change to it only
                    // takes effect after a reconnect.
                    string name = joysticks[i].SetDevice(GetMenuItemByName("DirectInputExclusiveMode_menuItem").IsChecked);
                    joysticks[i].InitJoystick(i);
                    // Example: devices "Pad" and "Wheel" give jstStr "Pad - Wheel", comment "0.Pad
                    // 1.Wheel" and combo items "0. Pad" and "1. Wheel".
                    if (jstStr.Length > 0)
                    {
                        jstStr = jstStr + " - ";
                        comment = comment + "   ";
                    }
                    string cleanName = Utils.CleanInvalidXmlChars(name);
                    jstStr = jstStr + cleanName;
                    comment = comment + i.ToString() + "." + cleanName;
                    jst_comboBox.Items.Add(i.ToString() + ". " + cleanName);
                }
                if (filePath.Length == 0)
                {
                    fileName = jstStr;
                }
                // Index 0 is selected whenever devices exist. EnableControlsOnConnect and
                // UpdateOverlaySettingsValues index by SelectedIndex without checking it.
                if (jst_comboBox.Items.Count > 0)
                {
                    jst_comboBox.SelectedIndex = 0;
                    axes = joysticks[jst_comboBox.SelectedIndex].GetAxesNames();
                    AddAxisToList(axes);
                }
                if (comment.Length > 0 && DesignerProperties.GetIsInDesignMode(this) == false)
                {
                    model_label.Content = comment;
                }
                // Creates one emulated device per physical device, or exactly one when
                // single-gamepad emulation is on.
                if (Simulator.emulateSingleDevice == false)
                {
                    Simulator.CreateAllEmulatedDevices(controllers);
                }
                else
                {
                    Simulator.CreateAllEmulatedDevices(1);
                }
                return true;
            }
            joysticks = null;
            return false;
        }

        /// <summary>
        /// Releases every device and sets joysticks to null, the state the rest of the window reads
        /// as "not connected".
        /// </summary>
        private void ReleaseDirectInputDevices()
        {
            if (joysticks != null)
            {
                for (int i = 0; i < joysticks.Length; i++)
                {
                    joysticks[i].ReleaseJoystick();
                }
                joysticks = null;
            }
        }

        public void On_jst_comboBox_SelectionChangeCommitted()
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            // Cleared first so only the new device's axes remain; AddAxisToList then selects the
            // first.
            deadzone_comboBox.Items.Clear();
            axes = joysticks[jst_comboBox.SelectedIndex].GetAxesNames();
            AddAxisToList(axes);
            if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo != null)
            {
                vibration_checkBox.IsChecked = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled;
                // The overlay shows ON when vibration is enabled; otherwise it shows OFF if the
                // device has force feedback, and N/A if it does not.
                if (vibration_checkBox.IsChecked == true)
                {
                    OverlayWrapper.Vibration = "ON";
                }
                else
                {
                    OverlayWrapper.Vibration = joysticks[jst_comboBox.SelectedIndex].IsForceFeedback() == true ? "OFF" : "N/A";
                }
                UpdateOverlaySettingsValues();
            }
            dataGrid.Focus();
        }

        /// <summary>
        /// Clears labels 1 to 7 only. The eighth is managed by Settings_timer_Tick for POV and
        /// button text.
        /// </summary>
        private void ResetAxesLabels()
        {
            this.axis1_label.Content = "";
            this.axis2_label.Content = "";
            this.axis3_label.Content = "";
            this.axis4_label.Content = "";
            this.axis5_label.Content = "";
            this.axis6_label.Content = "";
            this.axis7_label.Content = "";
        }

        /// <summary>
        /// Needs a valid SelectedIndex and a non-null MelrarenDeviceInfo on that device. The
        /// vibration box is only ever enabled here, never disabled. The Radial Deadzones items use
        /// the negation with ChangeV_From, so each item is checked when its setting is true.
        /// </summary>
        private void EnableControlsOnConnect()
        {
            switch_Button.IsEnabled = true;
            axesDeadzone_groupBox.IsEnabled = true;
            if (joysticks[jst_comboBox.SelectedIndex].IsForceFeedback() == true)
            {
                vibration_checkBox.IsEnabled = true;
            }
            if (vibration_checkBox.IsChecked == true)
            {
                vibr_adapter_button.IsEnabled = true;
            }
            else
            {
                vibr_adapter_button.IsEnabled = false;
            }
            // The wizard is enabled only in settings mode; SwitchToGameMode disables it again.
            if (isSuspended == true)
            {
                wizard_button.IsEnabled = true;
                switch_Image.Source = new BitmapImage(new Uri("images/switch_setting.png", UriKind.Relative));
            }
            sensitivity_button.IsEnabled = true;
            jst_comboBox.IsEnabled = true;
            GetMenuItemByName("AxesDeadzone_menuItem").IsEnabled = true;
            GetMenuItemByName("AntiDeadzone_menuItem").IsEnabled = true;
            GetMenuItemByName("SmartSticks_menuItem").IsEnabled = true;
            GetMenuItemByName("Connectivity_menuItem").IsEnabled = true;

            var d = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo;
            ChangeV_From(!d.SmartStickLeft, "LeftStick_menuItem");
            ChangeV_From(!d.SmartStickRight, "RightStick_menuItem");
        }

        private void Dz_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
            int val = 0;
            // The header text is the percentage, and "No" means zero.
            if (mi.Header.ToString() != "No")
            {
                val = Convert.ToInt32(mi.Header);
            }
            AxesTypes types;
            Select_Axes_Types(out types, false);
            // Worked example for header 10: 32767*10/100 = 3276, so sticks and pedals get from
            // 29491 and to 36043. size = 32767*10/50 = 6553, so a non-inverted trigger gets from
            // 58982 and an inverted one gets to 6553. For "No", sticks return to 32767/32767, a
            // non-inverted trigger to from 65535 and an inverted one to to 0.
            SetDeadzoneFrom(32767 - (32767 * val / 100), 32767 * val / 50, types);
            SetDeadzoneTo(32767 + (32767 * val / 100), 32767 * val / 50, types);
            notSaved = true;
            // Reloads the four boxes from the updated values.
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        private void AntiDz_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
            int val = 0;
            if (mi.Header.ToString() != "No")
            {
                val = Convert.ToInt32(mi.Header);
            }
            AxesTypes types;
            // Same arithmetic as Dz_menuItem_Click, written to anti_from and anti_to instead.
            Select_Axes_Types(out types, true);
            SetAntiDeadzoneFrom(32767 - (32767 * val / 100), 32767 * val / 50, types);
            SetAntiDeadzoneTo(32767 + (32767 * val / 100), 32767 * val / 50, types);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        /// <summary>
        /// Writes only the from field of each axis of the selected device and keeps the other
        /// three. The axis kind comes from m_leftTriggerAxis, m_rightTriggerAxis and m_pedals as
        /// set by the last DrawGridItems, so that must have run for this device. Every name in
        /// DirectInputAxes must be a key of Deadzones, because the indexer is read.
        /// </summary>
        private void SetDeadzoneFrom(int value, int size, AxesTypes types)
        {
            if(jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                // Trigger axes take 65535 - size, and only when not inverted; an inverted trigger
                // is set through SetDeadzoneTo instead.
                if (m_leftTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted == false)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(65535 - size,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (m_rightTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted == false)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(65535 - size,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (m_pedals.Contains(item))
                {
                    // Pedals take the same value as sticks, but only when the pedals type was
                    // chosen.
                    if (types.pedals == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(value,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (types.sticks == true)
                {
                    // Any axis that is neither trigger nor pedal counts as a stick, including axes
                    // the device does not report.
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(value,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                }
            }
        }

        /// <summary>
        /// Mirrors SetDeadzoneFrom for anti_from. Non-inverted triggers get 65535 - size, and
        /// pedals and sticks get value.
        /// </summary>
        private void SetAntiDeadzoneFrom(int value, int size, AxesTypes types)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (m_leftTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted == false)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      65535 - size,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (m_rightTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted == false)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      65535 - size,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (m_pedals.Contains(item))
                {
                    if (types.pedals == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      value,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (types.sticks == true)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                  value,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                }
            }
        }

        /// <summary>
        /// Writes the to field. Here the trigger branches apply only to inverted triggers and store
        /// size itself, the counterpart of SetDeadzoneFrom's non-inverted case.
        /// </summary>
        private void SetDeadzoneTo(int value, int size, AxesTypes types)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (m_leftTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      size,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (m_rightTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      size,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (m_pedals.Contains(item))
                {
                    if (types.pedals == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      value,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    }
                }
                else if (types.sticks == true)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                  value,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                }
            }
        }

        /// <summary>
        /// Writes anti_to with the same trigger rule as SetDeadzoneTo: only inverted triggers, set
        /// to size.
        /// </summary>
        private void SetAntiDeadzoneTo(int value, int size, AxesTypes types)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (m_leftTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      size);
                    }
                }
                else if (m_rightTriggerAxis == item)
                {
                    if (types.triggers == true && joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      size);
                    }
                }
                else if (m_pedals.Contains(item))
                {
                    if (types.pedals == true)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                      joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                      value);
                    }
                }
                else if (types.sticks == true)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                  value);
                }
            }
        }

        /// <summary>
        /// Copies the box value into the from field of the axis named by the selected "Axis
        /// &lt;name&gt;" entry.
        /// </summary>
        private void From_numericUpDown_TextChanged(object sender, EventArgs e)
        {
            if (deadzone_comboBox.Items.Count == 0 || deadzone_comboBox.SelectedIndex < 0 || jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + item)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(from_numericUpDown.CurrentValue,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    break;
                }
            }
            // In game mode the mapping is re-read so emulation uses the new limit at once. In
            // settings mode it is read when switching to game mode.
            if (isSuspended == false)
            {
                Simulator.ReadMapping(joysticks);
            }
            // Only typing marks the configuration unsaved; values set from code while the box has
            // no keyboard focus do not.
            if (from_numericUpDown.IsKeyboardFocusWithin == true)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Same as From_numericUpDown_TextChanged, for the to field.
        /// </summary>
        private void To_numericUpDown_TextChanged(object sender, EventArgs e)
        {
            if (deadzone_comboBox.Items.Count == 0 || deadzone_comboBox.SelectedIndex < 0 || jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + item)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                  to_numericUpDown.CurrentValue,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    break;
                }
            }
            if (isSuspended == false)
            {
                Simulator.ReadMapping(joysticks);
            }
            if (to_numericUpDown.IsKeyboardFocusWithin == true)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Sets each box's range for the selected axis's kind, then loads its four deadzone values.
        /// Several methods call it with null arguments to refresh the boxes.
        /// </summary>
        private void Deadzone_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (deadzone_comboBox.Items.Count == 0)
            {
                return;
            }

            if (jst_comboBox.SelectedIndex < 0 || deadzone_comboBox.SelectedItem == null)
            {
                return;
            }
            for (int i = 0; i < DeviceConfigData.DirectInputAxes.Length; i++)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + DeviceConfigData.DirectInputAxes[i])
                {
                    if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo == null)
                    {
                        break;
                    }

                    // All four boxes are enabled first; the trigger branches then disable the side
                    // their trigger does not use.
                    from_numericUpDown.IsEnabled = true;
                    to_numericUpDown.IsEnabled = true;
                    anti_from_numericUpDown.IsEnabled = true;
                    anti_to_numericUpDown.IsEnabled = true;

                    if (m_leftTriggerAxis == DeviceConfigData.DirectInputAxes[i])
                    {
                        // Inverted trigger: only to and anti_to are edited, over the full 0–65535
                        // range.
                        if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted == true)
                        {
                            to_numericUpDown.ChangeMinValue(0);
                            to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (0-65535)";
                            from_numericUpDown.IsEnabled = false;
                            anti_to_numericUpDown.ChangeMinValue(0);
                            anti_to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (0-65535)";
                            anti_from_numericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            // Non-inverted trigger: only from and anti_from are edited, over
                            // 0–65535.
                            from_numericUpDown.ChangeMaxValue(65535);
                            from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-65535)";
                            to_numericUpDown.IsEnabled = false;
                            anti_from_numericUpDown.ChangeMaxValue(65535);
                            anti_from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-65535)";
                            anti_to_numericUpDown.IsEnabled = false;
                        }
                    }
                    else if (m_rightTriggerAxis == DeviceConfigData.DirectInputAxes[i])
                    {
                        if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted == true)
                        {
                            to_numericUpDown.ChangeMinValue(0);
                            to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (0-65535)";
                            from_numericUpDown.IsEnabled = false;
                            anti_to_numericUpDown.ChangeMinValue(0);
                            anti_to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (0-65535)";
                            anti_from_numericUpDown.IsEnabled = false;
                        }
                        else
                        {
                            from_numericUpDown.ChangeMaxValue(65535);
                            from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-65535)";
                            to_numericUpDown.IsEnabled = false;
                            anti_from_numericUpDown.ChangeMaxValue(65535);
                            anti_from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-65535)";
                            anti_to_numericUpDown.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // Sticks and pedals: from and anti_from cover 0–32767 and to and anti_to
                        // cover 32767–65535, one on each side of the centre.
                        from_numericUpDown.ChangeMaxValue(32767);
                        to_numericUpDown.ChangeMinValue(32767);
                        from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-32767)";
                        to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (32767-65535)";
                        anti_from_numericUpDown.ChangeMaxValue(32767);
                        anti_to_numericUpDown.ChangeMinValue(32767);
                        anti_from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-32767)";
                        anti_to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (32767-65535)";
                    }

                    // The ranges above change before the values below are written.
                    Deadzone d;
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones.TryGetValue(DeviceConfigData.DirectInputAxes[i], out d);
                    anti_from_numericUpDown.CurrentValue = d.anti_from;
                    anti_to_numericUpDown.CurrentValue = d.anti_to;
                    from_numericUpDown.CurrentValue = d.from;
                    to_numericUpDown.CurrentValue = d.to;

                    break;
                }
            }
            dataGrid.Focus();
        }

        /// <summary>
        /// Shows the modal axis-type picker for the selected device, with the window dimmed to 0.4,
        /// and returns its choice. With no device selected it returns a new AxesTypes without
        /// showing anything.
        /// </summary>
        private void Select_Axes_Types(out AxesTypes types, bool isAntiDeadzone)
        {
            types = new AxesTypes();

            if (jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            SelectAxesTypes select = new SelectAxesTypes(jst_comboBox.SelectedItem.ToString(), isAntiDeadzone);
            select.Owner = this;
            this.Opacity = 0.4;
            select.ShowDialog();
            types = select.Data;
            // The configuration counts as changed once the dialog has been shown, whatever was
            // chosen.
            notSaved = true;
            this.Opacity = 1.0;
        }

        /// <summary>
        /// Same as From_numericUpDown_TextChanged, for the anti_from field.
        /// </summary>
        private void anti_from_numericUpDown_TextChanged(object sender, EventArgs e)
        {
            if (deadzone_comboBox.Items.Count == 0 || deadzone_comboBox.SelectedIndex < 0 || jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + item)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                  anti_from_numericUpDown.CurrentValue,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_to);
                    break;
                }
            }
            if (isSuspended == false)
            {
                Simulator.ReadMapping(joysticks);
            }
            if (anti_from_numericUpDown.IsKeyboardFocusWithin == true)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Same as From_numericUpDown_TextChanged, for the anti_to field.
        /// </summary>
        private void anti_to_numericUpDown_TextChanged(object sender, EventArgs e)
        {
            if (deadzone_comboBox.Items.Count == 0 || deadzone_comboBox.SelectedIndex < 0 || jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            foreach (string item in DeviceConfigData.DirectInputAxes)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + item)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].from,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].to,
                                                                                                                  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[item].anti_from,
                                                                                                                  anti_to_numericUpDown.CurrentValue);
                    break;
                }
            }
            if (isSuspended == false)
            {
                Simulator.ReadMapping(joysticks);
            }
            if (anti_to_numericUpDown.IsKeyboardFocusWithin == true)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Flips the item. GrabJoysticks reads the new state, so a delayed reconnect is scheduled
        /// rather than done at once.
        /// </summary>
        private void DirectInputExclusiveMode_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("DirectInputExclusiveMode_menuItem");
            ChangeV_From(mi.IsChecked, "DirectInputExclusiveMode_menuItem");

            notSaved = true;
            StartReconnectFromMenuTimer();
        }

        /// <summary>
        /// Takes effect through the static EmbJoystick.HandleFailures flag, so no reconnect is
        /// needed.
        /// </summary>
        private void HandleFailures_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("HandleFailures_menuItem");
            ChangeV_From(mi.IsChecked, "HandleFailures_menuItem");
            EmbJoystick.HandleFailures = mi.IsChecked;
            notSaved = true;
        }

        /// <summary>
        /// GrabJoysticks fixes the number of emulated devices, so this change also needs the
        /// delayed reconnect.
        /// </summary>
        private void EmulateSingleGamepad_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("EmulateSingleGamepad_menuItem");
            ChangeV_From(mi.IsChecked, "EmulateSingleGamepad_menuItem");
            Simulator.emulateSingleDevice = mi.IsChecked;
            notSaved = true;
            StartReconnectFromMenuTimer();
        }

        private void StartReconnectFromMenuTimer()
        {
            // A click within the second replaces the pending reconnect instead of adding one.
            if (ReconnectFromMenu_timer != null)
            {
                ReconnectFromMenu_timer.Stop();
            }
            ReconnectFromMenu_timer = new System.Windows.Threading.DispatcherTimer();
            ReconnectFromMenu_timer.Tick += new EventHandler(OnMenuItemClicked_timer_Tick);
            ReconnectFromMenu_timer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            ReconnectFromMenu_timer.Start();
        }

        /// <summary>
        /// The timer is stopped first so the reconnect runs only once; true keeps edits made on the
        /// current devices.
        /// </summary>
        private void OnMenuItemClicked_timer_Tick(object sender, EventArgs e)
        {
            ReconnectFromMenu_timer.Stop();
            ReconnectAll(true);
        }

        /// <summary>
        /// Language index 1 opens a separate page, and every other language gets the default one.
        /// </summary>
        public void ShowHelp()
        {
            if (Translations.curLangIndex != 1)
            {
                System.Diagnostics.Process.Start("https://www.padforge.example");
            }
            else
            {
                System.Diagnostics.Process.Start("https://www.padforge.example/ru.html");
            }
        }

        /// <summary>
        /// The version check runs in a thread-pool task, and the flag is read inside it. Only the
        /// prompt is marshalled back to the UI thread, and Yes passes the returned path to
        /// Process.Start.
        /// </summary>
        private void CheckForUpdates()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                if (IsCheckForUpdates == true)
                {
                    string newVersionPath = "";
                    if (Updates.GetCurrentAppVersion(ref newVersionPath) == true)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            CustomMsgBox cmb = new CustomMsgBox(null, Translations.GetTextById(423, "New version is available, download it now?"), "Padforge", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            cmb.ShowDialog();
                            if (cmb.result == MessageBoxResult.Yes)
                            {
                                System.Diagnostics.Process.Start(newVersionPath);
                            }
                        }));
                    }
                }
            });
        }

        private void CheckForUpdates_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // ChangeV_From(IsCheckForUpdates) sets the item to the opposite of the flag, so each
            // click toggles it. When turned on, the check runs at once.
            System.Windows.Controls.MenuItem mi = ChangeV_From(IsCheckForUpdates, "CheckForUpdates_menuItem");
            IsCheckForUpdates = mi.IsChecked;
            SaveAppSettings();
            CheckForUpdates();
        }

        private void Community_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.facebook.com/groups/PadforgeUsers");
        }

        private void WebSite_menuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void About_menuItem_Click(object sender, RoutedEventArgs e)
        {
            CustomMsgBox cmb = new CustomMsgBox(this, "MelraRen XInput Emulator\nVersion 2.73\nCopyright © 2014-2026\nby Sam Sample\nAll rights reserved.\nsupport@padforge.example\n", "Padforge", MessageBoxButton.OK, MessageBoxImage.Information);
            cmb.ShowDialog();
        }

        /// <summary>
        /// Restores the default positions, settings overlay at 20,20 and help overlay at 320,20,
        /// and moves open overlays at once. The values are kept by the next SaveAppSettings.
        /// </summary>
        private void ResetOverlayPositions_menuItem_Click(object sender, RoutedEventArgs e)
        {
            OverlayWrapper.OverlaySettingsLeftPos = 20;
            OverlayWrapper.OverlaySettingsTopPos = 20;
            if (overlaySettings != null)
            {
                overlaySettings.MoveOverlayWindowTo(OverlayWrapper.OverlaySettingsLeftPos, OverlayWrapper.OverlaySettingsTopPos);
            }
            
            OverlayWrapper.OverlayHelpLeftPos = 320;
            OverlayWrapper.OverlayHelpTopPos = 20;
            if (overlayMapping != null)
            {
                overlayMapping.MoveOverlayWindowTo(OverlayWrapper.OverlayHelpLeftPos, OverlayWrapper.OverlayHelpTopPos);
            }
        }

        /// <summary>
        /// Each language handler sets its index, re-applies all texts and saves the choice. The
        /// indexes, from 0 for English to 13 for Turkish, must match the ones TranslateAll uses to
        /// place the check icon.
        /// </summary>
        private void English_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 0;
            TranslateAll();
            SaveAppSettings();
        }

        private void Russian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 1;
            TranslateAll();
            SaveAppSettings();
        }

        private void German_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 2;
            TranslateAll();
            SaveAppSettings();
        }

        private void Spanish_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 3;
            TranslateAll();
            SaveAppSettings();
        }

        private void Indonesian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 4;
            TranslateAll();
            SaveAppSettings();
        }

        private void Romanian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 5;
            TranslateAll();
            SaveAppSettings();
        }

        private void Portuguese_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 6;
            TranslateAll();
            SaveAppSettings();
        }

        private void Italian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 7;
            TranslateAll();
            SaveAppSettings();
        }

        private void Polish_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 8;
            TranslateAll();
            SaveAppSettings();
        }

        private void French_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 9;
            TranslateAll();
            SaveAppSettings();
        }

        private void Japanese_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 10;
            TranslateAll();
            SaveAppSettings();
        }

        private void Korean_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 11;
            TranslateAll();
            SaveAppSettings();
        }

        private void ChineseSimplified_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 12;
            TranslateAll();
            SaveAppSettings();
        }

        private void Turkish_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = 13;
            TranslateAll();
            SaveAppSettings();
        }

        /// <summary>
        /// Subscribed to the ColorChanged events of the lighting integrations and called by
        /// RefreshLights. It re-sends the current regular colour.
        /// </summary>
        public void OnColorChanged(object sender, System.EventArgs e)
        {
            RefreshRGB();
        }

        /// <summary>
        /// Opens the picker through GetColor, starting from the current regular colour. The result
        /// goes into both the window copy and the EmbJoystick static.
        /// </summary>
        private void LED_Color_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Drawing.Color currentColor = System.Drawing.Color.FromArgb(255, LedColorRegularRGB.R, LedColorRegularRGB.G, LedColorRegularRGB.B);
            string title = Translations.GetTextById(463, "Select Regular LED Color");
            Encoding enc = new UnicodeEncoding();
            byte[] bTitle = enc.GetBytes(title);
            // ToWin32 packs red in the low byte, so pure blue (0,0,255) goes in as 0xFF0000;
            // FromWin32 unpacks the result the same way.
            System.Drawing.Color newColor = System.Drawing.ColorTranslator.FromWin32(GetColor(Handle, System.Drawing.ColorTranslator.ToWin32(currentColor), bTitle));
            LedColorRegularRGB = new RgbColor(newColor.R, newColor.G, newColor.B);
            EmbJoystick.LedColorRegularRGB = LedColorRegularRGB;
            // Pushes the new regular colour to every enabled integration.
            RefreshLights();
        }

        /// <summary>
        /// There is no RefreshLights here. RefreshRGB only sends the regular colour, so the
        /// vibration colour is used through EmbJoystick alone.
        /// </summary>
        private void LED_Vibration_Color_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Drawing.Color currentColor = System.Drawing.Color.FromArgb(255, LedColorVibrationRGB.R, LedColorVibrationRGB.G, LedColorVibrationRGB.B);
            string title = Translations.GetTextById(462, "Select LED Color while Vibration");
            Encoding enc = new UnicodeEncoding();
            byte[] bTitle = enc.GetBytes(title);
            System.Drawing.Color newColor = System.Drawing.ColorTranslator.FromWin32(GetColor(Handle, System.Drawing.ColorTranslator.ToWin32(currentColor), bTitle));
            LedColorVibrationRGB = new RgbColor(newColor.R, newColor.G, newColor.B);
            EmbJoystick.LedColorVibrationRGB = LedColorVibrationRGB;
        }

        private void LED_VibrationGain_menuItem_Click(object sender, RoutedEventArgs e)
        {
            EmbJoystick.LedVibrationGain = !EmbJoystick.LedVibrationGain;
            LED_Refresh_Menu();
        }

        private void LED_ASUS_AURA_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // LedAURA and LedMSI exclude each other: enabling one destroys the other first, and
            // RefreshRGB serves only one of them.
            Simulator.LedAURA = !Simulator.LedAURA;
            if (Simulator.LedAURA == true)
            {
                if (Simulator.LedMSI == true)
                {
                    Simulator.LedMSI = false;
                    MSI_Task.Destroy();
                }
                AURA_Task.Create();
                AURA_Task.ColorChanged += OnColorChanged;
                RefreshLights();
            }
            else
            {
                AURA_Task.Destroy();
            }
            LED_Refresh_Menu();
        }

        private void LED_MSI_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked only when enabling; any answer but Yes leaves the state
            // unchanged.
            if (Simulator.LedMSI == false)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(441, "You are going to use MSI RGB feature on your own risk! Are you sure you want to continue? "), "Padforge", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmb.ShowDialog();
                if (cmb.result != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            Simulator.LedMSI = !Simulator.LedMSI;
            if (Simulator.LedMSI == true)
            {
                if (Simulator.LedAURA == true)
                {
                    Simulator.LedAURA = false;
                    AURA_Task.Destroy();
                }
                MSI_Task.Create();
                MSI_Task.ColorChanged += OnColorChanged;
                RefreshLights();
            }
            else
            {
                MSI_Task.Destroy();
            }
            LED_Refresh_Menu();
        }

        private void LED_Logitech_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // This integration and the one below are independent of each other and of the mutually
            // exclusive pair above.
            Simulator.LedLogitech = !Simulator.LedLogitech;
            if (Simulator.LedLogitech == true)
            {
                Logitech_Task.Create();
                Logitech_Task.ColorChanged += OnColorChanged;
                RefreshLights();
            }
            else
            {
                Logitech_Task.Destroy();
            }
            LED_Refresh_Menu();
        }

        private void LED_Creative_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Simulator.LedCreative = !Simulator.LedCreative;
            if (Simulator.LedCreative == true)
            {
                Creative_Task.Create();
                Creative_Task.ColorChanged += OnColorChanged;
                RefreshLights();
            }
            else
            {
                Creative_Task.Destroy();
            }
            LED_Refresh_Menu();
        }

        /// <summary>
        /// Turning cycling off copies the window's stored colours back into EmbJoystick and pushes
        /// them out. Turning it on only changes the flag, and LED_Refresh_Menu hides both colour
        /// items.
        /// </summary>
        private void LED_ColorCycle_menuItem_Click(object sender, RoutedEventArgs e)
        {
            EmbJoystick.LedColorCycle = !EmbJoystick.LedColorCycle;
            if (EmbJoystick.LedColorCycle == false)
            {
                EmbJoystick.LedColorRegularRGB = LedColorRegularRGB;
                EmbJoystick.LedColorVibrationRGB = LedColorVibrationRGB;
                RefreshLights();
            }
            LED_Refresh_Menu();
        }

        private void RefreshLights()
        {
            OnColorChanged(null, null);
        }

        /// <summary>
        /// Sends EmbJoystick's regular colour, not the window copy, to each enabled integration.
        /// Only one of the first two can be active, hence the else-if.
        /// </summary>
        private void RefreshRGB()
        {
            if (Simulator.LedAURA == true)
            {
                AURA_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
            }
            else if (Simulator.LedMSI == true)
            {
                MSI_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
            }

            if (Simulator.LedLogitech == true)
            {
                Logitech_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
            }
            if (Simulator.LedCreative == true)
            {
                Creative_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
            }
        }

        /// <summary>
        /// Syncs every LED check mark with its flag through SetV. Both colour pickers are hidden
        /// while colour cycling is on.
        /// </summary>
        private void LED_Refresh_Menu()
        {
            var mi = GetMenuItemByName("LED_Color_menuItem");
            var viMi = GetMenuItemByName("LED_Vibration_Color_menuItem");
            SetV(Simulator.LedAURA, "LED_ASUS_AURA_menuItem");
            SetV(Simulator.LedMSI, "LED_MSI_menuItem");
            SetV(Simulator.LedLogitech, "LED_Logitech_menuItem");
            SetV(Simulator.LedCreative, "LED_Creative_menuItem");
            SetV(EmbJoystick.LedColorCycle,      "LED_ColorCycle_menuItem");
            SetV(EmbJoystick.LedVibrationGain,   "LED_VibrationGain_menuItem");
            if (EmbJoystick.LedColorCycle == true)
            {
                mi.Visibility = Visibility.Collapsed;
                viMi.Visibility = Visibility.Collapsed;
            }
            else
            {
                mi.Visibility = Visibility.Visible;
                viMi.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A minimized window is restored. Otherwise Show covers the case where Close_Button_Click
        /// hid the window to the tray.
        /// </summary>
        private void Show_menuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.Show();
            }
        }

        /// <summary>
        /// Flips the item, then registers or unregisters startup to match its new checked state.
        /// </summary>
        private void Autostart_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("Autostart_menuItem");
            ChangeV_From(mi.IsChecked, "Autostart_menuItem");
            myRegistry.RegisterInStartup(mi.IsChecked);
        }

        /// <summary>
        /// Flips the item and the timer follows its new state. The setting itself is persisted only
        /// by the next SaveAppSettings.
        /// </summary>
        private void Autoconnect_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("Autoconnect_menuItem");
            ChangeV_From(mi.IsChecked, "Autoconnect_menuItem");
            if (mi.IsChecked != true)
            {
                autoConnect_timer.Stop();
            }
            else
            {
                autoConnect_timer.Start();
            }
        }

        /// <summary>
        /// Close runs Window_Closing, which cancels when unsaved edits remain after the save
        /// prompt.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Launches the tool only from its fixed default install path, and only if no process of
        /// that name is already running.
        /// </summary>
        public void ShowHidHide()
        {
            string hidHide_path = "c:\\Program Files\\Nefarius Software Solutions\\HidHide\\x64\\HidHideClient.exe";
            if (File.Exists(hidHide_path) == true)
            {
                if (PriorProcess("HidHideClient") == null)
                {
                    System.Diagnostics.Process.Start(hidHide_path);
                }
                else
                {
                    CustomMsgBox csmb = new CustomMsgBox(null, Translations.GetTextById(444, "HidHide utility is already running"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    csmb.ShowDialog();
                }
            }
            else
            {
                CustomMsgBox csmb = new CustomMsgBox(this, Translations.GetTextById(443, "HidHide utility is not installed to its default location"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Information);
                csmb.ShowDialog();
            }
        }

        private void HidHide_menuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHidHide();
        }

        /// <summary>
        /// Picks a new accent through GetColor. FromWin32 always yields alpha 255, so the accent
        /// becomes opaque. The logo image and grid background are then rebuilt from the new
        /// brushes.
        /// </summary>
        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            var curColor = ThemesManager.GetBgBrush().Color;
            System.Drawing.Color currentColor = System.Drawing.Color.FromArgb(curColor.A, curColor.R, curColor.G, curColor.B);
            string title = Translations.GetTextById(426, "Select Accent Color");
            Encoding enc = new UnicodeEncoding();
            byte[] bTitle = enc.GetBytes(title);
            System.Drawing.Color newColor = System.Drawing.ColorTranslator.FromWin32(GetColor(Handle, System.Drawing.ColorTranslator.ToWin32(currentColor), bTitle));
            ThemesManager.Refresh(System.Windows.Media.Color.FromArgb(newColor.A, newColor.R, newColor.G, newColor.B));
            quality_Image.Source = ModifyImage.ModifyImageMethod("joy_logo.png", ThemesManager.GetBgBrush());

            dataGrid.Background = ThemesManager.GetHoverBrush();
        }

        /// <summary>
        /// Reads a configuration file into the menu states, polling rate, static flags and
        /// deviceInfoList, but hands no config to devices. Callers follow with
        /// ApplyConfigToConnectedDevices or ReconnectAll. Returns false for a file that does not
        /// exist, after a blank reset, or for any exception, which is logged and shown.
        /// </summary>
        private bool LoadXml(string path)
        {
            try
            {
                if (System.IO.File.Exists(path) == false)
                {
                    ResetConfig(true);
                    return false;
                }

                string strXmlDoc = "";
                using (System.IO.TextReader tr = new System.IO.StreamReader(path, System.Text.Encoding.UTF8))
                {
                    strXmlDoc = tr.ReadToEnd();
                }
                // An empty file skips parsing yet still counts as loaded and clears notSaved.
                if (strXmlDoc.Length > 0)
                {
                    string str = XMLmanager.GetElementByName(strXmlDoc, "NumOfDevices");
                    // Convert.ToInt32 throws on text that is not a number. That ends the load in
                    // the catch, and the values already read are kept.
                    int numOfDevices = Convert.ToInt32(str);

                    str = XMLmanager.GetElementByName(strXmlDoc, "RefreshRate");
                    pollingRate_numericUpDown.CurrentValue = Convert.ToInt32(str);

                    str = XMLmanager.GetElementByName(strXmlDoc, "ExclusiveMode");
                    // An empty ExclusiveMode leaves the item checked. Otherwise the checked state
                    // equals the stored value, because ChangeV_From inverts its argument.
                    if (str.Length <= 0)
                    {
                        ChangeV_From(false, "DirectInputExclusiveMode_menuItem");
                    }
                    else
                    {
                        ChangeV_From(!Convert.ToBoolean(str), "DirectInputExclusiveMode_menuItem"); //reverse meaning
                    }

                    // An empty HandleFailures means true.
                    str = XMLmanager.GetElementByName(strXmlDoc, "HandleFailures");
                    if (str.Length > 0)
                    {
                        ChangeV_From(!Convert.ToBoolean(str), "HandleFailures_menuItem"); //reverse meaning
                        EmbJoystick.HandleFailures = Convert.ToBoolean(str);
                    }
                    else
                    {
                        ChangeV_From(false, "HandleFailures_menuItem");
                        EmbJoystick.HandleFailures = true;
                    }

                    // An empty EmulateSingleDevice means false. The flag only changes the emulated
                    // device count at the next GrabJoysticks.
                    str = XMLmanager.GetElementByName(strXmlDoc, "EmulateSingleDevice");
                    if (str.Length > 0)
                    {
                        ChangeV_From(!Convert.ToBoolean(str), "EmulateSingleGamepad_menuItem"); //reverse meaning
                        Simulator.emulateSingleDevice = Convert.ToBoolean(str);
                    }
                    else
                    {
                        ChangeV_From(true, "EmulateSingleGamepad_menuItem");
                        Simulator.emulateSingleDevice = false;
                    }

                    // NumOfDevices is passed to the parser together with the whole document text.
                    deviceInfoList = LoadDeviceConfig.ParseConfig(strXmlDoc, numOfDevices);
                }
                notSaved = false;
                return true;
            }
            catch(Exception ex)
            {
                Utils.Error_log(ex);
                CustomMsgBox cmb = new CustomMsgBox(this, ex.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                cmb.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Writes the five global settings, then each device's config; nothing is written while no
        /// devices are held. ExclusiveMode, HandleFailures and EmulateSingleDevice store the menu
        /// checked states, which LoadXml restores with the matching inversion. notSaved is cleared
        /// only when writing completes.
        /// </summary>
        private void SaveAsXml(string path)
        {
            try
            {
                if (joysticks == null)
                {
                    return;
                }

                XMLmanager xmlOut = new XMLmanager();
                xmlOut.StartFileDoc(path, "Joystick settings and mapping", "Configuration");
                xmlOut.WriteStartElement("", "Settings", "");
                xmlOut.WriteElement("NumOfDevices", joysticks.Length.ToString());
                xmlOut.WriteElement("RefreshRate", pollingRate_numericUpDown.CurrentValue.ToString());
                xmlOut.WriteElement("ExclusiveMode", GetMenuItemByName("DirectInputExclusiveMode_menuItem").IsChecked.ToString());
                xmlOut.WriteElement("HandleFailures", GetMenuItemByName("HandleFailures_menuItem").IsChecked.ToString());
                xmlOut.WriteElement("EmulateSingleDevice", GetMenuItemByName("EmulateSingleGamepad_menuItem").IsChecked.ToString());

                // Device configurations are taken from the live devices, not from deviceInfoList.
                SaveDeviceConfig.SaveConfig(xmlOut, joysticks);

                xmlOut.WriteEndElement();
                xmlOut.EndFileDoc();
                notSaved = false;
            }
            catch (Exception err)
            {
                Utils.Error_log(err);
                CustomMsgBox cmb = new CustomMsgBox(this, err.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                cmb.ShowDialog();
            }
        }

        /// <summary>
        /// Reads settings.xml and returns true when the window should start hidden. If the file
        /// does not exist it returns false with nothing loaded, and an empty file switches to
        /// settings mode. Any exception stops reading at that element, so later settings keep their
        /// current values.
        /// </summary>
        private bool LoadAppSettings()
        {
            bool isMinimized = false;
            try
            {
                string app_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                app_path = app_path + @"\MelraRen XInput Emulator\settings.xml";
                if (System.IO.File.Exists(app_path) == false)
                {
                    return isMinimized;
                }
                string strXmlDoc = "";
                using (System.IO.TextReader tr = new System.IO.StreamReader(app_path, System.Text.Encoding.UTF8))
                {
                    strXmlDoc = tr.ReadToEnd();
                }
                if (strXmlDoc.Length > 0)
                {
                    string str = "";
                    // A command-line path takes precedence over the stored Path and is used only
                    // once.
                    if (cmdConfig.Length == 0)
                    {
                        str = XMLmanager.GetElementByName(strXmlDoc, "Path");
                        if (str.Length > 0)
                        {
                            openFileDialogInitialDirectory = System.IO.Path.GetDirectoryName(str);
                            fileName = System.IO.Path.GetFileNameWithoutExtension(str);
                            filePath = str;
                            status_label.Content = filePath;
                            // The result is not checked. A stored path whose file is gone resets
                            // to a blank configuration inside LoadXml.
                            LoadXml(str);
                        }
                        else
                        {
                            ResetConfig(false);
                        }
                    }
                    else
                    {
                        fileName = System.IO.Path.GetFileNameWithoutExtension(cmdConfig);
                        filePath = cmdConfig;
                        status_label.Content = filePath;
                        LoadXml(cmdConfig);
                        cmdConfig = "";
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "Language");
                    Translations.curLangIndex = Convert.ToInt32(str);
                    TranslateAll();
                    str = XMLmanager.GetElementByName(strXmlDoc, "StartMinimized");
                    // SaveAppSettings writes "Minimized" when the window was hidden at save time.
                    if (str == "Minimized")
                    {
                        isMinimized = true;
                    }

                    // Without a command-line mode, "Mapping" means settings mode now. Anything
                    // else sets runOnStart, which OnRenderingDone turns into game mode after
                    // ConnectAll when devices and a file exist.
                    if (cmdMode.Length == 0)
                    {
                        str = XMLmanager.GetElementByName(strXmlDoc, "Mode");
                        if (str == "Mapping")
                        {
                            Suspend(true);
                            mode_label.Content = Translations.GetTextById(169, "Setting");
                            OverlayWrapper.Mode = "OFF";
                        }
                        else
                        {
                            runOnStart = true;
                        }
                    }
                    else
                    {
                        // A command-line mode acts at once: "Mapping" suspends, and any other
                        // value calls SwitchToGameMode before devices are connected.
                        if (cmdMode == "Mapping")
                        {
                            Suspend(true);
                        }
                        else
                        {
                            SwitchToGameMode();
                        }

                        cmdMode = "";
                    }

                    str = XMLmanager.GetElementByName(strXmlDoc, "Autoconnect");
                    // "Yes" leads to ChangeV_From(false), which checks the item; the timer then
                    // follows the checked state.
                    if (str == "Yes")
                    {
                        ChangeV_From(false, "Autoconnect_menuItem"); //reverse meaning
                    }
                    else
                    {
                        ChangeV_From(true, "Autoconnect_menuItem"); //reverse meaning
                    }

                    if (GetMenuItemByName("Autoconnect_menuItem").IsChecked)
                    {
                        autoConnect_timer.Start();
                    }
                    else
                    {
                        autoConnect_timer.Stop();
                    }

                    str = XMLmanager.GetElementByName(strXmlDoc, "CheckForUpdates");
                    if (str == "Yes")
                    {
                        ChangeV_From(false, "CheckForUpdates_menuItem"); //reverse meaning
                    }
                    else
                    {
                        ChangeV_From(true, "CheckForUpdates_menuItem"); //reverse meaning
                    }
                    var mi = GetMenuItemByName("CheckForUpdates_menuItem");
                    IsCheckForUpdates = mi.IsChecked;
                    

                    str = XMLmanager.GetElementByName(strXmlDoc, "CpuInfoOverlay");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.ShowCPU = Convert.ToBoolean(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "GpuInfoOverlay");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.ShowGPU = Convert.ToBoolean(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "JoyInfoOverlay");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.ShowJoyInfo = Convert.ToBoolean(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "JoyHelpOverlay");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.ShowJoyHelp = Convert.ToBoolean(str);
                    }
                    OverlayWrapper.CpuFanIndex = XMLmanager.GetElementByName(strXmlDoc, "CpuFanIndex");
                    // An empty CpuFanIndex defaults to "1".
                    if (OverlayWrapper.CpuFanIndex == "")
                    {
                        OverlayWrapper.CpuFanIndex = "1";
                    }

                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlaySettingsLeftPos");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.OverlaySettingsLeftPos = Convert.ToInt32(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlaySettingsTopPos");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.OverlaySettingsTopPos = Convert.ToInt32(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlaySettingsOpacity");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.OverlaySettingsOpacity = Convert.ToInt32(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlayHelpLeftPos");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.OverlayHelpLeftPos = Convert.ToInt32(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlayHelpTopPos");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.OverlayHelpTopPos = Convert.ToInt32(str);
                    }
                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlayHelpOpacity");
                    if (str.Length > 0)
                    {
                        OverlayWrapper.OverlayHelpOpacity = Convert.ToInt32(str);
                    }

                    str = XMLmanager.GetElementByName(strXmlDoc, "AccentColorRGBA");
                    // Stored by SaveAppSettings as "R,G,B,A" in that order, for example
                    // "200,30,30,255". A value without exactly four parts is ignored, and a part
                    // outside 0–255 throws.
                    if (str.Length > 0)
                    {
                        var rgba = str.Split(new char[] { ',' });
                        if (rgba != null && rgba.Length == 4)
                        {
                            ThemesManager.Refresh(new System.Windows.Media.Color() { R = Convert.ToByte(rgba[0]), G = Convert.ToByte(rgba[1]), B = Convert.ToByte(rgba[2]), A = Convert.ToByte(rgba[3]) });
                            quality_Image.Source = ModifyImage.ModifyImageMethod("joy_logo.png", ThemesManager.GetBgBrush());
                            dataGrid.Background = ThemesManager.GetHoverBrush();
                        }
                    }

                    str = XMLmanager.GetElementByName(strXmlDoc, "ColorRegularLED");
                    // Empty entries fall back to blue for the regular LED and red for vibration,
                    // the same as the field defaults.
                    LedColorRegularRGB = str.Length > 0 ? new RgbColor(str) : new RgbColor(0, 0, 255);
                    EmbJoystick.LedColorRegularRGB = LedColorRegularRGB;

                    str = XMLmanager.GetElementByName(strXmlDoc, "ColorVibrationLED");
                    LedColorVibrationRGB = str.Length > 0 ? new RgbColor(str) : new RgbColor(255, 0, 0);
                    EmbJoystick.LedColorVibrationRGB = LedColorVibrationRGB;

                    str = XMLmanager.GetElementByName(strXmlDoc, "VibrationGainLED");
                    // LED flags that are absent mean off.
                    EmbJoystick.LedVibrationGain = str.Length > 0 ? Convert.ToBoolean(str) : false;

                    str = XMLmanager.GetElementByName(strXmlDoc, "ColorCycleLED");
                    EmbJoystick.LedColorCycle = str.Length > 0 ? Convert.ToBoolean(str) : false;

                    str = XMLmanager.GetElementByName(strXmlDoc, "AURA_LED");
                    Simulator.LedAURA = str.Length > 0 ? Convert.ToBoolean(str) : false;

                    str = XMLmanager.GetElementByName(strXmlDoc, "MSI_LED");
                    Simulator.LedMSI = str.Length > 0 ? Convert.ToBoolean(str) : false;

                    str = XMLmanager.GetElementByName(strXmlDoc, "Logitech_LED");
                    Simulator.LedLogitech = str.Length > 0 ? Convert.ToBoolean(str) : false;

                    str = XMLmanager.GetElementByName(strXmlDoc, "Creative_LED");
                    Simulator.LedCreative = str.Length > 0 ? Convert.ToBoolean(str) : false;
                    str = XMLmanager.GetElementByName(strXmlDoc, "Creative_IsLedOrderingReversed");
                    Simulator.CreativeIsLedOrderingReversed = str.Length > 0 ? Convert.ToBoolean(str) : false;
                    str = XMLmanager.GetElementByName(strXmlDoc, "Creative_AE5_External_LED_Lamps");
                    if (str.Length > 0)
                    {
                        Simulator.CreativeAE5LampsNum = Convert.ToInt32(str);
                    }
                    // Menu check marks follow the flags just read. OnRenderingDone creates the
                    // integrations themselves afterwards.
                    LED_Refresh_Menu();

                    str = XMLmanager.GetElementByName(strXmlDoc, "OverlayTextColor");
                    // Overlay text defaults to white.
                    Overlay.TextColorRGB = str.Length > 0 ? new RgbColor(str) : new RgbColor(255, 255, 255);
                }
                else
                {
                    // An empty settings file leaves the app in settings mode.
                    Suspend(true);
                }
            }
            catch(Exception ex)
            {
                Utils.Error_log(ex);
                CustomMsgBox cmb = new CustomMsgBox(this, ex.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                cmb.ShowDialog();
            }
            return isMinimized;
        }

        /// <summary>
        /// Rewrites settings.xml in full from the current state, creating the folder when needed;
        /// LoadAppSettings reads it back element by element. Errors are logged and shown, not
        /// thrown.
        /// </summary>
        public void SaveAppSettings()
        {
            try
            {
                string app_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                app_path = app_path + @"\MelraRen XInput Emulator";
                if (System.IO.Directory.Exists(app_path) == false)
                {
                    System.IO.Directory.CreateDirectory(app_path);
                }
                app_path = app_path + @"\settings.xml";
                XMLmanager xmlOut = new XMLmanager();
                xmlOut.StartFileDoc(app_path, "Application settings", "Settings");
                xmlOut.WriteStartElement("", "MainSettings", "");
                // An empty filePath stores an empty Path, which LoadAppSettings treats as no file
                // and answers with a blank configuration.
                xmlOut.WriteElement("Path", filePath);
                xmlOut.WriteElement("Language", Translations.curLangIndex.ToString());
                if (isSuspended == true)
                {
                    xmlOut.WriteElement("Mode", "Mapping");
                }
                else
                {
                    xmlOut.WriteElement("Mode", "Work");
                }
                // If saved while hidden to the tray, the window starts hidden next time.
                if (Visibility == Visibility.Visible)
                {
                    xmlOut.WriteElement("StartMinimized", "Normal");
                }
                else
                {
                    xmlOut.WriteElement("StartMinimized", "Minimized");
                }
                if (GetMenuItemByName("Autoconnect_menuItem").IsChecked == true)
                {
                    xmlOut.WriteElement("Autoconnect", "Yes");
                }
                else
                {
                    xmlOut.WriteElement("Autoconnect", "No");
                }
                xmlOut.WriteElement("Usage", EmbJoystick.UsbHidUsages);

                if (IsCheckForUpdates == true)
                {
                    xmlOut.WriteElement("CheckForUpdates", "Yes");
                }
                else
                {
                    xmlOut.WriteElement("CheckForUpdates", "No");
                }
                xmlOut.WriteElement("CpuInfoOverlay", OverlayWrapper.ShowCPU.ToString());
                xmlOut.WriteElement("GpuInfoOverlay", OverlayWrapper.ShowGPU.ToString());
                xmlOut.WriteElement("JoyInfoOverlay", OverlayWrapper.ShowJoyInfo.ToString());
                xmlOut.WriteElement("JoyHelpOverlay", OverlayWrapper.ShowJoyHelp.ToString());
                xmlOut.WriteElement("CpuFanIndex", OverlayWrapper.CpuFanIndex);
                xmlOut.WriteElement("OverlaySettingsLeftPos", OverlayWrapper.OverlaySettingsLeftPos.ToString());
                xmlOut.WriteElement("OverlaySettingsTopPos", OverlayWrapper.OverlaySettingsTopPos.ToString());
                xmlOut.WriteElement("OverlaySettingsOpacity", OverlayWrapper.OverlaySettingsOpacity.ToString());
                xmlOut.WriteElement("OverlayHelpLeftPos", OverlayWrapper.OverlayHelpLeftPos.ToString());
                xmlOut.WriteElement("OverlayHelpTopPos", OverlayWrapper.OverlayHelpTopPos.ToString());
                xmlOut.WriteElement("OverlayHelpOpacity", OverlayWrapper.OverlayHelpOpacity.ToString());
                xmlOut.WriteElement("OverlayTextColor", Overlay.TextColorRGB.AsString());
                var color = ThemesManager.GetBgBrush();
                // The R,G,B,A order matches the parser in LoadAppSettings.
                xmlOut.WriteElement("AccentColorRGBA", color.Color.R.ToString() + "," + color.Color.G.ToString() + "," + color.Color.B.ToString() + ","+ color.Color.A.ToString());
                xmlOut.WriteElement("ColorRegularLED", LedColorRegularRGB.AsString());
                xmlOut.WriteElement("ColorVibrationLED", LedColorVibrationRGB.AsString());
                xmlOut.WriteElement("VibrationGainLED", EmbJoystick.LedVibrationGain.ToString());
                xmlOut.WriteElement("ColorCycleLED", EmbJoystick.LedColorCycle.ToString());
                xmlOut.WriteElement("AURA_LED", Simulator.LedAURA.ToString());
                xmlOut.WriteElement("MSI_LED", Simulator.LedMSI.ToString());
                xmlOut.WriteElement("Logitech_LED", Simulator.LedLogitech.ToString());
                xmlOut.WriteElement("Creative_LED", Simulator.LedCreative.ToString());
                xmlOut.WriteElement("Creative_IsLedOrderingReversed", Simulator.CreativeIsLedOrderingReversed.ToString());
                xmlOut.WriteElement("Creative_AE5_External_LED_Lamps", Simulator.CreativeAE5LampsNum.ToString());
                xmlOut.WriteEndElement();
                xmlOut.EndFileDoc();
            }
            catch (Exception err)
            {
                Utils.Error_log(err);
                CustomMsgBox cmb = new CustomMsgBox(this, err.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                cmb.ShowDialog();
            }
        }

        /// <summary>
        /// Lets the worker run SimInput, stops settings polling, reads the current mapping and
        /// locks the editing buttons. The worker is started only once; later calls only clear the
        /// suspension.
        /// </summary>
        public void SwitchToGameMode()
        {
            Suspend(false);
            settings_timer.Stop();
            mode_label.Content = Translations.GetTextById(128, "Playing");
            OverlayWrapper.Mode = "ON";
            Simulator.ReadMapping(joysticks);
            ResetAxesLabels();
            remove_Image.IsEnabled = false;
            wizard_button.IsEnabled = false;
            remove_Button.IsEnabled = false;

            if (backgroundWorker1.IsBusy == false)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Pauses emulation. When an overlay step from ToggleOverlay is active, it resets
        /// VisibleOverlay to 0 and rebuilds the overlays. Live polling and the editing buttons need
        /// devices, and the remove image needs rows in the grid.
        /// </summary>
        public void SwitchToSettingsMode()
        {
            Suspend(true);
            mode_label.Content = Translations.GetTextById(169, "Setting");
            OverlayWrapper.Mode = "OFF";

            if (OverlayWrapper.VisibleOverlay != 0)
            {
                OverlayWrapper.VisibleOverlay = 0;
                CreateOverlay();
            }
            if (joysticks != null)
            {
                settings_timer.Start();
                wizard_button.IsEnabled = true;
                remove_Button.IsEnabled = true; 
            }
            remove_Image.IsEnabled = dataGrid.Items.Count == 0 ? false : true;
        }

        /// <summary>
        /// Re-applies every visible text in the current language. The foreach loops cast each
        /// context-menu entry they walk to MenuItem, so an entry of any other type would throw
        /// InvalidCastException.
        /// </summary>
        public void TranslateAll()
        {
            System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)this.TryFindResource("contextualMenu");

            // One MyTooltips object is shared as the DataContext of the items whose tooltips are
            // filled in below.
            var myTooltips = new MyTooltips();
            foreach (System.Windows.Controls.MenuItem mi in cm.Items)
            {
                if (mi.Name == "Show_menuItem")
                {
                       mi.Header = Translations.GetTextById(171, "Show");
                       mi.DataContext = myTooltips;
                       myTooltips.Show_menuItem_Text =                             Translations.GetTextById(153, "Restores main window");
                }
                else if (mi.Name == "Language_menuItem")
                {
                    mi.Header = Translations.GetTextById(101, "Language");
                    // The check icon marks the entry whose index equals curLangIndex; the indexes
                    // match the language click handlers.
                    foreach (System.Windows.Controls.MenuItem subItem in mi.Items)
                    {
                        if (subItem.Name == "English_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 0 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Russian_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 1 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "German_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 2 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Spanish_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 3 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Indonesian_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 4 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Romanian_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 5 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Portuguese_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 6 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Italian_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 7 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Polish_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 8 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "French_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 9 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Japanese_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 10 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Korean_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 11 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "ChineseSimplified_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 12 ? "images/chk.png" : null;
                        }
                        else if (subItem.Name == "Turkish_menuItem")
                        {
                            subItem.Icon = Translations.curLangIndex == 13 ? "images/chk.png" : null;
                        }
                    }
                }
                else if (mi.Name == "AxesDeadzone_menuItem")
                {
                    mi.Header = Translations.GetTextById(453, "Deadzones (%)");
                }
                else if (mi.Name == "AntiDeadzone_menuItem")
                {
                        mi.Header = Translations.GetTextById(454, "Anti-Deadzones (%)");
                }
                else if (mi.Name =="Autostart_menuItem")
                {
                        mi.Header = Translations.GetTextById(17, "Autostart");
                        mi.DataContext = myTooltips;
                        myTooltips.Autostart_menuItem_Text =                        Translations.GetTextById(102, "Launch automatically on system startup");
                }
                else if (mi.Name == "Autoconnect_menuItem")
                {
                        mi.Header = Translations.GetTextById(15, "Autoconnect");
                        mi.DataContext = myTooltips;
                        myTooltips.Autoconnect_menuItem_Text =                      Translations.GetTextById(16, "Automatically connects first gaming controller to\nemulator when you connect it to USB-port");
                }
                else if (mi.Name == "SmartSticks_menuItem")
                {
                    mi.Header = Translations.GetTextById(466, "Radial Deadzones");
                    foreach (System.Windows.Controls.MenuItem subItem in mi.Items)
                    {
                        if (subItem.Name == "LeftStick_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(346, "Left Stick");
                        }
                        else if (subItem.Name == "RightStick_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(347, "Right Stick");
                        }
                    }
                }
                else if (mi.Name == "Connectivity_menuItem")
                {
                    mi.Header = Translations.GetTextById(259, "Connectivity");
                    foreach (System.Windows.Controls.MenuItem subItem in mi.Items)
                    {
                        if (subItem.Name == "DirectInputExclusiveMode_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(408, "DirectInput Exclusive Mode");
                            mi.DataContext = myTooltips;
                            myTooltips.DirectInputExclusiveMode_menuItem_Text = Translations.GetTextById(402, "Connection mode of DirectInput");
                        }
                        else if (subItem.Name == "HandleFailures_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(261, "Handle Failures");
                            mi.DataContext = myTooltips;
                            myTooltips.HandleFailures_menuItem_Text = Translations.GetTextById(403, "Try to grab device after it was grabbed by the game");
                        }
                        else if (subItem.Name == "EmulateSingleGamepad_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(353, "Emulate Single Gamepad");
                            mi.DataContext = myTooltips;
                            myTooltips.EmulateSingleGamepad_menuItem_Text =             Translations.GetTextById(404, "Use it for VR Rings");
                        }
                    }
                }
                else if (mi.Name == "LED_menuItem")
				{
                    mi.Header = "LED";
					foreach (System.Windows.Controls.MenuItem subItem in mi.Items)
                    {
                        if (subItem.Name == "LED_Color_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(435, "Regular Color");
                        }
                        else if (subItem.Name == "LED_Vibration_Color_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(436, "Vibration Color");
                        }
						else if (subItem.Name == "LED_VibrationGain_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(437, "Blink on Vibration");
                        }
                        else if (subItem.Name == "LED_ColorCycle_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(440, "Color Cycle");
                        }
                        else if (subItem.Name == "Integrations_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(465, "Integrations");
                        }
                    }
				}
                else if (mi.Name == "Theme_menuItem")
				{
                    mi.Header = Translations.GetTextById(425, "Theme");
                }
                else if (mi.Name == "Help_menuItem")
                {
                    mi.Header = Translations.GetTextById(89, "Help");
                    foreach (System.Windows.Controls.MenuItem subItem in mi.Items)
                    {
                        if (subItem.Name == "CheckForUpdates_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(421, "Check for Updates");
                        }
                        else if (subItem.Name == "ResetOverlayPositions_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(467, "Reset Overlay Positions");
                        }
                        else if (subItem.Name == "Community_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(298, "Community");
                        }
                        else if (subItem.Name == "WebSite_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(206, "Web-Site");
                        }
                        else if (subItem.Name == "Donate_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(305, "Donate");
                        }
                        else if (subItem.Name == "About_menuItem")
                        {
                            subItem.Header = Translations.GetTextById(4, "About");
                        }
                    }
                }
                else if (mi.Name == "HidHide_menuItem")
                {
                    mi.DataContext = myTooltips;
                    myTooltips.HidHide_menuItem_Text = Translations.GetTextById(442, "HidHide utility hides your physical \ndevices from other software");
                }
                else if (mi.Name == "Exit_menuItem")
                {
                        mi.Header = Translations.GetTextById(78, "Exit");
                }
            }
            wizard_button.Content = Translations.GetTextById(14, "Assignment Wizard");
            vibr_adapter_button.Content = Translations.GetTextById(200, "Vibration Converter");
            assignedControls_groupBox_text.Text = Translations.GetTextById(13, "Assigned Controls");
            axesDeadzone_groupBox_text.Text = Translations.GetTextById(18, "Axes Deadzone");
            if (isSuspended == true)
            {
                mode_label.Content = Translations.GetTextById(169, "Setting");
            }
            else
            {
                mode_label.Content = Translations.GetTextById(128, "Playing");
            }
            axis_label.Content = Translations.GetTextById(250, "Axis");
            from_label.Content = Translations.GetTextById(82, "From:");
            anti_from_label.Content = Translations.GetTextById(457, "Anti - From:");
            to_label.Content = Translations.GetTextById(186, "To:");
            anti_to_label.Content = Translations.GetTextById(458, "Anti - To:");
            pollingRate_label.Content = Translations.GetTextById(130, "Polling rate (ms)");
            Xbox_Gamepad_Label.Content = Translations.GetTextById(247, "Xbox Gamepad");
            dataGrid.Columns[0].Header = Xbox_Gamepad_Label.Content;
            Joystick_Label.Content = Translations.GetTextById(96, "Joystick");
            dataGrid.Columns[1].Header = Joystick_Label.Content;
            Comment_Label.Content = Translations.GetTextById(248, "Comment");
            dataGrid.Columns[2].Header = Comment_Label.Content;
            vibration_checkBox.Content = Translations.GetTextById(366, "Vibration");
            sensitivity_button.Content = Translations.GetTextById(449, "Sensitivity");
            emulation_groupBox_text.Text = Translations.GetTextById(448, "Emulation");
            // With devices connected, model_label keeps the device list written by GrabJoysticks.
            if (joysticks == null)
            {
                model_label.Content = Translations.GetTextById(124, "Joysticks are not connected!");
            }
            load_Image.ToolTip = Translations.GetTextById(107, "Load configuration file.");
            save_Image.ToolTip = Translations.GetTextById(157, "Save as configuration file.");
            // Deadzone_comboBox_SelectionChanged sets a range suffix such as " (0-32767)"; it is
            // kept and only the text before it is translated. This needs the existing tooltip to
            // contain " (".
            if (from_numericUpDown.ToolTip == null)
            {
                from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-32767)";
            }
            else
            {
                string temp = from_numericUpDown.ToolTip.ToString().Substring(from_numericUpDown.ToolTip.ToString().IndexOf(" ("));
                from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + temp;
            }
            // The anti boxes share the tooltips of their plain counterparts.
            anti_from_numericUpDown.ToolTip = from_numericUpDown.ToolTip;
            if (to_numericUpDown.ToolTip == null)
            {
                to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (32767-65535)";
            }
            else
            {
                string temp = to_numericUpDown.ToolTip.ToString().Substring(to_numericUpDown.ToolTip.ToString().IndexOf(" ("));
                to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + temp;
            }
            anti_to_numericUpDown.ToolTip = to_numericUpDown.ToolTip;
            pollingRate_numericUpDown.ToolTip = Translations.GetTextById(131, "Polling rate of joystick in milliseconds.");
            refresh_Button.ToolTip = Translations.GetTextById(49, "Connect joystick");
            new_Image.ToolTip = Translations.GetTextById(52, "Create new configuration file.");
            minimize_Button.ToolTip = Translations.GetTextById(110, "Minimize window");
            close_Button.ToolTip = Translations.GetTextById(90, "Hide to Tray");
            remove_Button.ToolTip = Translations.GetTextById(151, "Remove Selected Assignments");
            jst_comboBox.ToolTip = Translations.GetTextById(163, "Select Device");
            vibration_checkBox.ToolTip = Translations.GetTextById(367, "Switch vibration ON or OFF");
            vibr_adapter_button.ToolTip = Translations.GetTextById(398, "Converts Xinput vibration from the game \nto DirectInput one for your joystick");
            wizard_button.ToolTip = Translations.GetTextById(399, "Create and Edit your configurations using this Wizard");
            status_label.ToolTip = Translations.GetTextById(406, "Open Folder");
            layers_Button.ToolTip = Translations.GetTextById(427, "Overlay");
        }

        private void New_Button_Click(object sender, RoutedEventArgs e)
        {
            NewConfig();
        }

        /// <summary>
        /// With a file loaded, the user confirms first. SaveOnExit returns false when nothing is
        /// pending, the user declined to save, or the save succeeded, and only then is the window
        /// reset. A confirmed reset always ends in settings mode.
        /// </summary>
        private void NewConfig()
        {
            if (filePath.Length > 0)
            {
                CustomMsgBox cmsg = new CustomMsgBox(this, Translations.GetTextById(29, "Cancel current configuration?"), "Padforge", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmsg.ShowDialog();

                if (cmsg.result == MessageBoxResult.Yes)
                {
                    if (SaveOnExit() == false)
                    {
                        ResetConfig(true);
                        openFileDialogInitialDirectory = "";
                        Simulator.ReadMapping(joysticks);
                    }
                    Suspend(true);
                }
            }
            else
            {
                // With no file loaded, the reset happens at once and unsaved edits are dropped
                // without asking.
                ResetConfig(true);
                Simulator.ReadMapping(joysticks);
                Suspend(true);
            }
        }

        /// <summary>
        /// SaveOnExit returns true when unsaved edits remain because the save dialog was cancelled,
        /// and that stops the load.
        /// </summary>
        private void Load_Button_Click(object sender, RoutedEventArgs e)
        {
            if (SaveOnExit() == true)
            {
                return;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.DefaultExt = ".xml"; // Required file extension 
            // The FileName set here is cleared again below, so the dialog opens without a
            // suggested name.
            openFileDialog.FileName = fileName + ".xml"; // Default file name
            openFileDialog.Filter = "XML documents (.xml)|*.xml";
            // Falls back to the Config folder under local application data.
            openFileDialog.InitialDirectory = openFileDialogInitialDirectory == "" ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\MelraRen XInput Emulator\Config\" : openFileDialogInitialDirectory;
            openFileDialog.FileName = "";
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                    openFileDialogInitialDirectory = openFileDialog.InitialDirectory;
                    // ResetConfig(true) blanks every device and stores an empty Path before
                    // LoadXml fills deviceInfoList. SaveAppSettings below writes the new Path.
                    ResetConfig(true);
                    if (LoadXml(openFileDialog.FileName) == true)
                    {
                        if (axesToRemove != null)
                        {
                            foreach (string temp in axesToRemove)
                            {
                                deadzone_comboBox.Items.Remove("Axis " + temp);
                            }
                        }
                        if (deadzone_comboBox.Items.Count > 0)
                        {
                            deadzone_comboBox.SelectedIndex = 0;
                            Deadzone_comboBox_SelectionChanged(null, null);
                        }
                        fileName = System.IO.Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                        filePath = openFileDialog.FileName;
                        status_label.Content = filePath;
                        // false skips the save-back, so the blank device copies from ResetConfig
                        // do not overwrite the entries just loaded. The reconnect is what hands
                        // those entries to the devices.
                        ReconnectAll(false);
                        SaveAppSettings();
                        if (isSuspended == false)
                        {
                            Simulator.ReadMapping(joysticks);
                        }
                    }
                }
                catch (Exception err)
                {
                    Utils.Error_log(err);
                    CustomMsgBox cmb = new CustomMsgBox(this, err.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                    cmb.ShowDialog();
                }
            }
        }

        /// <summary>
        /// SaveOnExit and the wizard also call this with null arguments. A cancelled dialog leaves
        /// notSaved set, which SaveOnExit reports back to its caller.
        /// </summary>
        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            if (joysticks == null)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(30, "Cannot save configuration, no devices connected!"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                cmb.ShowDialog();
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.DefaultExt = ".xml"; // Required file extension 
            saveFileDialog.FileName = fileName + ".xml"; // Default file name
            saveFileDialog.Filter = "XML documents (.xml)|*.xml";
            saveFileDialog.InitialDirectory = openFileDialogInitialDirectory == "" ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\MelraRen XInput Emulator\Config\" : openFileDialogInitialDirectory;
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Saving your XML file here
                    saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    openFileDialogInitialDirectory = saveFileDialog.InitialDirectory;
                    SaveAsXml(saveFileDialog.FileName);
                    fileName = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    filePath = saveFileDialog.FileName;
                    status_label.Content = filePath;
                    SaveAppSettings();
                    // Reloads the file just written only when called from a control other than a
                    // Button; the null calls and the save button skip this.
                    if (sender != null && sender.GetType().FullName != "System.Windows.Controls.Button")
                    {
                        LoadXml(filePath);
                    }
                }
                catch (Exception err)
                {
                    Utils.Error_log(err);
                    CustomMsgBox cmb = new CustomMsgBox(this, err.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                    cmb.ShowDialog();
                }

            }

        }

        /// <summary>
        /// The selection is copied to a list first. Rows are removed from the selected device's
        /// config, and the grid is rebuilt from it; in game mode the mapping is re-read at once.
        /// </summary>
        private void Remove_Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in dataGrid.SelectedItems.Cast<GridItem>().ToList())
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.GridItems.Remove(item);
                notSaved = true;
            }
            DrawGridItems();
            UpdateMainFormUI();
            if (isSuspended == false)
            {
                Simulator.ReadMapping(joysticks);
            }
        }

        /// <summary>
        /// The device overlays are turned off when there are no devices or no loaded file, and the
        /// dialog is told they are unavailable.
        /// </summary>
        private void Layers_Button_Click(object sender, RoutedEventArgs e)
        {
            if (joysticks == null || filePath == "")
            {
                OverlayWrapper.ShowJoyInfo = false;
                OverlayWrapper.ShowJoyHelp = false;
            }
            MelraRenDeviceInfo devInfo = null;
            if (joysticks != null)
            {
                devInfo = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo;
            }
            Overlay overlay = new Overlay(joysticks != null && filePath != "", devInfo, openFileDialogInitialDirectory);
            overlay.Owner = this;
            // The dialog exchanges state as six "_"-separated fields: CPU, GPU, joystick info,
            // joystick help, settings opacity and help opacity, for example
            // "True_False_False_False_80_90". The returned string must keep all six.
            overlay.Data = OverlayWrapper.ShowCPU.ToString() + "_" +
                           OverlayWrapper.ShowGPU.ToString() + "_" +
                           OverlayWrapper.ShowJoyInfo.ToString() + "_" +
                           OverlayWrapper.ShowJoyHelp.ToString() + "_" +
                           OverlayWrapper.OverlaySettingsOpacity.ToString() + "_" +
                           OverlayWrapper.OverlayHelpOpacity.ToString();
            this.Opacity = 0.4;
            // Taken before the dialog so the drag hint below appears only when overlays go from
            // none to some.
            bool isAnyOverlayVisible = OverlayWrapper.ShowCPU ||
                                       OverlayWrapper.ShowGPU ||
                                       OverlayWrapper.ShowJoyInfo ||
                                       OverlayWrapper.ShowJoyHelp;
            overlay.ShowDialog();
            notSaved |= overlay.IsChanged;

            string[] entry = overlay.Data.Split(new char[] { '_' });
            if (entry.Length != 0)
            {
                OverlayWrapper.ShowCPU = Convert.ToBoolean(entry[0]);
                OverlayWrapper.ShowGPU = Convert.ToBoolean(entry[1]);
                // Joystick overlay flags are accepted only while devices are held.
                if (joysticks != null)
                {
                    OverlayWrapper.ShowJoyInfo = Convert.ToBoolean(entry[2]);
                    OverlayWrapper.ShowJoyHelp = Convert.ToBoolean(entry[3]);
                }
                OverlayWrapper.OverlaySettingsOpacity = Convert.ToInt32(entry[4]);
                OverlayWrapper.OverlayHelpOpacity = Convert.ToInt32(entry[5]);
            }
            this.Opacity = 1.0;

            if (OverlayWrapper.ShowCPU || OverlayWrapper.ShowGPU || OverlayWrapper.ShowJoyInfo || OverlayWrapper.ShowJoyHelp)
            {
                if (isAnyOverlayVisible == false)
                {
                    CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(445, "Drag overlay windows \nby Middle Mouse Button"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Information);
                    cmb.ShowDialog();
                }
            }

            CreateOverlay();
        }

        /// <summary>
        /// Steps VisibleOverlay for the selected device only. 0→1 and 1→2 rebuild the overlays, 2→3
        /// leaves them destroyed, and 3→0 rebuilds them.
        /// </summary>
        public void ToggleOverlay(int jstIndex)
        {
            if(jstIndex != jst_comboBox.SelectedIndex)
            {
                return;
            }
            DestroyOverlay();
            if (OverlayWrapper.VisibleOverlay < 3)
            {
                OverlayWrapper.VisibleOverlay++;
                if(OverlayWrapper.VisibleOverlay < 3)
                {
                    CreateOverlay();
                }
            }
            else
            {
                OverlayWrapper.VisibleOverlay = 0;
                CreateOverlay();
            }
        }

        /// <summary>
        /// Destroys existing overlays first. The settings overlay appears when CPU, GPU or joystick
        /// info is on. The mapping overlay needs devices and ShowJoyHelp, and is built from the
        /// selected device's grid rows.
        /// </summary>
        private void CreateOverlay()
        {
            DestroyOverlay();

            if (App.Current.MainWindow == null)
            {
                return;
            }
            // The main window's DPI scale, for example 1.25 on a 120 DPI display, handed to the
            // overlays.
            var m = PresentationSource.FromVisual(App.Current.MainWindow).CompositionTarget.TransformToDevice;
            OverlayWrapper.ScaleX = m.M11;
            OverlayWrapper.ScaleY = m.M22;

            System.Windows.Media.Color color = System.Windows.Media.Color.FromRgb(Overlay.TextColorRGB.R, Overlay.TextColorRGB.G, Overlay.TextColorRGB.B);

            if (OverlayWrapper.ShowCPU == true || OverlayWrapper.ShowGPU == true || OverlayWrapper.ShowJoyInfo == true)
            {
                overlaySettings = new OverlayWrapper(OverlayWrapper.OverlaySettingsLeftPos, OverlayWrapper.OverlaySettingsTopPos, 195, 1, OverlayWrapper.WndType.SETTINGS, ThemesManager.GetBgBrush(), new SolidColorBrush(color));
                overlaySettings.Start();
            }
            
            // overlayJoyIndex takes the selection below. If that was -1, later calls stop here
            // until Jst_comboBox_SelectionChanged sets it back to 0.
            if (joysticks == null || overlayJoyIndex == -1)
            {
                return;
            }

            overlayJoyIndex = jst_comboBox.SelectedIndex;

            if (OverlayWrapper.ShowJoyHelp == true)
            {
                List<OverlayDataItem> list = new List<OverlayDataItem>();
                foreach (GridItem item in joysticks[overlayJoyIndex].MelrarenDeviceInfo.ConfigInfo.GridItems)
                {
                    // Eight values per row: four from OverlayLine and four from OverlayRect.
                    // Absent or short strings leave zeros.
                    int[] coordinates = new int[8];
                    // Length 7 is the shortest four-number form, "0_0_0_0"; for example
                    // "10_20_30_40" fills 10, 20, 30 and 40.
                    if (item.OverlayLine != null && item.OverlayLine.Length >= 7)
                    {
                        string[] entry = item.OverlayLine.Split(new char[] { '_' });
                        coordinates[0] = Convert.ToInt32(entry[0]);
                        coordinates[1] = Convert.ToInt32(entry[1]);
                        coordinates[2] = Convert.ToInt32(entry[2]);
                        coordinates[3] = Convert.ToInt32(entry[3]);
                    }
                    if (item.OverlayRect != null && item.OverlayRect.Length >= 7)
                    {
                        string[] entry = item.OverlayRect.Split(new char[] { '_' });
                        coordinates[4] = Convert.ToInt32(entry[0]);
                        coordinates[5] = Convert.ToInt32(entry[1]);
                        coordinates[6] = Convert.ToInt32(entry[2]);
                        coordinates[7] = Convert.ToInt32(entry[3]);
                    }
                    list.Add(new OverlayDataItem(coordinates[0], coordinates[1], coordinates[2], coordinates[3], coordinates[4], coordinates[5], coordinates[6], coordinates[7], item.Comment));
                }
                // A negative stored position centres the 500 by 500 help overlay; on a 1920 by
                // 1080 display that gives left 710 and top 290.
                int left = OverlayWrapper.OverlayHelpLeftPos >= 0 ? OverlayWrapper.OverlayHelpLeftPos : (int)((OverlayWrapper.DisplaySize.Width - 500) / 2.0);
                int top = OverlayWrapper.OverlayHelpTopPos >= 0 ? OverlayWrapper.OverlayHelpTopPos : (int)((OverlayWrapper.DisplaySize.Height - 500) / 2.0);

                // The image path is tried as stored, then relative to the configuration file's
                // folder. If neither exists, no mapping overlay is made.
                if (File.Exists(joysticks[overlayJoyIndex].MelrarenDeviceInfo.GetImage()) == false)
                {
                    string dir = System.IO.Path.GetDirectoryName(filePath);
                    if (dir != null && dir != "")
                    {
                        dir = $"{dir}\\{joysticks[overlayJoyIndex].MelrarenDeviceInfo.GetImage()}";
                        if (File.Exists(dir) == true)
                        {
                            overlayMapping = new OverlayWrapper(left, top, 500, 500, OverlayWrapper.WndType.MAPPING, ThemesManager.GetBgBrush(), new SolidColorBrush(color), dir, list);
                            overlayMapping.Start();
                        }
                    }
                }
                else
                {
                    overlayMapping = new OverlayWrapper(left, top, 500, 500, OverlayWrapper.WndType.MAPPING, ThemesManager.GetBgBrush(), new SolidColorBrush(color), joysticks[overlayJoyIndex].MelrarenDeviceInfo.GetImage(), list);
                    overlayMapping.Start();
                }
            }
        }

        /// <summary>
        /// Each overlay is stopped, then its reference is dropped, so CreateOverlay and other null
        /// checks see it as gone.
        /// </summary>
        private void DestroyOverlay()
        {
            if (overlaySettings != null)
            {
                overlaySettings.Stop();
                overlaySettings = null;
            }
            if (overlayMapping != null)
            {
                overlayMapping.Stop();
                overlayMapping = null;
            }
        }

        /// <summary>
        /// Copies the selected device's sensitivities into a struct for the modal dialog and writes
        /// them back afterwards, marking the config unsaved.
        /// </summary>
        private void Sensitivity_button_Click(object sender, RoutedEventArgs e)
        {
            if (jst_comboBox.SelectedIndex < 0)
            {
                return;
            }
            SensitivityStruct sens = new SensitivityStruct();
            sens.left_X1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity;
            sens.left_X2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity;
            sens.left_Y1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity;
            sens.left_Y2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity;
            sens.right_X1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity;
            sens.right_X2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity;
            sens.right_Y1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity;
            sens.right_Y2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity;
            sens.left_Trigger = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Trigger_Sensitivity;
            sens.right_Trigger = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Trigger_Sensitivity;
            sens.sensitivitySwitchType = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchType;
            sens.sensitivitySwitchStick = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchStick;
            Sensitivity sensForm = new Sensitivity(sens, jst_comboBox.SelectedItem.ToString());
            sensForm.Owner = this;
            this.Opacity = 0.4;
            sensForm.ShowDialog();
            sens = sensForm.GetUpdatedValues();
            // Byte casts keep the low eight bits, so only values from 0 to 255 round-trip
            // unchanged.
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity = (byte)sens.left_X1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity = (byte)sens.left_X2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity = (byte)sens.left_Y1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity = (byte)sens.left_Y2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity = (byte)sens.right_X1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity = (byte)sens.right_X2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity = (byte)sens.right_Y1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity = (byte)sens.right_Y2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Trigger_Sensitivity = (byte)sens.left_Trigger;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Trigger_Sensitivity = (byte)sens.right_Trigger;
            notSaved = true;
            this.Opacity = 1.0;
            // The overlay text follows the updated values.
            UpdateOverlaySettingsValues();
        }

        private void OnTrayDblClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same behaviour as Show_menuItem_Click: restore if minimized, otherwise show.
        /// </summary>
        private void OnTrayLeftMouseDown(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.Show();
            }
        }

        /// <summary>
        /// The worker reads workerInterval before every sleep, so a new rate applies from its next
        /// pass. Only typing marks the config unsaved.
        /// </summary>
        private void OnPollingRateValueChanged(object sender, EventArgs e)
        {
            workerInterval = pollingRate_numericUpDown.CurrentValue;
            if (pollingRate_numericUpDown.IsKeyboardFocusWithin == true)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// The grid is redrawn first so the trigger and pedal axes are known before
        /// UpdateMainFormUI loads the deadzone boxes. Overlays are torn down and rebuilt for the
        /// new device, and resetting overlayJoyIndex lifts the -1 guard in CreateOverlay.
        /// </summary>
        private void Jst_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DestroyOverlay();
            DrawGridItems();
            UpdateMainFormUI();
            ResetAxesLabels();
            On_jst_comboBox_SelectionChangeCommitted();
            if (jst_comboBox.SelectedIndex >= 0)
            {
                overlayJoyIndex = 0;
                CreateOverlay();
            }
        }

        private void Vibration_checkBox_Click(object sender, RoutedEventArgs e)
        {
            notSaved = true;
        }
        /// <summary>
        /// Writes the flag into the selected device's config, or device 0's when nothing is
        /// selected, and enables the converter button. Checked also fires when code sets IsChecked,
        /// which is why only the Click handler marks the change unsaved.
        /// </summary>
        private void Vibration_checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                joysticks[0].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = true;
            }
            else
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = true;
            }
            vibr_adapter_button.IsEnabled = true;
            OverlayWrapper.Vibration = "ON";
        }
        private void Vibration_checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                joysticks[0].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = false;
            }
            else
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = false;
            }
            vibr_adapter_button.IsEnabled = false;
            OverlayWrapper.Vibration = "OFF";
        }

        /// <summary>
        /// Rows appearing in settings mode enable the remove image; DataGrid_UnloadingRow disables
        /// it when the grid empties.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (isSuspended == true)
            {
                remove_Image.IsEnabled = true;
            }
        }

        private void DataGrid_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            if (dataGrid.Items.Count == 0)
            {
                remove_Image.IsEnabled = false;
            }

        }

        /// <summary>
        /// SaveOnExit decides the outcome, and the close goes ahead only when no unsaved edits
        /// remain. Then the worker is stopped, the lighting integrations released and app settings
        /// saved, before devices and emulated gamepads go.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DestroyOverlay();
            if (notSaved == true)
            {
                e.Cancel = true;
            }
            e.Cancel = SaveOnExit();
            if (e.Cancel == false)
            {
                if (backgroundWorker1.IsBusy == true)
                {
                    // CancelAsync only sets the request; the loop ends at its next check.
                    backgroundWorker1.CancelAsync();
                }
                if (Simulator.LedAURA)
                {
                    AURA_Task.Destroy();
                }
                else if (Simulator.LedMSI)
                {
                    MSI_Task.Destroy();
                }
                if (Simulator.LedLogitech)
                {
                    Logitech_Task.Destroy();
                }
                if (Simulator.LedCreative)
                {
                    Creative_Task.Destroy();
                }
                SaveAppSettings();
                ReleaseDirectInputDevices();
				Simulator.DestroyAllEmulatedDevices();

                // The file OpenHardwareMonitorLib.sys beside the executable is deleted, and any
                // failure is ignored.
                string tempPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\OpenHardwareMonitorLib.sys";
                try
                {
                    File.Delete(tempPath);
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Edits the selected device's converter data string, starting from "10000_10000_Cartesian"
        /// when none is stored. Whatever vc.Data holds afterwards is stored and the config marked
        /// unsaved.
        /// </summary>
        private void Vibr_adapter_button_Click(object sender, RoutedEventArgs e)
        {
            if (jst_comboBox.SelectedIndex < 0)
            {
                return;
            }
            VibrationConverter vc = new VibrationConverter(jst_comboBox.SelectedItem.ToString());
            vc.Owner = this;
            vc.Data = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationConverterData == null ? "10000_10000_Cartesian" : joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationConverterData;
            this.Opacity = 0.4;
            vc.ShowDialog();
            if (joysticks != null)
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationConverterData = vc.Data;
            }
            notSaved = true;
            this.Opacity = 1.0;
        }

        /// <summary>
        /// Runs the assignment wizard on the selected device. wizardForm is set only while the
        /// dialog is open, so Settings_timer_Tick and SetAxis can feed it live input.
        /// </summary>
        private void Wizard_button_Click(object sender = null, RoutedEventArgs e = null)
        {
            if (joysticks == null)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(98, "Joysticks are not connected!"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                cmb.ShowDialog();
                return;
            }

            // The flag lives on the EmbJoystick object, so the trigger prompt returns after each
            // reconnect rebuilds the array.
            if (joysticks[jst_comboBox.SelectedIndex].isTriggersInitialized == false)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(240, "Push Left and Right Triggers of your gamepad to initialize them. See the changes on the Axes panel below."), "Padforge Wizard", MessageBoxButton.OK, MessageBoxImage.Information);
                cmb.ShowDialog();
                joysticks[jst_comboBox.SelectedIndex].isTriggersInitialized = true;
            }
            this.Opacity = 0.4;
            wizardForm = new Wizard(this, joysticks[jst_comboBox.SelectedIndex], jst_comboBox.SelectedItem.ToString());
            wizardForm.Owner = this;
            wizardForm.ShowDialog();
            // After a wizard save the user picks a file, which is reloaded. Configs are then
            // handed out again so the devices work on what was written.
            if (Wizard.Save == true)
            {                
                Save_Button_Click(null, null);
                LoadXml(filePath);
                ApplyConfigToConnectedDevices();
                DrawGridItems();
                if (deadzone_comboBox.SelectedIndex >= 0)
                {
                    deadzone_comboBox.SelectedIndex = 0;
                }
            }
            wizardForm = null;
            this.Opacity = 1.0;
            // Offers the next device in combo order. The recursive call repeats this up to the
            // last device, so its depth is at most the device count.
            if (jst_comboBox.SelectedIndex < jst_comboBox.Items.Count - 1)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(446, "Multiple joysticks connected. Run Wizard for the Next device?"), "Padforge", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmb.ShowDialog();
                if (cmb.result == MessageBoxResult.Yes)
                {
                    jst_comboBox.SelectedIndex = jst_comboBox.SelectedIndex + 1;
                    Wizard_button_Click();
                }
            }
        }

        /// <summary>
        /// The eight axis label texts in order, as the wizard receives them.
        /// </summary>
        public string[] GetInitialAxes()
        {
            return new string[]
            {
                    axis1_label.Content.ToString(),
                    axis2_label.Content.ToString(),
                    axis3_label.Content.ToString(),
                    axis4_label.Content.ToString(),
                    axis5_label.Content.ToString(),
                    axis6_label.Content.ToString(),
                    axis7_label.Content.ToString(),
                    axis8_label.Content.ToString()
            };
        }

        /// <summary>
        /// Manual reconnect that keeps the edits on the current devices.
        /// </summary>
        private void Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            ReconnectAll(true);
        }

        private void Minimize_Image_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Hides to the tray. Saving afterwards records StartMinimized as "Minimized", so the next
        /// start is hidden too.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            SaveAppSettings();
        }

        /// <summary>
        /// Toggles between game and settings mode; it needs connected devices.
        /// </summary>
        private void Switch_Button_Click(object sender, RoutedEventArgs e)
        {
            if (joysticks == null)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(98, "Joysticks are not connected!"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                cmb.ShowDialog();
                return;
            }
            if (isSuspended == true)
            {
                SwitchToGameMode();
            }
            else
            {
                SwitchToSettingsMode();
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            // The TextBox's visual parent must be a ContentPresenter whose content is the row's
            // GridItem; the cast throws for any other parent.
            var sourceObj = ((System.Windows.Controls.ContentPresenter)(System.Windows.Media.VisualTreeHelper.GetParent(tb))).Content as GridItem;

            //When user select another line and then click Save
            if (sourceObj != null)
            {
                sourceObj.Comment = tb.Text;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window stays transparent until OnRenderingDone. ContextIdle priority runs that
            // after pending layout and rendering work, by which time the window has a native
            // handle.
            this.Opacity = 0;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                OnRenderingDone();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Startup sequence after the first render. It takes the window handle and loads
        /// settings.xml, which may load a config and pick the mode. Next it starts the update check
        /// and the enabled lighting integrations, then connects devices, shows the window and
        /// builds the overlays.
        /// </summary>
        private void OnRenderingDone()
        {
            // The handle must exist before ConnectAll, because GrabJoysticks passes it to each
            // EmbJoystick.
            Handle = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;

            dataGrid.Background = ThemesManager.GetHoverBrush();

            if (DesignerProperties.GetIsInDesignMode(this) == true)
            {
                return;
            }
            try
            {
                notifyIcon.TrayMouseDoubleClick += OnTrayDblClick;
                notifyIcon.TrayLeftMouseDown += OnTrayLeftMouseDown;
                Simulator.Init(this);
                // Missing administrator rights only produce a warning; startup continues.
                if (Utils.IsUserAdministrator() == false)
                {
                    CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(184, "This application needs Administrator privileges to run properly!"), "Padforge", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    cmb.ShowDialog();
                }
                notSaved = false;
                bool isMin = LoadAppSettings();
                CheckForUpdates();

                // Only one of the two exclusive integrations is created, matching RefreshRGB.
                if (Simulator.LedAURA)
                {
                    AURA_Task.Create();
                    AURA_Task.ColorChanged += OnColorChanged;
                    AURA_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
                    LED_Refresh_Menu();
                }
                else if (Simulator.LedMSI)
                {
                    MSI_Task.Create();
                    MSI_Task.ColorChanged += OnColorChanged;
                    MSI_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
                    LED_Refresh_Menu();
                }

                if (Simulator.LedLogitech)
                {
                    Logitech_Task.Create();
                    Logitech_Task.ColorChanged += OnColorChanged;
                    Logitech_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
                    LED_Refresh_Menu();
                }

                if (Simulator.LedCreative)
                {
                    Creative_Task.Create();
                    Creative_Task.ColorChanged += OnColorChanged;
                    Creative_Task.SetColor(EmbJoystick.LedColorRegularRGB.R, EmbJoystick.LedColorRegularRGB.G, EmbJoystick.LedColorRegularRGB.B);
                    LED_Refresh_Menu();
                }

                // Hidden before connecting when the last session ended hidden.
                if (isMin == true)
                {
                    Hide();
                }
                ConnectAll();
                // runOnStart is set by LoadAppSettings. Game mode starts only with devices and a
                // configuration file.
                if (runOnStart == true && joysticks != null && filePath.Length > 0)
                {
                    runOnStart = false;
                    SwitchToGameMode();
                }
                this.Opacity = 1.0;
                CreateOverlay();
            }
            catch(Exception ex)
            {
                Utils.Error_log(ex);
                CustomMsgBox cmb = new CustomMsgBox(this, ex.Message, "Padforge", MessageBoxButton.OK, MessageBoxImage.Error);
                cmb.ShowDialog();
            }
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // In game mode focus moves away at once, so the grid text boxes cannot be edited.
            if (isSuspended == false)
            {
                vibration_checkBox.Focus();
            }
        }

        /// <summary>
        /// Sets the named item to the opposite of value: true unchecks it and clears the icon, and
        /// false checks it and shows the check icon. ChangeV_From(mi.IsChecked, name) therefore
        /// flips an item. Returns null when no item has that name.
        /// </summary>
        private System.Windows.Controls.MenuItem ChangeV_From(bool value, string name)
		{
            System.Windows.Controls.MenuItem mi = GetMenuItemByName(name);
			if (mi == null)
			{
			    return null;
			}
            if (value == true)
            {
                mi.IsChecked = false;
                mi.Icon = null;
            }
            else
            {
                mi.IsChecked = true;
                mi.Icon = "images/chk.png";
            }
            return mi;
        }

        /// <summary>
        /// Returns true when unsaved edits remain after the prompt. Yes opens the save dialog, and
        /// only a completed save clears the flag; No discards it. Callers abort their action on
        /// true.
        /// </summary>
        public bool SaveOnExit()
        {
            if (notSaved == true)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(46, "Configuration is not saved, save it?"), "Padforge", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmb.ShowDialog();
                if (cmb.result == MessageBoxResult.Yes)
                {
                    Save_Button_Click(null, null);
                }
                else
                {
                    notSaved = false;
                }

            }
            return notSaved;
        }

        /// <summary>
        /// Handler for the power mode change calls
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void OnPowerModeChange(object s, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                // Resume starts the autoconnect timer either way. The suspend branch released the
                // devices, so the next tick finds joysticks null and reconnects, then stops the
                // timer if Autoconnect is off.
                case Microsoft.Win32.PowerModes.Resume:
                    {
                        System.Windows.Controls.MenuItem mi = GetMenuItemByName("Autoconnect_menuItem");
                        if ((mi != null) && (mi.IsChecked == true))
                        {
                            autoConnect_timer.Start();
                        }
                        else
                        {
                            autoConnect_timer.Start();
                        }
                        if (overlaySettings != null)
                        {
                            overlaySettings.ResetHWMonitor();
                        }
                        break;
                    }
                case Microsoft.Win32.PowerModes.Suspend:
                    {
                        // The timer is stopped so no reconnect attempt runs while the system is
                        // suspending.
                        System.Windows.Controls.MenuItem mi = GetMenuItemByName("Autoconnect_menuItem");
                        if ((mi != null) && (mi.IsChecked == true))
                        {
                            autoConnect_timer.Stop();
                        }

                        // The worker stops calling SimInput before the devices and gamepads go.
                        Suspend(true);
                        ReleaseDirectInputDevices();
                        Simulator.DestroyAllEmulatedDevices();
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the flag the worker reads and swaps the switch image. It does not start or stop the
        /// timer or the worker.
        /// </summary>
        private void Suspend(bool flag)
        {
            isSuspended = flag;
            if (isSuspended == true)
            {
                switch_Image.Source = new BitmapImage(new Uri("images/switch_setting.png", UriKind.Relative));
            }
            else
            {
                switch_Image.Source = new BitmapImage(new Uri("images/switch_playing.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Rebuilds the grid from the selected device's rows, and in the same pass records which
        /// axes drive the triggers and pedals for the deadzone code. With no selection the grid is
        /// left empty; with no config the m_ fields keep their old values.
        /// </summary>
        private void DrawGridItems()
        {
            dataGrid.Items.Clear();
            if (jst_comboBox.SelectedIndex < 0)
            {
                dataGrid.Background = ThemesManager.GetHoverBrush();
                return;
            }
            if (joysticks == null)
            {
                return;
            }
            EmbJoystick joy = joysticks[jst_comboBox.SelectedIndex];
            if (joy.MelrarenDeviceInfo != null)
            {
                dataGrid.Background = joy.MelrarenDeviceInfo.ConfigInfo.GridItems.Count > 0 ? Brushes.Transparent : ThemesManager.GetHoverBrush();

                m_leftTriggerAxis = "";
                m_rightTriggerAxis = "";
                m_pedals = new List<string>();
                foreach (GridItem gi in joy.MelrarenDeviceInfo.ConfigInfo.GridItems)
                {
                    dataGrid.Items.Add(gi);
                    // A row counts as a trigger when its joystick text contains "Axis " and its
                    // gamepad text contains "Trigger". " Left" picks the side and " Inverted" the
                    // direction.
                    if (gi.Joystick.IndexOf("Axis ") != -1 && gi.XboxGamepad.IndexOf("Trigger") != -1)
                    {
                        string item = gi.Joystick.Replace("Axis ", "");
                        var isInverted = gi.XboxGamepad.IndexOf(" Inverted") != -1;
                        var deadzoneTemp = joy.MelrarenDeviceInfo.ConfigInfo.Deadzones[item];
                        // All four fields at 32767 is the untouched default. It is moved to the
                        // trigger's end, all 0 when inverted and all 65535 otherwise, and the
                        // config is marked unsaved.
                        if (deadzoneTemp.from == 32767 && deadzoneTemp.to == 32767 && deadzoneTemp.anti_from == 32767 && deadzoneTemp.anti_to == 32767)
                        {
                            if (isInverted == true)
                            {
                                joy.MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(0, 0, 0, 0);
                            }
                            else
                            {
                                joy.MelrarenDeviceInfo.ConfigInfo.Deadzones[item] = new Deadzone(65535, 65535, 65535, 65535);
                            }
                            notSaved = true;
                        }

                        if (gi.XboxGamepad.IndexOf(" Left") != -1)
                        {
                            m_leftTriggerAxis = item;
                            joy.MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted = isInverted;
                        }
                        else
                        {
                            m_rightTriggerAxis = item;
                            joy.MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted = isInverted;
                        }
                    }
                    else if (gi.Joystick.IndexOf("Pedal ") != -1)
                    {
                        // "Pedal X" adds "X", once only.
                        string item = gi.Joystick.Replace("Pedal ", "");
                        if (m_pedals.Contains(item) == false)
                        {
                            m_pedals.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the vibration controls and overlay text with the selected device's config, then
        /// reloads the deadzone boxes. That last step needs DrawGridItems to have set the trigger
        /// axes for this device.
        /// </summary>
        private void UpdateMainFormUI()
        {
            if (joysticks == null || jst_comboBox.SelectedIndex == -1 || joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo == null)
            {
                return;
            }

            DeviceConfigData d = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo;

            // Without force feedback, vibration is forced off and the checkbox locked.
            if (joysticks[jst_comboBox.SelectedIndex].IsForceFeedback())
            {
                vibration_checkBox.IsChecked = d.VibrationEnabled;
                vibration_checkBox.IsEnabled = true;
                OverlayWrapper.Vibration = vibration_checkBox.IsChecked == true ? "ON" : "OFF";
            }
            else
            {
                vibration_checkBox.IsChecked = false;
                vibration_checkBox.IsEnabled = false;
                OverlayWrapper.Vibration = "N/A";
            }

            UpdateOverlaySettingsValues();
            if (vibration_checkBox.IsChecked == true)
            {
                vibr_adapter_button.IsEnabled = true;
            }
            else
            {
                vibr_adapter_button.IsEnabled = false;
            }
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        /// <summary>
        /// Counterpart of EnableControlsOnConnect for the no-device state; it also clears the
        /// device overlay flags.
        /// </summary>
        private void DisableAllControls()
        {           
            deadzone_comboBox.Items.Clear();
            axesDeadzone_groupBox.IsEnabled = false;
            switch_Button.IsEnabled = false;
            sensitivity_button.IsEnabled = false;
            jst_comboBox.IsEnabled = false;
            vibr_adapter_button.IsEnabled = false;
            remove_Image.IsEnabled = false;
            wizard_button.IsEnabled = false;
            vibration_checkBox.IsEnabled = false;
            
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("AxesDeadzone_menuItem");
            if (mi != null)
            {
                mi.IsEnabled = false;
            }
            mi = GetMenuItemByName("AntiDeadzone_menuItem");
            if (mi != null)
            {
                mi.IsEnabled = false;
            }
            mi = GetMenuItemByName("SmartSticks_menuItem");
            if (mi != null)
            {
                mi.IsEnabled = false;
            }
            mi = GetMenuItemByName("Connectivity_menuItem");
            if (mi != null)
            {
                mi.IsEnabled = false;
            }

            OverlayWrapper.ShowJoyInfo = false;
            OverlayWrapper.ShowJoyHelp = false;
        }

		/// <summary>
		/// Looks up the context-menu resource again on every call.
		/// </summary>
		private System.Windows.Controls.MenuItem GetMenuItemByName(string name)
        {
            System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)this.TryFindResource("contextualMenu");
            return GetMenuItemByName(cm.Items, name);
        }

        /// <summary>
        /// Depth-first search returning the first item with that name, or null. Each entry visited
        /// is cast to MenuItem, so an entry of any other type would throw InvalidCastException.
        /// </summary>
        private System.Windows.Controls.MenuItem GetMenuItemByName(ItemCollection items, string name)
        {
            foreach (System.Windows.Controls.MenuItem mi in items)
            {
                if (mi.Name == name)
                {
                    return mi;
                }
                if (mi.Items != null && mi.Items.Count > 0)
                {
                    System.Windows.Controls.MenuItem res = GetMenuItemByName(mi.Items, name);
                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the theme's two brushes under the ThemeBgColor and ThemeHoverColor application
        /// resource keys.
        /// </summary>
        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;
            Application.Current.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            Application.Current.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        /// <summary>
        /// Publishes the active sensitivity set to the overlay: the second set when
        /// SelectedSensitivity is Two, otherwise the first. It needs a valid selection while
        /// devices are held.
        /// </summary>
        public void UpdateOverlaySettingsValues()
        {
            if (joysticks == null)
            {
                return;
            }

            if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
            {
                OverlayWrapper.LeftStickX =  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity.ToString();
                OverlayWrapper.LeftStickY =  joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity.ToString();
                OverlayWrapper.RightStickX = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity.ToString();
                OverlayWrapper.RightStickY = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity.ToString();
            }
            else
            {
                OverlayWrapper.LeftStickX = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity.ToString();
                OverlayWrapper.LeftStickY = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity.ToString();
                OverlayWrapper.RightStickX = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity.ToString();
                OverlayWrapper.RightStickY = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity.ToString();
            }
            OverlayWrapper.TriggerLeft = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Trigger_Sensitivity.ToString();
            OverlayWrapper.TriggerRight = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Trigger_Sensitivity.ToString();
        }

        /// <summary>
        /// Direct counterpart of ChangeV_From: the item's checked state is set equal to value.
        /// </summary>
        private System.Windows.Controls.MenuItem SetV(bool value, string name)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName(name);
			if (mi == null)
			{
			    return null;
			}
            if (value == true)
            {
                mi.IsChecked = true;
                mi.Icon = "images/chk.png";
            }
            else
            {
                mi.IsChecked = false;
                mi.Icon = null;
            }
            return mi;
        }

        /// <summary>
        /// Flips the item and, when a device config exists, stores the new state as SmartStickLeft
        /// for the selected device. EnableControlsOnConnect restores the item from that value.
        /// </summary>
        private void LeftStick_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("LeftStick_menuItem");
            ChangeV_From(mi.IsChecked, "LeftStick_menuItem");

            if (joysticks == null || jst_comboBox.SelectedIndex == -1 || joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo == null)
            {
                return;
            }
             
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SmartStickLeft = mi.IsChecked;
            notSaved = true;
        }
        /// <summary>
        /// Same as LeftStick_menuItem_Click, for SmartStickRight.
        /// </summary>
        private void RightStick_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = GetMenuItemByName("RightStick_menuItem");
            ChangeV_From(mi.IsChecked, "RightStick_menuItem");

            if (joysticks == null || jst_comboBox.SelectedIndex == -1 || joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo == null)
            {
                return;
            }
             
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SmartStickRight = mi.IsChecked;
            notSaved = true;
        }
    }
}
