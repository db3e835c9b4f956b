/*
 * A WPF window that edits overlay display settings and places help labels for a device's mapping
 * rows over that device's image. Settings enter and leave through Data as one underscore-separated
 * string, and Done rebuilds that string in the same field order. The Data setter fills the check
 * boxes and holds the two opacities until their numeric controls finish loading. When the canvas
 * loads, a Help_Item is created for each mapping row with an overlay rectangle, kept in helpItems
 * at the same index as the row and both combo boxes. Buttons add, remove, attach and detach the
 * selected row's label, edits set IsChanged, and the layout can be exported as PNG.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Input.Cursors;

namespace MeldaRa
{
    /// <summary>
    /// Interaction logic for Overlay.xaml
    /// </summary>
    public partial class Overlay : Window
    {
        /// <summary>
        /// Opacity values parsed by Data, held until the numeric controls raise FullyLoaded.
        /// </summary>
        private int m_opacity_settings;
        private int m_opacity_help;
        private readonly bool m_isJoyAvailable;
        private readonly MelraRenDeviceInfo m_selDeviceInfo;
        private string m_data = "";
        /// <summary>
        /// True while waiting for a click on the image to attach the selected label.
        /// UpdateButtonsEnabled clears it.
        /// </summary>
        private bool m_isAttachment;
        /// <summary>
        /// Parallel to GridItems and both combo boxes; a null entry means that row has no label.
        /// </summary>
        private Help_Item[] helpItems;
        /// <summary>
        /// Last folder picked in the image dialog, reused for the next one. When empty, the dialog
        /// opens in the default config folder.
        /// </summary>
        private string openFileDialogInitialDirectory = "";
        private readonly string m_configFolder = "";
        /// <summary>
        /// Static, so the chosen colour outlives this window and is shared by every Overlay.
        /// </summary>
        public static RgbColor TextColorRGB = new RgbColor(255, 255, 255);
        /// <summary>
        /// Window handle passed to the native colour dialog. It is set once content has rendered
        /// and is zero before that.
        /// </summary>
        private nint Handle;
        private bool m_isChanged;

        /// <summary>
        /// Native colour picker. It takes an owner handle, a colour in Win32 form and a UTF-16
        /// title, and its result is read back as a Win32 colour.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("melrarenHelper.dll")]
        public static extern int GetColor(nint hwnd, int color, byte[] title);

        public bool IsChanged
        {
            get => m_isChanged;
            set => m_isChanged = value;
        }

        public string Data
        {
            get => m_data;
            set
            {
                m_data = value;
                // Six fields are expected, for example "True_False_True_True_80_60": cpu, gpu and
                // joy check states, help visibility, settings opacity and help opacity, in the
                // order Done writes them.
                string[] v = m_data.Split('_');
                if (v.Length > 0)
                {
                    cpu_checkBox.IsChecked = Convert.ToBoolean(v[0]);
                    gpu_checkBox.IsChecked = Convert.ToBoolean(v[1]);
                    joy_checkBox.IsChecked = Convert.ToBoolean(v[2]);
                    help_visibility_checkBox.IsChecked = Convert.ToBoolean(v[3]);
                    // Opacities are only stored here; the numeric controls receive them in their
                    // FullyLoaded handlers, so Data must be set before those controls load.
                    m_opacity_settings = Convert.ToInt32(v[4]);
                    m_opacity_help = Convert.ToInt32(v[5]);
                }
            }
        }
        public Overlay(bool isJoyAvailable, MelraRenDeviceInfo selDeviceInfo, string configFolder)
        {
            InitializeComponent();
            m_configFolder = configFolder;
            m_isJoyAvailable = isJoyAvailable;
            m_selDeviceInfo = selDeviceInfo;
            TranslateAll();
        }

        private void TranslateAll()
        {
            settings_groupBox_text.Text = Translations.GetTextById(412, "Information");
            help_groupBox_text.Text = Translations.GetTextById(89, "Help");
            joy_checkBox.Content = Translations.GetTextById(96, "Joystick");
            done_button.Content = Translations.GetTextById(54, "Done");
            opacity_label.Content = Translations.GetTextById(413, "Opacity(%)");
            help_opacity_label.Content = opacity_label.Content;
            help_visibility_checkBox.Content = Translations.GetTextById(415, "Visibility");
            image_button.Content = Translations.GetTextById(414, "Image");
            add_button.Content = Translations.GetTextById(416, "Add");
            remove_button.Content = Translations.GetTextById(417, "Remove");
            attach_button.Content = Translations.GetTextById(418, "Attach");
            detach_button.Content = Translations.GetTextById(419, "Detach");
            save_button.Content = Translations.GetTextById(420, "Save as PNG");
            textColor_button.Content = Translations.GetTextById(447, "Text Color");
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reads Name by reflection so any element type can be checked. A press on an element
            // named CurrentLabel is left to that element instead of dragging the window.
            System.Reflection.PropertyInfo pi = e.Source.GetType().GetProperty("Name");
            if ((pi != null && pi.GetValue(e.Source, null).ToString() == "CurrentLabel"))
            {
                return;
            }
            // Only the left button starts a drag, since DragMove needs that button held down.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Done_button_Click(object sender, RoutedEventArgs e)
        {
            // Fields go in the order the Data setter parses them, so a change to one side needs
            // the same change to the other.
            m_data = cpu_checkBox.IsChecked + "_" + gpu_checkBox.IsChecked + "_" + joy_checkBox.IsChecked +
                "_" + help_visibility_checkBox.IsChecked + "_" + opacity_numericUpDown.CurrentValue + "_" + help_opacity_numericUpDown.CurrentValue;
            Close();
        }

        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;

            // Theme brushes are stored as window resources under these keys, for elements that
            // reference them.
            Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
            // With no device there is no image or mapping to edit, so the image and export buttons
            // are disabled and nothing else is built.
            if (m_selDeviceInfo == null)
            {
                image_button.IsEnabled = false;
                save_button.IsEnabled = false;
                return;
            }
            try
            {
                if (m_configFolder != "")
                {
                    // The image path is the config folder plus the stored file name, matching how
                    // Image_button_Click copies and records it. A missing file or a load error
                    // leaves the image empty.
                    string imageFile = m_configFolder + "\\" + m_selDeviceInfo.GetImage();
                    if (File.Exists(imageFile))
                    {
                        joy_image.Source = new BitmapImage(new Uri(imageFile, UriKind.Absolute));
                    }
                }
            }
            catch { }

            joy_comboBox.Items.Clear();
            if (m_selDeviceInfo != null)
            {
                foreach (GridItem g in m_selDeviceInfo.ConfigInfo.GridItems)
                {
                    joy_comboBox.Items.Add(g.Joystick);
                    comment_comboBox.Items.Add(g.Comment);
                }
                // Sized to the row count so indexes line up with the combo boxes. Rows without an
                // OverlayRect stay null until Add creates their label.
                helpItems = new Help_Item[comment_comboBox.Items.Count];
                for (int i = 0; i < comment_comboBox.Items.Count; i++)
                {
                    if (m_selDeviceInfo.ConfigInfo.GridItems[i].OverlayRect != "")
                    {
                        // Each label reports Selected, which syncs the combo boxes, and Dragged,
                        // which marks a change.
                        helpItems[i] = new Help_Item(layout_grid, i, m_selDeviceInfo.ConfigInfo);
                        helpItems[i].Selected += HelpItemSelected;
                        helpItems[i].Dragged += HelpItemDragged;
                    }
                }
            }
            // Selecting row 0 runs the combo handlers, which set the buttons and highlight for the
            // first row.
            joy_comboBox.SelectedIndex = 0;
        }

        private void Joy_checkBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a joystick this option is forced off and locked, overriding any state that
            // Data set earlier.
            if (!m_isJoyAvailable)
            {
                joy_checkBox.IsChecked = false;
                joy_checkBox.IsEnabled = false;
            }
        }

        private void Opacity_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            opacity_numericUpDown.CurrentValue = m_opacity_settings;
        }

        private void Joy_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The two combo boxes mirror each other's index. The exchange stops because assigning
            // the index a box already has raises no further selection change.
            comment_comboBox.SelectedIndex = joy_comboBox.SelectedIndex;
        }

        /// <summary>
        /// Highlights only the label of the selected row and clears the rest, skipping rows that
        /// have no label.
        /// </summary>
        private void SetSelectionColors()
        {
            for (int i = 0; i < helpItems.Length; i++)
            {
                if (helpItems[i] != null)
                {
                    if (i == joy_comboBox.SelectedIndex)
                    {
                        helpItems[i].SetSelection(true);
                    }
                    else
                    {
                        helpItems[i].SetSelection(false);
                    }
                }
            }
        }

        private void Comment_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            joy_comboBox.SelectedIndex = comment_comboBox.SelectedIndex;
            UpdateButtonsEnabled();
            SetSelectionColors();
        }

        /// <summary>
        /// Also cancels a pending attach. With no label only Add is usable; with a label, Remove is
        /// usable plus either Attach or Detach, depending on whether the label is attached.
        /// </summary>
        private void UpdateButtonsEnabled()
        {
            joy_image.Cursor = Cursors.Arrow;
            m_isAttachment = false;
            if (helpItems[comment_comboBox.SelectedIndex] == null)
            {
                add_button.IsEnabled = true;
                remove_button.IsEnabled = false;
                attach_button.IsEnabled = false;
                detach_button.IsEnabled = false;
            }
            else
            {
                add_button.IsEnabled = false;
                remove_button.IsEnabled = true;
                if (helpItems[comment_comboBox.SelectedIndex].IsAttached())
                {
                    attach_button.IsEnabled = false;
                    detach_button.IsEnabled = true;
                }
                else
                {
                    attach_button.IsEnabled = true;
                    detach_button.IsEnabled = false;
                }
            }
            SetSelectionColors();
        }

        private void Add_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] == null)
            {
                // Creates the label for the selected row and wires the same handlers as on load.
                helpItems[comment_comboBox.SelectedIndex] = new Help_Item(layout_grid, comment_comboBox.SelectedIndex, m_selDeviceInfo.ConfigInfo);
                helpItems[comment_comboBox.SelectedIndex].Selected += HelpItemSelected;
                helpItems[comment_comboBox.SelectedIndex].Dragged += HelpItemDragged;
            }
            UpdateButtonsEnabled();
            m_isChanged = true;
        }

        private void Remove_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] != null)
            {
                helpItems[comment_comboBox.SelectedIndex].Remove();
                // Null marks the row as label-free again, which re-enables Add.
                helpItems[comment_comboBox.SelectedIndex] = null;
            }
            UpdateButtonsEnabled();
            m_isChanged = true;
        }

        private void Attach_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] != null)
            {
                // Enters attach mode; the next left click on the image completes it.
                joy_image.Cursor = Cursors.Cross;
                m_isAttachment = true;
            }
            m_isChanged = true;
        }

        private void Joy_image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((helpItems[comment_comboBox.SelectedIndex] != null) && m_isAttachment)
            {
                // The click position is taken relative to joy_image, so the attachment point is in
                // image coordinates. UpdateButtonsEnabled then leaves attach mode.
                helpItems[comment_comboBox.SelectedIndex].Attach(e.GetPosition(joy_image));
                UpdateButtonsEnabled();
            }
        }

        private void Detach_button_Click(object sender, RoutedEventArgs e)
        {
            if (helpItems[comment_comboBox.SelectedIndex] != null)
            {
                helpItems[comment_comboBox.SelectedIndex].Detach();
            }
            UpdateButtonsEnabled();
            m_isChanged = true;
        }

        private void Save_button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".png",
                FileName = m_selDeviceInfo.GetName() + "_Mapping" + ".png",
                Filter = "Images(*.png) | *.png;"
            };

            // Always opens in the fixed config folder under local application data.
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MelraRen XInput Emulator\\Config\\";

            if (saveFileDialog.ShowDialog() == true)
            {
                System.Windows.Media.Brush backupBackground = layout_grid.Background;
                try
                {
                    // Renders the grid at its current size at 96 DPI, so the PNG's pixel size
                    // equals its layout size in device-independent units.
                    int img_height = (int)layout_grid.ActualHeight;
                    int img_width = (int)layout_grid.ActualWidth;

                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap(img_width, img_height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                    // The export uses a white background and black text for the selected label.
                    // Both are put back after saving, or after a failed save.
                    layout_grid.Background = System.Windows.Media.Brushes.White;

                    if (comment_comboBox.SelectedIndex >= 0 && helpItems[comment_comboBox.SelectedIndex] != null)
                    {
                        helpItems[comment_comboBox.SelectedIndex].SetTextColor(Colors.Black);
                    }

                    // Applies the background and text colour changes before rendering, so the
                    // image shows them.
                    layout_grid.UpdateLayout();
                    renderBitmap.Render(layout_grid);

                    BitmapEncoder pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                    // File.Create replaces any existing file with that name.
                    using (Stream fileStream = File.Create(saveFileDialog.FileName))
                    {
                        pngEncoder.Save(fileStream);
                    }
                }
                catch (Exception ex)
                {
                    Utils.Error_log(ex);
                    CustomMsgBox cmb = new CustomMsgBox(this, ex.Message, "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Hand);
                    cmb.ShowDialog();
                }
                finally
                {
                    layout_grid.Background = backupBackground;
                    // The selected label's text is set to white here, whatever colour it had
                    // before the export.
                    if (comment_comboBox.SelectedIndex >= 0 && helpItems[comment_comboBox.SelectedIndex] != null)
                    {
                        helpItems[comment_comboBox.SelectedIndex].SetTextColor(Colors.White);
                    }
                }

            }
        }

        private void HelpItemSelected(object sender, EventArgs e)
        {
            Help_Item helpItem = sender as Help_Item;
            // Clicking a label selects its row; the combo handlers then update the buttons and
            // highlight.
            comment_comboBox.SelectedIndex = helpItem.GetIndex();
        }

        private void HelpItemDragged(object sender, EventArgs e)
        {
            m_isChanged = true;
        }

        private void Image_button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".png",
                FileName = "",
                Filter = "Images (*.jpg, *.png, *.bmp, *.gif) | *.jpg; *.png; *.bmp; *.gif"
            };
            if (openFileDialogInitialDirectory == "")
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MelraRen XInput Emulator\\Config\\";
            }
            else
            {
                dlg.InitialDirectory = openFileDialogInitialDirectory;
            }
            dlg.FileName = "";
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // Remembers the chosen file's folder for the next dialog.
                    dlg.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
                    openFileDialogInitialDirectory = dlg.InitialDirectory;
                    joy_image.Source = new BitmapImage(new Uri(dlg.FileName, UriKind.Absolute));
                    // Copies the image into the config folder, overwriting a file of the same
                    // name, unless it was picked from there. Only the file name is stored, which
                    // Canvas_Loaded joins with the folder to rebuild the path.
                    string destFile = m_configFolder + "\\" + Path.GetFileName(dlg.FileName);
                    if (dlg.FileName != destFile)
                    {
                        File.Copy(dlg.FileName, destFile, true);
                    }
                    m_selDeviceInfo.SetImage(Path.GetFileName(dlg.FileName));
                    m_isChanged = true;
                }
                catch (Exception ex)
                {
                    Utils.Error_log(ex);
                    CustomMsgBox cmb = new CustomMsgBox(this, ex.Message, "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Hand);
                    cmb.ShowDialog();
                }
            }
        }

        private void Help_visibility_checkBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_isJoyAvailable)
            {
                // Without a joystick, help visibility is forced off and locked, overriding the
                // value from Data.
                help_visibility_checkBox.IsChecked = false;
                help_visibility_checkBox.IsEnabled = false;
            }
        }

        private void Help_opacity_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            help_opacity_numericUpDown.CurrentValue = m_opacity_help;
        }

        private void textColor_button_Click(object sender, RoutedEventArgs e)
        {
            System.Drawing.Color color = System.Drawing.Color.FromArgb(255, TextColorRGB.R, TextColorRGB.G, TextColorRGB.B);
            string str = Translations.GetTextById(470, "Select Text Color");
            byte[] titleBytes = (new UnicodeEncoding()).GetBytes(str);
            // Converts the colour to Win32 form for the native call and back again; the title goes
            // in as UTF-16 bytes.
            System.Drawing.Color resultColor = ColorTranslator.FromWin32(GetColor(Handle, ColorTranslator.ToWin32(color), titleBytes));
            TextColorRGB = new RgbColor(resultColor.R, resultColor.G, resultColor.B);

            System.Windows.Media.Color mc = System.Windows.Media.Color.FromRgb(resultColor.R, resultColor.G, resultColor.B);
            // The swatch beside the button shows the newly chosen colour.
            textColor_border.Background = new SolidColorBrush(mc);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The native handle exists only once the window is shown, so it is read here rather
            // than in the constructor.
            Handle = new WindowInteropHelper(overlay_window).Handle;
            System.Windows.Media.Color mc = System.Windows.Media.Color.FromRgb(TextColorRGB.R, TextColorRGB.G, TextColorRGB.B);
            textColor_border.Background = new SolidColorBrush(mc);
        }
    }
}
