/*
 * Dialog that asks which axis groups (sticks, triggers, pedals) a chosen deadzone or anti-deadzone
 * should be applied to. The constructor shows the joystick name, ticks sticks by default and sets
 * the texts. Apply copies the three check boxes into Data and closes, Cancel clears all three
 * flags and closes, and the caller reads Data after the window has closed.
 */
using System.Windows;

namespace MeldaRa
{
    public partial class SelectAxesTypes : Window
    {
        AxesTypes data;
        private bool m_isAntiDeadzone = false ;

        public AxesTypes Data
        {
            get { return data; }
            set { data = value; }
        }

        public SelectAxesTypes( string joyName, bool isAntiDeadzone )
        {
            InitializeComponent();

            axesTypes_groupBox_text.Text = joyName;
            sticks_checkBox.IsChecked = true ;
            // Must be set before TranslateAll, which picks the title text from it.
            m_isAntiDeadzone = isAntiDeadzone;
            TranslateAll();
        }

        #region Button Events

        /// <summary>
        /// Presses on number boxes, combo boxes or buttons are left to those controls; DragMove is
        /// only called for the left button because WPF requires that button to be down.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.Source is NumericUpDown || e.Source is System.Windows.Controls.ComboBox || e.Source is System.Windows.Controls.Button)
            {
                return;
            }
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Apply_button_Click(object sender, RoutedEventArgs e)
        {
            // Each cast assumes the check box is ticked or unticked; a null IsChecked would throw
            // here.
            data.sticks = (bool)sticks_checkBox.IsChecked;
            data.triggers = (bool)triggers_checkBox.IsChecked;
            data.pedals  = (bool)pedals_checkBox.IsChecked;
            this.Close();
        }

        #endregion

        #region Other Methods

        private void TranslateAll()
        {
            if ( m_isAntiDeadzone )
                title_label.Content = Translations.GetTextById(460, "Apply Selected Anti-Deadzone To");
            else
                title_label.Content = Translations.GetTextById(459, "Apply Selected Deadzone To");
            cancel_button.Content = Translations.GetTextById(433, "Cancel");
            apply_button.Content = Translations.GetTextById(461, "Apply");

            sticks_checkBox.Content = Translations.GetTextById(468, "Sticks");
            triggers_checkBox.Content = Translations.GetTextById(469, "Triggers");
            pedals_checkBox.Content = Translations.GetTextById(464, "Pedals");
        }

        private void ApplyTheme(string name)
        {
            // Writes the shared static theme name first, then stores the two brushes under the
            // ThemeBgColor and ThemeHoverColor keys of this window's resources.
            ThemesManager.currentThemeName = name;
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
        }

        #endregion

        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing every flag tells the caller that nothing was chosen.
            data.sticks = false ;
            data.triggers = false;
            data.pedals = false;
            this.Close();
        }
    }
}
