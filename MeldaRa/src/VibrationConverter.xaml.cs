/*
 * Dialog that edits a vibration setting stored as three underscore-joined values: gain, magnitude
 * and effect flags. The caller creates it with a device name, which becomes the group title. The
 * caller may assign Data to preload the three combo boxes and reads Data after the window closes.
 * The Done button rebuilds the string from the combo boxes before closing.
 */
using System.Windows;
using System.Windows.Input;

namespace MeldaRa
{
    public partial class VibrationConverter 
    {
        private string data = "";
        public string Data
        {
            get { return data;}
            set
            {
                string[] splited_data;
                data = value;
                // The value needs at least three parts, and any extra parts are ignored. For
                // example, "50_100_2" puts 50, 100 and 2 into the gain, magnitude and effect
                // boxes.
                splited_data = data.Split('_');
                gain_comboBox.Text=splited_data[0];
                magnitude_comboBox.Text = splited_data[1];
                effectFlags_comboBox.Text = splited_data[2];
            } 
         
        }

        public VibrationConverter(string joyName)
        {
            InitializeComponent();
            converter_groupBox_text.Text = joyName;
            TranslateAll();

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the value controls and buttons must not start a window drag. The check
            // uses the source's type.
            if( e.Source is NumericUpDown)
            {
                return;
            }
            if (e.Source is System.Windows.Controls.ComboBox || e.Source is System.Windows.Controls.Button)
            {
                return;
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Done_button_Click(object sender, RoutedEventArgs e)
        {
            // Writes the backing field directly, so the combo boxes are not reassigned. Closing
            // the window any other way leaves Data as it was last set.
            data = gain_comboBox.Text + "_" + magnitude_comboBox.Text + "_" +effectFlags_comboBox.Text;
            Close();
        }

        #region Design

        private void TranslateAll()
        {
            gain_label.Content = Translations.GetTextById(84, "Gain");
            magnitude_label.Content = Translations.GetTextById(108, "Magnitude");
            effect_label.Content = Translations.GetTextById(59, "Effect");
            done_button.Content = Translations.GetTextById(54, "Done");
        }

        private void ApplyTheme(string name)
        {
            // Sets the theme name shared through ThemesManager before reading its brushes, so both
            // brushes belong to that theme, and other code reading the name sees the change too.
            ThemesManager.currentThemeName = name;
            Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }
        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
        }

        #endregion
    }
}
