/*
 * Dialog that edits the sensitivity percentages of one joystick: first and second X and Y values
 * for each stick, plus one value per trigger or pedal. The constructor keeps the given
 * SensitivityStruct and joystick name and sets all texts. Each number box then fills itself from
 * that struct when it raises FullyLoaded, and a stick's second-value boxes are disabled when no
 * switch is set or the switch names the other stick. Close_Button_Click copies all ten boxes back
 * and closes, and the caller reads the result through GetUpdatedValues.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MeldaRa
{
    public partial class Sensitivity : Window
    {
        /// <summary>
        /// Holds the values shown in the boxes; the FullyLoaded handlers read it, and only
        /// Close_Button_Click overwrites it.
        /// </summary>
        private SensitivityStruct m_SensitivityStruct;
        /// <summary>
        /// Used only for the group title; a null name passed to the constructor still concatenates
        /// as an empty string.
        /// </summary>
        private string m_JoystickName = "";

        #region Constructors

        public Sensitivity(SensitivityStruct sensitivityStruct, string joyName)
        {
            InitializeComponent();

            m_SensitivityStruct = sensitivityStruct;
            m_JoystickName = joyName;

            TranslateAll();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the stored struct, which holds the edited values only after Close_Button_Click
        /// has run; if the window is closed any other way, it returns what the constructor
        /// received.
        /// </summary>
        public SensitivityStruct GetUpdatedValues()
        {
            return this.m_SensitivityStruct;
        }

        #endregion

        #region Windows UI

        #region Buttons And Labels

        /// <summary>
        /// Same rule as the axes dialog: presses on number boxes, combo boxes and buttons are not
        /// turned into a window drag.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.Source is NumericUpDown || e.Source is ComboBox || e.Source is Button)
            {
                return;
            }
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }

        #endregion

        #endregion

        #region Private Methods

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the fixed Red theme, which also changes the static
            // ThemesManager.currentThemeName for all code that uses it.
            ApplyTheme("Red");
        }
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // All ten values are copied, including disabled second-value boxes, which still hold
            // what their FullyLoaded handler loaded, so locked values are written back unchanged.
            m_SensitivityStruct.left_X1 = left_X1_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_Y1 = left_Y1_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_X2 = left_X2_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_Y2 = left_Y2_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_X1 = right_X1_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_Y1 = right_Y1_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_X2 = right_X2_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_Y2 = right_Y2_numericUpDown.CurrentValue;
            
            m_SensitivityStruct.left_Trigger = leftTrigger_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_Trigger = rightTrigger_numericUpDown.CurrentValue; 
            this.Close();
        }

        /// <summary>
        /// Writes the theme name before fetching the brushes, and stores them under ThemeBgColor
        /// and ThemeHoverColor in this window's resources.
        /// </summary>
        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void TranslateAll()
        {
            #region Main Group

            // Example: for the joystick name Pad 1, the title is Pad 1, then a spaced hyphen, then
            // the text for id 449.
            sensitivity_groupBox_text.Text = m_JoystickName + " - " + Translations.GetTextById(449, "Sensitivity");

            #endregion

            #region Left

            leftStick_groupBox_text.Text = Translations.GetTextById(378, "Left Stick ( % )");
            rightStick_groupBox_text.Text = Translations.GetTextById(384, "Right Stick ( % )");
            leftTrigger_label.Content = Translations.GetTextById(450, "Left Trigger or Pedal ( % )");
            rightTrigger_label.Content = Translations.GetTextById(451, "Right Trigger or Pedal ( % )");
            #endregion

            #region Tooltips

            leftTrigger_numericUpDown.ToolTip = Translations.GetTextById(409, "Sensitivity of the Left Trigger or the Left Pedal (%)");
            rightTrigger_numericUpDown.ToolTip = Translations.GetTextById(410, "Sensitivity of the Right Trigger or the Right Pedal (%)");

            left_X1_numericUpDown.ToolTip = Translations.GetTextById(370, "First sensitivity for X Axis of Left Stick (%)");
            left_Y1_numericUpDown.ToolTip = Translations.GetTextById(372, "First sensitivity for Y Axis of Left Stick (%)");
            left_X2_numericUpDown.ToolTip = Translations.GetTextById(373, "Second sensitivity for X Axis of Left Stick (%)");
            left_Y2_numericUpDown.ToolTip = Translations.GetTextById(368, "Second sensitivity for Y Axis of Left Stick (%)");

            right_X1_numericUpDown.ToolTip = Translations.GetTextById(369, "First sensitivity for X Axis of Right Stick (%)");
            right_Y1_numericUpDown.ToolTip = Translations.GetTextById(371, "First sensitivity for Y Axis of Right Stick (%)");
            right_X2_numericUpDown.ToolTip = Translations.GetTextById(376, "Second sensitivity for X Axis of Right Stick (%)");
            right_Y2_numericUpDown.ToolTip = Translations.GetTextById(377, "Second sensitivity for Y Axis of Right Stick (%)");
            #endregion

            leftTrigger_label.Content = Translations.GetTextById(450, "Left Trigger or Pedal ( % )");
            rightTrigger_label.Content = Translations.GetTextById(451, "Right Trigger or Pedal ( % )");
        }

        #endregion

        #region Numeric UpDowns

        #region Left Stick
        private void Left_X1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            // Runs on the box's FullyLoaded event, so it needs m_SensitivityStruct to be set
            // already by the constructor; the other handlers below follow the same pattern.
            left_X1_numericUpDown.CurrentValue = m_SensitivityStruct.left_X1;
        }

        private void Left_Y1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_Y1_numericUpDown.CurrentValue = m_SensitivityStruct.left_Y1;
        }

        private void Left_X2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_X2_numericUpDown.CurrentValue = m_SensitivityStruct.left_X2;
            // The second left-stick values are locked when no sensitivity switch is assigned or the
            // switch targets the right stick.
            if (m_SensitivityStruct.sensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || m_SensitivityStruct.sensitivitySwitchStick == DeviceConfigData.SENS_SW_STICK.Right)
                left_X2_numericUpDown.IsEnabled = false ;
        }

        private void Left_Y2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_Y2_numericUpDown.CurrentValue = m_SensitivityStruct.left_Y2;
            // Same lock as the X2 box, so both second left values are enabled or disabled
            // together.
            if (m_SensitivityStruct.sensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || m_SensitivityStruct.sensitivitySwitchStick == DeviceConfigData.SENS_SW_STICK.Right)
                left_Y2_numericUpDown.IsEnabled = false;
        }
        #endregion

        #region Right Stick
        private void Right_X1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            // The first right-stick values are never locked.
            right_X1_numericUpDown.CurrentValue = m_SensitivityStruct.right_X1;
        }

        private void Right_Y1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_Y1_numericUpDown.CurrentValue = m_SensitivityStruct.right_Y1;
        }

        private void Right_X2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_X2_numericUpDown.CurrentValue = m_SensitivityStruct.right_X2;
            // This mirrors the left stick: the box is locked when no switch is assigned or when the
            // switch targets the left stick.
            if (m_SensitivityStruct.sensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || m_SensitivityStruct.sensitivitySwitchStick == DeviceConfigData.SENS_SW_STICK.Left)
                right_X2_numericUpDown.IsEnabled = false;
       }

        private void Right_Y2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_Y2_numericUpDown.CurrentValue = m_SensitivityStruct.right_Y2;
            // Same lock as right X2. For example, with a switch type other than Skip and the
            // switch on the left stick, both right second values are disabled while the left ones
            // stay editable.
            if (m_SensitivityStruct.sensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || m_SensitivityStruct.sensitivitySwitchStick == DeviceConfigData.SENS_SW_STICK.Left)
                right_Y2_numericUpDown.IsEnabled = false;
        }
        #endregion

        #region Triggers And Pedals
        private void LeftTrigger_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            // Trigger and pedal boxes have no lock condition and always stay editable.
            leftTrigger_numericUpDown.CurrentValue = m_SensitivityStruct.left_Trigger;
        }

        private void RightTrigger_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            rightTrigger_numericUpDown.CurrentValue = m_SensitivityStruct.right_Trigger;
        }

        #endregion

        #endregion
    }
}
