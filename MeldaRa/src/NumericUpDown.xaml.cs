/*
 * Code-behind for an integer spin control. On load it parses Params as "width,min,max,initial" to
 * size the text box and set the range. On every edit it then forces the text back into [min, max]
 * and raises TextChanged. The Up and Down buttons and the arrow keys step the value by one, and
 * the arrow keys also hold the buttons' pressed look through reflection while the key is down.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace MeldaRa
{
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// Stays false until the Loaded handler has parsed Params, and until then sets of
        /// CurrentValue are ignored.
        /// </summary>
        bool isLoaded = false;

        public event EventHandler TextChanged;

        /// <summary>
        /// Raised once Params is applied, so subscribers can set CurrentValue safely from this
        /// point.
        /// </summary>
        public event EventHandler FullyLoaded;

        public static readonly DependencyProperty ParamsProperty = DependencyProperty.Register("Params", typeof(string), typeof(NumericUpDown));

        public string Params
        {
            get { return (string)GetValue(ParamsProperty); }
            set { SetValue(ParamsProperty, value); }
        }

        int minValue, maxValue, curValue;

        public int CurrentValue
        {
            get
            {
                return curValue;
            }
            set
            {
                if (isLoaded)
                {
                    // Setting Text re-enters the TextChanged handler, which clamps the value. For
                    // example, with max 10, setting 15 first stores 15, then the text becomes "10"
                    // and curValue ends as 10, and TextChanged is raised twice.
                    curValue = value;
                    NUDTextBox.Text = curValue.ToString();
                }
            }
        }

        public NumericUpDown()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        private void NUDButtonUP_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (NUDTextBox.Text != "")
                value = Convert.ToInt32(NUDTextBox.Text);
            else
                value = 0;
            // At the maximum a click does nothing, and empty text counts as 0. The new text then
            // goes through the clamping in the TextChanged handler.
            if (value < maxValue)
                this.NUDTextBox.Text = Convert.ToString(value + 1);
        }

        private void NUDButtonDown_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (NUDTextBox.Text != "")
                value = Convert.ToInt32(NUDTextBox.Text);
            else
                value = 0;
            if (value > minValue)
                this.NUDTextBox.Text = Convert.ToString(value - 1);
        }

        private void NUDTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                NUDButtonUP.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                // IsPressed has a non-public setter, so it is invoked by reflection to show the
                // pressed look while the key is held; PreviewKeyUp clears it again.
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(NUDButtonUP, new object[] { true });
            }
            if (e.Key == Key.Down)
            {
                NUDButtonDown.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(NUDButtonDown, new object[] { true });
            }
        }

        private void NUDTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Params must hold at least four comma-separated integers: width, minimum, maximum and
            // initial value. For example, "60,0,100,25" gives a 60-wide box with range 0..100
            // showing 25. Missing or non-numeric parts throw here.
            string[] arr = Params.Split(',');

            NUDTextBox.Width = Convert.ToInt32(arr[0]);
            // Keeps the first grid column as wide as the text box.
            MyGrid.ColumnDefinitions[0].Width = new GridLength(NUDTextBox.Width);

            minValue = Convert.ToInt32(arr[1]);
            maxValue = Convert.ToInt32(arr[2]);
            curValue = Convert.ToInt32(arr[3]);

            NUDTextBox.Text = curValue.ToString();

            isLoaded = true;

            FullyLoaded?.Invoke(this, EventArgs.Empty);
        }

        private void NUDTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.NUDButtonUP, new object[] { false });
            }
            if (e.Key == Key.Down)
            {
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.NUDButtonDown, new object[] { false });
            }
        }

        private void NUDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (NUDTextBox.Text != "")
            {
                int res;
                // Non-numeric text reverts to the last good value, and out-of-range text snaps to
                // the nearer bound. Each rewrite re-enters this handler, and the nested call
                // stores the value and raises the event before this call continues.
                if (!int.TryParse(NUDTextBox.Text, out res))
                    this.NUDTextBox.Text = curValue.ToString();
                else if (res > maxValue)
                    this.NUDTextBox.Text = maxValue.ToString();
                else if (res < minValue)
                    this.NUDTextBox.Text = minValue.ToString();
            }
            else
                this.NUDTextBox.Text = minValue.ToString();
            // Puts the caret at the end after a rewrite, so typing continues where the user
            // expects.
            NUDTextBox.SelectionStart = NUDTextBox.Text.Length;

            value = Convert.ToInt32(NUDTextBox.Text);

            if (value >= minValue && value <= maxValue)
                curValue = value;

            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes the bound without clamping the current text; the next edit applies the new
        /// range. Before load, the Loaded handler overwrites this from Params.
        /// </summary>
        public void ChangeMaxValue(int value)
        {
            this.maxValue = value; 
        }

        /// <summary>
        /// Same as ChangeMaxValue: the current text is not re-checked, and the Loaded handler
        /// overwrites the value if called before load.
        /// </summary>
        public void ChangeMinValue(int value)
        {
            this.minValue = value;
        }
    }
}
