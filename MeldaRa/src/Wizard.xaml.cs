/*
 * Runs a 26-step window that maps a physical gamepad onto the Xbox controls in XboxControls, one
 * control per step, and keeps each step's assignment text in the static Steps array, with comments
 * in Comments and overlay data in OverlayLines and OverlayRects. The owning MainWindow pushes live
 * input in through SetJstCtrlText (button and POV text) and UpdateAxes (axis readings), and the
 * current step's checkbox and radio buttons decide whether that input reaches input_textBox.
 * Changing step_comboBox stores the textbox into Steps[currentStep] and then builds the next step
 * with SetupStepByIndex. The constructor loads the steps from the device's ConfigInfo, where an
 * axis direction is written as an " Inverted" suffix on the control name. On save,
 * SaveStepsToConfig rebuilds GridItems and turns " [+]"/" [-]" back into that suffix.
 */
using System;
using Microsoft.DirectX.DirectInput;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MeldaRa
{
    /// <summary>
    /// Interaction logic for Wizard.xaml
    /// </summary>
    public partial class Wizard : Window
    {
        /// <summary>
        /// Member order is the step order: each member's ordinal is its index in Steps, Comments
        /// and the overlay arrays, and its position in step_comboBox. Inserting or reordering
        /// members shifts every step. numOfSteps must equal the member count.
        /// </summary>
        private enum XboxControls
        {
            /// <summary>
            /// Ordinals for step arithmetic: Button_A is 0, Bumper_Left 7, Bumper_Right 8,
            /// StickBtn_Right 10, Dpad_Up 11, Dpad_DownRight 18, Stick_Left_X 19, Stick_Right_Y 22,
            /// Trigger_Left 23, Trigger_Right 24, Sensitivity_Mode 25. Range checks such as "&gt;=
            /// Stick_Left_X" and "&lt;= Dpad_DownRight" rely on these ordinals.
            /// </summary>
            Button_A, Button_B, Button_X, Button_Y, Button_Start, Button_Back, Button_Guide,
            Bumper_Left, Bumper_Right, StickBtn_Left, StickBtn_Right, Dpad_Up, Dpad_Down, Dpad_Left,
            Dpad_Right, Dpad_UpLeft, Dpad_UpRight, Dpad_DownLeft, Dpad_DownRight, Stick_Left_X, Stick_Left_Y,
            Stick_Right_X, Stick_Right_Y, Trigger_Left, Trigger_Right, Sensitivity_Mode
        }
        /// <summary>
        /// Sets the size of Steps, Comments and the overlay arrays and the bound for Next and Back.
        /// It is also the total shown in step_label. The last step index, numOfSteps - 1 = 25, is
        /// Sensitivity_Mode, so Next becomes a save-and-close action there.
        /// </summary>
        public const byte numOfSteps = 26; // 24 previous + 1 for sensitivity switch button + 1 sensitivity switch type
        /// <summary>
        /// Entries take forms such as "Button n", text starting with "Pov ", "Axis name [+]" or
        /// "Pedal name [-]". An empty string means unassigned. The Sensitivity_Mode entry is set to
        /// null when Skip is chosen. These arrays are static, so a second Wizard replaces them in
        /// its constructor.
        /// </summary>
        public static string[] Steps { get; set; } = null; // wizard step information(assignments in this case)
        public static string[] Comments { get; set; } = null; // comments for each step
        public static string[] OverlayLines { get; set; } = null; // coordinate values of overlay-lines for each step
        public static string[] OverlayRects { get; set; } = null;  // coordinate values of overlay-rectangles for each step
        public static string[] DpadComments { get; set; } = null; // comments for each step
        public static string[] DpadOverlayLines { get; set; } = null; // coordinate values of overlay-lines for each step
        public static string[] DpadOverlayRects { get; set; } = null;  // coordinate values of overlay-rectangles for each step
        /// <summary>
        /// Becomes true only when the Next button on the last step is used or when Close is
        /// answered with Yes. Any other way out leaves it false.
        /// </summary>
        public static bool Save { get; private set; } = false; // tells whether the configuration have to be saved
        /// <summary>
        /// Static values that survive from one Wizard window to the next. The constructor copies
        /// them into the radio buttons. When the joystick has no device info, these values are not
        /// reloaded, so the values from earlier remain.
        /// </summary>
        public static DeviceConfigData.SENS_SW_TYPE SensitivitySwitchType { get; set; } = DeviceConfigData.SENS_SW_TYPE.Skip; //defines how Sens-Switch will be used
        public static DeviceConfigData.SENS_SW_BEHABIOR SensitivitySwitchBehavior { get; set; } = DeviceConfigData.SENS_SW_BEHABIOR.Toggle; //defines how Sens-Switch will behave
        public static DeviceConfigData.SENS_SW_STICK SensitivitySwitchStick { get; set; } = DeviceConfigData.SENS_SW_STICK.Both; //defines how Sens-Switch will behave

        /// <summary>
        /// Stays -1 until SetupStepByIndex runs. After that it is the XboxControls ordinal of the
        /// step on screen, and it indexes Steps, Comments and the overlays.
        /// </summary>
        private int currentStep = -1;
        private readonly MelraRenDeviceInfo deviceInfo;
        /// <summary>
        /// Eight slots per array, filled by InitAxes. axesNames holds the axis name used in "Axis
        /// ..."/"Pedal ..." text. axesValues holds the baseline reading that UpdateAxes compares
        /// against.
        /// </summary>
        private readonly string[] axesNames;
        private string[] axesValues;
        private readonly MainWindow parentForm;

        /// <summary>
        /// Order matters: the combo items must exist and the arrays must be filled with "" before
        /// any config is loaded. Then step 0 is set up, and the sensitivity radio buttons take the
        /// static values, which may have been just loaded.
        /// </summary>
        public Wizard(MainWindow frm,EmbJoystick jst,string joyName)
        {
            InitializeComponent();
            parentForm = frm;
            wizard_groupBox_text.Text = joyName; 
            AddStepsToCombo();
            
            axesNames = new string[8];
            axesValues = new string[8];

             // ------------------------- allocate all steps ----------------------------
            Steps = new string[numOfSteps];
            Comments = new string[numOfSteps];
            OverlayLines = new string[numOfSteps];
            OverlayRects = new string[numOfSteps];
            // Every slot starts as "" rather than null, so string checks and textbox assignments
            // work on steps that have never been assigned.
            for(int i = 0; i < numOfSteps; i++)
            {
                Steps[i] = "";
                Comments[i] = "";
                OverlayLines[i] = "";
                OverlayRects[i] = "";
            }
            DpadComments = new string[8];
            for (int i = 0; i < 8; i++)
                DpadComments[i] = "";
            DpadOverlayLines = new string[8];
            for (int i = 0; i < 8; i++)
                DpadOverlayLines[i] = "";
            DpadOverlayRects = new string[8];
            for (int i = 0; i < 8; i++)
                DpadOverlayRects[i] = "";

            // -------------------------- TRY TO READ DEVICE INFO -------------------------------
            deviceInfo = jst.MelrarenDeviceInfo;
            // was it saved in xml config?
            if (deviceInfo != null)
            {
                // Overwrites the empty slots for each control found in the saved GridItems and
                // also replaces the three static sensitivity settings.
                LoadStepsFromConfig(); // if device info found, load all the steps	
            }
            else
            {
                // create new device info for empty-slot (jst has no link to melraren-info-dev-data)
                jst.MelrarenDeviceInfo = new MelraRenDeviceInfo(jst.DeviceName, jst.DeviceTypeName, "", jst.Index);
                deviceInfo = jst.MelrarenDeviceInfo;
            }
            // Reset here because Save is static and may still be true from an earlier wizard.
            Save = false;
            // starting point
            Top = frm.Top-50;

            // Centers the wizard over the parent. For example, a parent at Left 100 with Width 800
            // and a wizard Width of 400 gives 100 + 400 - 200 = 300.
            Left = frm.Left + (frm.Width/2) - (Width / 2);

            TranslateAll();
            // Step 0 is prepared directly. Setting SelectedIndex on the next line goes through
            // Step_comboBox_SelectionChanged, which returns early while the combo has no rendered
            // height.
            SetupStepByIndex(0);
            step_comboBox.SelectedIndex = 0;
            // Seeded after the step setup so the sensitivity group shows the values that are
            // current when the last step is reached.
            if (SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip)
                skip_radioButton.IsChecked = true;
            else if (SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.ExtraBtn)
                extraBtn_radioButton.IsChecked = true;
            else
                replaceBtn_radioButton.IsChecked = true;
            if (SensitivitySwitchBehavior == DeviceConfigData.SENS_SW_BEHABIOR.Toggle)
                toggle_radioButton.IsChecked = true;
            else
                hold_radioButton.IsChecked = true;
            if (SensitivitySwitchStick == DeviceConfigData.SENS_SW_STICK.Left)
                leftStick_radioButton.IsChecked = true;
            else if (SensitivitySwitchStick == DeviceConfigData.SENS_SW_STICK.Right)
                rightStick_radioButton.IsChecked = true;
            else
                bothSticks_radioButton.IsChecked = true;
        }

        // window moving by grabbing the form
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // this check prevents window drag while other controlls get clicked
            if (e.Source is NumericUpDown ||
                e.Source is ComboBox || e.Source is Button) return;

            // DragMove only works while the left mouse button is down, which is why the button is
            // checked first.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        

        /// <summary>
        /// Case-sensitive containment test anywhere in the string, not only as a prefix. "Pov" is
        /// tested the same way below. LoadStep uses these tests to decide whether a saved
        /// assignment gets a direction suffix.
        /// </summary>
        private bool IsButton(string str)
        {
            if (str.IndexOf("Button") == -1) return false;
            return true;
        }

        private bool IsPov(string str)
        {
            if (str.IndexOf("Pov") == -1) return false;
            return true;
        }

        /// <summary>
        /// Each control gets its text from Translations by numeric id, with the English text passed
        /// as the second argument. Label texts that change per step are set in SetupStepByIndex
        /// instead.
        /// </summary>
        private void TranslateAll()
        {
            buttonAsPedal_checkBox.Content = Translations.GetTextById(424, "As Pedal");
            back_button.Content = Translations.GetTextById(22, "Back");
            next_button.Content = Translations.GetTextById(122, "Next");
            triggerAs_groupBox_text.Text = Translations.GetTextById(249, "Trigger As");
            triggerAsAxis_radioButton.Content = Translations.GetTextById(250, "Axis");
            triggerAsButton_radioButton.Content = Translations.GetTextById(251, "Button");
            triggerAsPedal_radioButton.Content = Translations.GetTextById(252, "Pedal");
            triggerAsAxis_radioButton.ToolTip = Translations.GetTextById(253, "Triggers as two separate one-direction Axes.");
            triggerAsButton_radioButton.ToolTip = Translations.GetTextById(254, "Triggers as two buttons.");
            triggerAsPedal_radioButton.ToolTip = Translations.GetTextById(255, "Triggers as single two-direction Axis.");
            sniper_groupBox_text.Text = Translations.GetTextById(358, "Assign Sensitivity-Switch Button As");
            skip_radioButton.Content = Translations.GetTextById(359, "Skip this step (do not assign)");
            extraBtn_radioButton.Content = Translations.GetTextById(360, "My gamepad has an additional \nbutton, just use it");
            replaceBtn_radioButton.Content = Translations.GetTextById(361, "My gamepad does not have additional buttons, \nreplace existing one (Stick Press is recommended)");
            stick_groupBox_text.Text = Translations.GetTextById(387, "Stick");
            leftStick_radioButton.Content = Translations.GetTextById(388, "Left");
            bothSticks_radioButton.Content = Translations.GetTextById(390, "Both");
            rightStick_radioButton.Content = Translations.GetTextById(389, "Right");
            behavior_groupBox_text.Text = Translations.GetTextById(391, "Behavior");
            toggle_radioButton.Content = Translations.GetTextById(392, "Toggle");
            hold_radioButton.Content = Translations.GetTextById(393, "Hold");
            toggle_radioButton.ToolTip = Translations.GetTextById(394, "Press and release to switch sensitivity");
            hold_radioButton.ToolTip = Translations.GetTextById(395, "Press and hold to switch sensitivity until you release it");
            buttonAsPedal_checkBox.ToolTip = Translations.GetTextById(405, "Axis Dead-zone is mandatory!");
        }

        /// <summary>
        /// Only text containing "Pedal" checks the As Pedal box. "Button", "Pov " or empty text
        /// unchecks it. A null entry leaves the box as it was. For example, "Pedal Z [+]" checks it
        /// and "Button 3" unchecks it.
        /// </summary>
        private void SelectButtonType(int index)
        {
            if (Steps[index] != null)
            {
                if (Steps[index].IndexOf("Button") != -1) 
                    buttonAsPedal_checkBox.IsChecked = false;
                else if (Steps[index].IndexOf("Pedal") != -1)
                    buttonAsPedal_checkBox.IsChecked = true;
                else if (Steps[index].IndexOf("Pov ") != -1)
                    buttonAsPedal_checkBox.IsChecked = false;
                else
                    buttonAsPedal_checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// "Button" or "Pov " text selects Button, "Pedal" selects Pedal, and anything else,
        /// including "", selects Axis. When this changes which radio is checked, the
        /// Checked/Unchecked handlers clear input_textBox as a side effect.
        /// </summary>
        private void SelectTriggerType(int index)
        {
            if (Steps[index] != null)
            {
                if (Steps[index].IndexOf("Button") != -1) 
                    triggerAsButton_radioButton.IsChecked = true;
                else if (Steps[index].IndexOf("Pedal") != -1)
                    triggerAsPedal_radioButton.IsChecked = true;
                else if (Steps[index].IndexOf("Pov ") != -1)
                    triggerAsButton_radioButton.IsChecked = true;
                else
                    triggerAsAxis_radioButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Copies the three radio groups into the static sensitivity settings. This runs when the
        /// last step is entered and again at the start of SaveStepsToConfig.
        /// </summary>
        private void ReadRadioButtonsValues()
        {
            if (skip_radioButton.IsChecked == true)
            {
                SensitivitySwitchType = DeviceConfigData.SENS_SW_TYPE.Skip;
                // A null entry makes SaveStep skip this control, so no GridItem is written for the
                // sensitivity button. Because this runs after the last step's text has been
                // stored, choosing Skip overrides any text that was captured.
                Steps[(int)XboxControls.Sensitivity_Mode] = null;
            }
            else if (extraBtn_radioButton.IsChecked == true)
                SensitivitySwitchType = DeviceConfigData.SENS_SW_TYPE.ExtraBtn;
            else
                SensitivitySwitchType = DeviceConfigData.SENS_SW_TYPE.ReplaceBtn;
            if (toggle_radioButton.IsChecked == true)
                SensitivitySwitchBehavior = DeviceConfigData.SENS_SW_BEHABIOR.Toggle;
            else
                SensitivitySwitchBehavior = DeviceConfigData.SENS_SW_BEHABIOR.Hold;
            if (leftStick_radioButton.IsChecked == true)
                SensitivitySwitchStick = DeviceConfigData.SENS_SW_STICK.Left;
            else if (rightStick_radioButton.IsChecked == true)
                SensitivitySwitchStick = DeviceConfigData.SENS_SW_STICK.Right;
            else
                SensitivitySwitchStick = DeviceConfigData.SENS_SW_STICK.Both;
        }

        /// <summary>
        /// Reads the direction only from a three-word string. For example, "Axis X [-]" gives
        /// DIRECTION_NEGATIVE, "Pedal Z [+]" gives DIRECTION_POSITIVE, and "Button 3" (two words)
        /// gives DIRECTION_NONE.
        /// </summary>
        private int GetAxisDirection(string val)
        {
            string[] splitted = val.Split(new char[] { ' ' });
            if (splitted != null)
            {
                // if string contains 3 words
                if (splitted.Length == 3)
                {
                    // if the third word was [-]
                    if (splitted[2] == "[-]")
                        return (int)OneAxisKindDirectionType.DIRECTION_NEGATIVE;
                    // if the third word was [+]
                    if (splitted[2] == "[+]")
                        return (int)OneAxisKindDirectionType.DIRECTION_POSITIVE;
                }
            }

            return (int)OneAxisKindDirectionType.DIRECTION_NONE;
        }

        /// <summary>
        /// Removes the direction marker before saving, so "Axis X [-]" becomes "Axis X". Text
        /// without a marker comes back unchanged.
        /// </summary>
        private string NoBraces(string str)
        {
            return str.Replace(" [-]","").Replace(" [+]","");
        }

        /// <summary>
        /// Records the axis names and the baseline readings. Each non-empty entry must contain at
        /// least two space-separated words. values may hold at most eight entries, because
        /// axesNames has eight slots. The array passed in becomes axesValues itself, and its
        /// entries are overwritten with the bare readings.
        /// </summary>
        private void InitAxes(string[] values)
        {
            axesValues = values;
            
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Length > 0)
                {
                    string[] parts = values[i].Split(new char[] { ' ' });
                    axesNames[i] = parts[0];
                    // Drops the last character of the first word. For example, an entry such as
                    // "X: 100" gives name "X" and reading "100". A one-character first word is
                    // kept whole.
                    if (axesNames[i].Length > 1) axesNames[i] = axesNames[i].Substring(0, axesNames[i].Length - 1);
                    axesValues[i] = parts[1];
                }
                else
                {
                    axesNames[i] = "";
                    axesValues[i] = "";
                }
            }
        }

        /// <summary>
        /// Before the last step, Next only moves the combo selection, so the selection handler
        /// stores the text and builds the next step.
        /// </summary>
        private void Next_button_Click(object sender, RoutedEventArgs e)
        {
            if (currentStep < (numOfSteps-1)) step_comboBox.SelectedIndex = currentStep + 1;
            else
            {
                // On the last step no selection change happens, so the textbox must be stored here
                // before saving.
                Steps[currentStep] = input_textBox.Text;
                Save = true; // save current state
                SaveStepsToConfig();
                Close();
            }
        }

        private void Back_button_Click(object sender, RoutedEventArgs e)
        {
            // The back button is disabled on step 0 by HideAll, so this normally runs with
            // currentStep of 1 or more.
            if (currentStep >= 0) step_comboBox.SelectedIndex = currentStep - 1;
        }

        private void Input_textBox_MouseMove(object sender, MouseEventArgs e)
        {
            input_textBox.SelectionLength = 0; // fix for invisible text
        }

        /// <summary>
        /// The six trigger-mode handlers clear the assignment and refocus the textbox, because text
        /// captured in one mode (for example, "Button 2") does not fit another (Axis or Pedal).
        /// Switching modes fires both an Unchecked and a Checked handler.
        /// </summary>
        private void TriggerAsAxis_radioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            input_textBox.Focus();
        }

        private void TriggerAsAxis_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            input_textBox.Focus();
        }

        private void TriggerAsButton_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            input_textBox.Focus();
        }

        private void TriggerAsButton_radioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            input_textBox.Focus();
        }

        private void TriggerAsPedal_radioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            input_textBox.Focus();
        }

        private void TriggerAsPedal_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            input_textBox.Focus();
        }

        /// <summary>
        /// Clears any captured sensitivity button, since Skip means the step gets no assignment.
        /// </summary>
        private void Skip_radioButton_Click(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
        }

        /// <summary>
        /// Receives button/POV text from the parent and decides per step whether it becomes the
        /// assignment. For steps 0–10 other than the bumpers, non-button, non-POV text is always
        /// taken. Button and POV text is taken only while As Pedal is unchecked. Bumpers and D-pad
        /// steps take the text only when the box is explicitly false. Triggers take it only in
        /// Button mode. The sensitivity step always takes it. The stick steps 19–22 never take it.
        /// </summary>
        public void SetJstCtrlText(string str)
        {
            // if on any step below 11 except the bumpers (steps 7 and 8)
            if (currentStep < (int)XboxControls.Dpad_Up && currentStep != (int)XboxControls.Bumper_Left && currentStep != (int)XboxControls.Bumper_Right)
            {
                // if the text have no Pov!!! && the text have no Button
                if (!(str.IndexOf("Pov ") == 0 || str.IndexOf("Button ") == 0)) 
                    input_textBox.Text = str; // text should be placed immediately
                else // else we those were either button or pov. So ask if pedal-opt was set
                {
                    // if pedal-opt on NOT is set
                    if (buttonAsPedal_checkBox.IsChecked != true)
                        input_textBox.Text = str; // text should be placed immediately	

                    // else: axis is disabled, ignore
                }
            }

            // if on any step 23 and 24(triggers) and Trigger-as-button selected
            if (currentStep == (int)XboxControls.Trigger_Left || currentStep == (int)XboxControls.Trigger_Right)
                if (triggerAsButton_radioButton.IsChecked == true)
                    input_textBox.Text = str;

            // if on step 7 or 8 (bumpers)
            if ((currentStep == (int)XboxControls.Bumper_Left || currentStep == (int)XboxControls.Bumper_Right) && buttonAsPedal_checkBox.IsChecked == false)
                input_textBox.Text = str;

            // if on step 25 (sniper-button)
            if (currentStep == (int)XboxControls.Sensitivity_Mode)
                input_textBox.Text = str;

            // if on any step from 11 to 18 (Dpad buttons)
            if (currentStep >= (int)XboxControls.Dpad_Up && currentStep <= (int)XboxControls.Dpad_DownRight)
                if (buttonAsPedal_checkBox.IsChecked == false)
                    input_textBox.Text = str;	// text should be placed immediately	
        }

        /// <summary>
        /// Finds the axis that moved furthest from the baseline recorded by InitAxes, which this
        /// method does not change. It then writes "Pedal ..." or "Axis ..." text when the current
        /// step accepts axis input. values must have the same entry layout as for InitAxes and at
        /// most eight entries.
        /// </summary>
        public void UpdateAxes(string[] values)
        {
            string[] deltaAxes = new string[8];
            int maxDiff, index;
            string negPos;

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Length > 0)
                {
                    string[] parts = values[i].Split(new char[] { ' ' });
                    deltaAxes[i] = parts[1];
                }
                else
                {
                    deltaAxes[i] = "";
                }
            }

            // find maximum changed axis
            maxDiff = 0;
            index = -1;
            negPos = "";
            for (int i = 0; i < values.Length; i++)
            {
                // skip empty strings
                if (axesValues[i] != null)
                    if (deltaAxes[i].Length > 0)
                        if (axesValues[i].Length > 0)
                        {
                            // convert
                            if (int.TryParse(deltaAxes[i], out int newAxis))
                            {
                                // 32768 is where POV is located
                                if (newAxis < 25000 || newAxis > 40000)
                                {
                                    // convert
                                    if (int.TryParse(axesValues[i], out int oldAxis))
                                    {
                                        // The sign gives the direction. With a baseline of 32767,
                                        // a reading of 0 gives diff -32767 and " [-]", and a
                                        // reading of 65535 gives +32768 and " [+]". Readings from
                                        // 25000 to 40000 inclusive were already skipped above.
                                        int diff = newAxis - oldAxis;
                                        int diffAbs = Math.Abs(diff);
                                        // if difference is the biggest
                                        if (diffAbs > maxDiff)
                                        {
                                            maxDiff = diffAbs;
                                            index = i;
                                            // The strict greater-than keeps the first axis on a
                                            // tie. Because maxDiff starts at 0, an axis that has
                                            // not moved is never chosen, and index stays -1.
                                            if (diff < 0) negPos = " [-]"; else negPos = " [+]";
                                        }
                                    }
                                }
                            }
                        }
            }

            // Button, bumper, stick-button and D-pad steps (0–18) accept an axis only when As
            // Pedal is checked, and then always as "Pedal ...".
            if (index > -1)
                if (currentStep >= (int)XboxControls.Button_A && currentStep <= (int)XboxControls.Dpad_DownRight)	// if set for the button
                    if (buttonAsPedal_checkBox.IsChecked == true)
                        input_textBox.Text = "Pedal " + axesNames[index] + negPos;

            // if on any step 23 and 24(triggers) and Trigger-as-button selected
            if (index > -1)
                if (currentStep == (int)XboxControls.Trigger_Left || currentStep == (int)XboxControls.Trigger_Right)
                    if (triggerAsButton_radioButton.IsChecked == true)
                        return; // this axis direction can not take effect to trigger-button assignment
            // if on step 25 (sniper-button)
            if (currentStep == (int)XboxControls.Sensitivity_Mode)
                return;
            // if on any step 19 and up
            if (index > -1)
                if (currentStep >= (int)XboxControls.Stick_Left_X)
                {
                    // Sticks (steps 19 to 22) always take an axis. On the trigger steps the
                    // prefix comes from the Trigger As radio buttons.
                    if (currentStep < (int)XboxControls.Trigger_Left || triggerAsAxis_radioButton.IsChecked == true)
                        input_textBox.Text = "Axis " + axesNames[index] + negPos;
                    else if (triggerAsPedal_radioButton.IsChecked == true)
                        input_textBox.Text = "Pedal " + axesNames[index] + negPos;
                }
        }

        /// <summary>
        /// Sets the shared ThemesManager theme name first, because GetBgBrush and GetHoverBrush are
        /// read right after it. The brushes are stored under resource keys that the window's XAML
        /// can refer to.
        /// </summary>
        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;
            Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
        }

        /// <summary>
        /// The message box is modal, so result is read only after the user answers. The window
        /// closes whichever answer is given.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            var customMsgBox = new CustomMsgBox(this, Translations.GetTextById(47, "Save configuration?"), "World of Joysticks", MessageBoxButton.YesNo, MessageBoxImage.Question);
            customMsgBox.ShowDialog();

            if (customMsgBox.result == MessageBoxResult.Yes)
            {
                // The range check covers currentStep still being -1 or outside Steps.
                if (currentStep >= 0 && currentStep < Steps.Length)
                    Steps[currentStep] = input_textBox.Text; // we just have to store texts (steps)
                Save = true; // save anyway
                SaveStepsToConfig();
            }
            else
                Save = false; // discard 			

            Close();
        }

        /// <summary>
        /// Also unchecks As Pedal, so the next button/POV press is accepted on the button-type
        /// steps.
        /// </summary>
        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = "";
            buttonAsPedal_checkBox.IsChecked = false;
        }

        /// <summary>
        /// A Button/POV assignment and a Pedal assignment exclude each other, so changing the
        /// checkbox removes the current text.
        /// </summary>
        private void buttonAsPedal_checkBox_Click(object sender, RoutedEventArgs e)
        {
            input_textBox.Clear();
            input_textBox.Focus();
        }

        /// <summary>
        /// Stores the step being left, builds the newly selected one and loads its saved text and
        /// comment. Next and Back both reach this method by changing SelectedIndex.
        /// </summary>
        private void Step_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            // Skips selection changes made before the combo is laid out, such as the one in the
            // constructor.
            if (comboBox.ActualHeight == 0)
                return;

            // Must run before SetupStepByIndex changes currentStep, or the text would be stored
            // under the new step.
            if (currentStep >= 0 && currentStep < Steps.Length) 
                Steps[currentStep] = input_textBox.Text; // we just have to store texts (steps)
            SetupStepByIndex(comboBox.SelectedIndex);
            if (currentStep <= (numOfSteps - 1))
            {
                input_textBox.Focus();
                // Loaded after SetupStepByIndex because SelectTriggerType there can fire the radio
                // handlers that clear input_textBox.
                input_textBox.Text = Steps[currentStep];
                comment_textBox.Text = Comments[currentStep];
                // Entering the last step copies the sensitivity radio buttons into the statics.
                // With Skip selected, this sets Steps[25] to null.
                if (currentStep == (numOfSteps - 1)) ReadRadioButtonsValues();
            }
        }

        /// <summary>
        /// Setting comment_textBox.Text in the selection handler also raises this event and writes
        /// back the same value.
        /// </summary>
        private void comment_textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Comments[currentStep] = comment_textBox.Text;
        }

        /// <summary>
        /// Enum.GetNames returns the names in order of value, so combo index i is XboxControls
        /// ordinal i. For example, "Stick_Left_X" is shown as "Stick Left X".
        /// </summary>
        private void AddStepsToCombo()
        {
            foreach(string str in Enum.GetNames(typeof(XboxControls)))
                step_comboBox.Items.Add(str.Replace('_',' '));
        }

        /// <summary>
        /// Converts one saved GridItem back into step text. It is the reverse of SaveStep.
        /// XboxGamepad must be a control name with spaces for underscores, optionally followed by "
        /// Inverted".
        /// </summary>
        private void LoadStep(GridItem item)
        {
            bool inverted = false;
            if (item.XboxGamepad.IndexOf(" Inverted") != -1)
                inverted = true;
            
            // _Items have to be correctly filled before this point
            string str = item.XboxGamepad.Replace(" Inverted","").Replace(" ","_"); // trim "Inverted" suffix and replace whitespace charachters if such exist
            // Enum.Parse throws when the name matches no XboxControls member.
            XboxControls xboxControl = (XboxControls)Enum.Parse(typeof(XboxControls), str);
            if (IsButton(item.Joystick) || IsPov(item.Joystick))
                Steps[(int)xboxControl] = item.Joystick; // assigned button or pov
            else
            {
                // stick X direction inversion
                if (xboxControl == XboxControls.Stick_Left_X || xboxControl == XboxControls.Stick_Right_X)
                    inverted = !inverted;
                // Non-button, non-POV text gets a marker: " [-]" normally and " [+]" when
                // inverted, with the X axes flipped first. For example, "Stick Left X" with "Axis
                // X" becomes "Axis X [+]", and "Stick Left Y Inverted" with "Axis Y" becomes "Axis
                // Y [+]".
                if (inverted)
                    Steps[(int)xboxControl] = item.Joystick + " [+]";
                else
                    Steps[(int)xboxControl] = item.Joystick + " [-]";
            }
            OverlayLines[(int)xboxControl] = item.OverlayLine; // overlay info
            OverlayRects[(int)xboxControl] = item.OverlayRect; // overlay info
            Comments[(int)xboxControl] = item.Comment; // comments (same position as overlay info)
        }

        /// <summary>
        /// The sensitivity settings are copied before the items are loaded. If two GridItems name
        /// the same control, the later one overwrites the earlier.
        /// </summary>
        private void LoadStepsFromConfig()
        {
            SensitivitySwitchType = deviceInfo.ConfigInfo.SensitivitySwitchType;
            SensitivitySwitchBehavior = deviceInfo.ConfigInfo.SensitivitySwitchBehavior;
            SensitivitySwitchStick = deviceInfo.ConfigInfo.SensitivitySwitchStick;
            foreach (GridItem item in deviceInfo.ConfigInfo.GridItems)
                LoadStep(item);
        }

        /// <summary>
        /// Sets currentStep, resets every optional control through HideAll and then shows what this
        /// step needs: image, prompt, Next/Done text and option groups. It does not store the
        /// previous step; callers do that first.
        /// </summary>
        private void SetupStepByIndex(int index)
        {
            currentStep = index;

            // hide everything that might have been left visible in previous step
            HideAll();

            if (index >= 1) back_button.IsEnabled = true;

            // As Pedal is offered on steps 0–18 only, since the sticks and triggers use their own
            // axis handling.
            if (index < (int)XboxControls.Stick_Left_X) buttonAsPedal_checkBox.Visibility = Visibility.Visible;
            if (index == (int)XboxControls.Button_A)
            {
                // The axis baseline is captured again each time step 0 is shown. Later axis moves
                // are measured from this snapshot.
                InitAxes(parentForm.GetInitialAxes());
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_A.jpg",UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button A");
                next_button.Content = Translations.GetTextById(122, "Next");
                input_textBox.Visibility = Visibility.Visible;
                // Step 0 loads its text and comment here because on the constructor path no
                // selection handler runs to do it.
                input_textBox.Text = Steps[currentStep];
                comment_textBox.Text = Comments[currentStep];
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_B)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_B.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button B");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_X)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_X.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button X");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Y)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_Y.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Y");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Start)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_Start.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Start");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Back)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_Back.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Back");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Guide)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_Guide.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Guide");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Bumper_Left)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_front_BumperLeft.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Bumper Left");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Bumper_Right)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_front_BumperRight.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Bumper Right");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.StickBtn_Left)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_StickBtnLeft.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Stick Button Left");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.StickBtn_Right)
            {
                buttonAsPedal_checkBox.Visibility = Visibility.Visible;
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_StickBtnRight.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Stick Button Right");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index >= (int)XboxControls.Dpad_Up && index <= (int)XboxControls.Dpad_DownRight)
            {
                // The image file name is built from the enum name. For example, ordinal 15 gives
                // "images/xbox_top_Dpad_UpLeft.jpg".
                XboxControls xb = (XboxControls)Enum.ToObject(typeof(XboxControls), index);
                string str = xb.ToString();
                next_button.Content = Translations.GetTextById(122, "Next");
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_" + str + ".jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(136, "Press the POV switch of your gamepad\nthat corresponds Xbox D-pad direction.");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Stick_Left_X)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_StickLeftX.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(143, "Push Right the Left Stick of your gamepad \nthat corresponds Xbox Stick Left X [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Stick_Left_Y)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_StickLeftY.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(141, "Push Down the Left Stick of your gamepad \nthat corresponds Xbox Stick Left Y [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Stick_Right_X)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_StickRightX.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(144, "Push Right the Right Stick of your gamepad \nthat corresponds Xbox Stick Right X [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Stick_Right_Y)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_top_StickRightY.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(142, "Push Down the Right Stick of your gamepad \nthat corresponds Xbox Stick Right Y [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Trigger_Left)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_front_TriggerLeft.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(145, "Push the Left Trigger/Button of your gamepad \nthat corresponds Xbox Trigger Left");
                next_button.Content = Translations.GetTextById(122, "Next");
                // Called before the group becomes visible, so the saved trigger mode is selected
                // when the step appears.
                SelectTriggerType(index);
                triggerAs_groupBox.Visibility = Visibility.Visible;
            }
            else if (index == (int)XboxControls.Trigger_Right)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_front_TriggerRight.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(146, "Push the Right Trigger/Button of your gamepad \nthat corresponds Xbox Trigger Right");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectTriggerType(index);
                triggerAs_groupBox.Visibility = Visibility.Visible;
            }
            else if (index == (int)XboxControls.Sensitivity_Mode)
            {
                img_panel.Source = new BitmapImage(new Uri("images/xbox_sniper.png", UriKind.Relative));
                // to fix horisonatal alignment
                img_panel.Margin = new Thickness(0, -14, 0, 60);
                text_label.Content = Translations.GetTextById(362, "Press the Button of your gamepad \nfor switching Sticks Sensitivity");
                // On this step, clicking Next stores the text, saves and closes the window (see
                // Next_button_Click).
                next_button.Content = Translations.GetTextById(54, "Done");
                sniper_groupBox.Visibility = Visibility.Visible;
                behavior_groupBox.Visibility = Visibility.Visible;
                stick_groupBox.Visibility = Visibility.Visible;
            }
            // "%" is replaced by the one-based step number, so index 0 shows "Step 1 from 26".
            step_label.Content = Translations.GetTextById(176, "Step % from").Replace("%", Convert.ToString(currentStep + 1)) + " " + numOfSteps;
        }

        /// <summary>
        /// Called at the start of every step setup. It also restores the image margin that the
        /// sensitivity step changes and disables Back, which SetupStepByIndex turns on again from
        /// step 1.
        /// </summary>
        private void HideAll()
        {
            triggerAs_groupBox.Visibility = Visibility.Hidden;
            sniper_groupBox.Visibility = Visibility.Hidden;
            behavior_groupBox.Visibility = Visibility.Hidden;
            stick_groupBox.Visibility = Visibility.Hidden;
            buttonAsPedal_checkBox.Visibility = Visibility.Hidden;
            back_button.IsEnabled = false;
            // to fix horisonatal alignment
            img_panel.Margin = new Thickness(0, 36, 0, 10);
        }

        /// <summary>
        /// Appends one GridItem for a step. Steps that are null or empty add nothing. The direction
        /// marker moves from the joystick text to an " Inverted" suffix on the control name, and X
        /// axes are flipped to match LoadStep.
        /// </summary>
        private void SaveStep(int index)
        {
            if (string.IsNullOrEmpty(Steps[index])) return;

            XboxControls xb = (XboxControls)Enum.ToObject(typeof(XboxControls), index);
            string str = xb.ToString().Replace("_"," ");

            // check if axis[-] or axis[+]
            int dir = GetAxisDirection(Steps[index]);

            // stick X inversion
            if (index == (int)XboxControls.Stick_Left_X || index == (int)XboxControls.Stick_Right_X)
            {
                // Round trip with LoadStep: Stick_Left_X "Axis X [+]" is read as positive, flipped
                // to negative and saved as ("Stick Left X", "Axis X"). Loading that item gives
                // back "Axis X [+]".
                if (dir == (int)OneAxisKindDirectionType.DIRECTION_POSITIVE) dir = (int)OneAxisKindDirectionType.DIRECTION_NEGATIVE;
                else if (dir == (int)OneAxisKindDirectionType.DIRECTION_NEGATIVE) dir = (int)OneAxisKindDirectionType.DIRECTION_POSITIVE;
            }

            // add a new gridItem element
            if (dir == (int)OneAxisKindDirectionType.DIRECTION_POSITIVE)
                deviceInfo.ConfigInfo.GridItems.Add(new GridItem(str + " Inverted", NoBraces(Steps[index]), Comments[index], OverlayLines[index], OverlayRects[index]));
            else if (dir == (int)OneAxisKindDirectionType.DIRECTION_NEGATIVE)
                deviceInfo.ConfigInfo.GridItems.Add(new GridItem(str, NoBraces(Steps[index]), Comments[index], OverlayLines[index], OverlayRects[index]));
            else
                deviceInfo.ConfigInfo.GridItems.Add(new GridItem(str, Steps[index], Comments[index], OverlayLines[index], OverlayRects[index]));
        }

        // this function copies all the step texts back into the Config-info structure
        private void SaveStepsToConfig()
        {
            // Runs first so that Skip can null Steps[25] before the loop, and so that the statics
            // copied next match the radio buttons.
            ReadRadioButtonsValues();
            deviceInfo.ConfigInfo.SensitivitySwitchType = SensitivitySwitchType;
            deviceInfo.ConfigInfo.SensitivitySwitchBehavior = SensitivitySwitchBehavior;
            deviceInfo.ConfigInfo.SensitivitySwitchStick = SensitivitySwitchStick;
            // GridItems is rebuilt from scratch in step order. Controls with empty steps get no
            // item, so they are absent from the saved config.
            deviceInfo.ConfigInfo.GridItems.Clear();
            // the strings inside GridItems should all be clean and without +,-,pov notations
            for (int i = 0; i < Steps.Length; i++)
                SaveStep(i);
        }
    }
}
