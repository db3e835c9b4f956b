/*
 * A WPF dialog used in place of the standard message box. The constructor fills in the title,
 * text, button layout and icon. Each button handler stores its answer in the public result field
 * and closes the window, and the caller reads result afterwards. On load, the window applies the
 * "Red" theme and grows to fit long text. The window can be dragged with the left mouse button
 * anywhere except on a button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MeldaRa
{
    public partial class CustomMsgBox : Window
    {
        /// <summary>
        /// Any close that does not go through a button handler leaves OK, even on a Yes/No dialog.
        /// </summary>
        public MessageBoxResult result = MessageBoxResult.OK;

        public CustomMsgBox(Window owner, string text, string title, MessageBoxButton btn, MessageBoxImage img)
        {
            InitializeComponent();
            if (owner != null)
            {
                this.Owner = owner;
            }
            msgBox_groupBox_text.Text = title;
            msgBox_Text.Text = text;
            // Every value other than OK gets the two-button Yes/No layout, including OKCancel.
            if (btn == MessageBoxButton.OK)
            {
                left_button.Visibility = Visibility.Collapsed;
                right_button.Visibility = Visibility.Collapsed;
            }
            else // MessageBoxButton.YesNo
            {
                center_button.Visibility = Visibility.Collapsed;
            }
            // Because of the enum's aliases, Error and Stop match Hand, and Warning matches
            // Exclamation. Asterisk and anything unmatched get the info icon.
            switch (img)
            {
                case MessageBoxImage.Question:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/question.png", UriKind.Relative));
                    break;
                case MessageBoxImage.Exclamation:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/warning.png", UriKind.Relative));
                    break;
                case MessageBoxImage.Hand:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/error.png", UriKind.Relative));
                    break;
                default: // MessageBoxImage.Information
                    msgBox_Image.Source = new BitmapImage(new Uri("images/info.png", UriKind.Relative));
                    break;
            }
        }

        private void Left_button_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Yes;
            this.Close();
        }

        private void Center_button_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.OK;
            this.Close();
        }

        private void Right_button_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.No;
            this.Close();
        }

        private void ApplyTheme(string name)
        {
            // The name is stored on ThemesManager before both brushes are fetched. The brushes
            // then replace this window's resources under those keys.
            ThemesManager.currentThemeName = name;
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
            // For example, a label 150 high gives a diff of 40. The window and group box grow by
            // 40, and the centre button moves down by 40. Shorter labels are fixed at 110.
            double defTextHeight = 110;
            if (this.textLabel.ActualHeight > defTextHeight)
            {
                double diff = this.textLabel.ActualHeight - defTextHeight;
                this.Height += diff;
                this.msgBox_groupBox.Height += diff;
                this.center_button.Margin = new Thickness(0, diff, 0, 0);
            }
            else
            {
                this.textLabel.Height = 110;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses that start on a button are skipped, so clicking a button does not begin a
            // drag.
            if (e.Source is System.Windows.Controls.Button) { return; }

            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
