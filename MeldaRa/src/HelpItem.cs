/*
 * Places a draggable orange caption on a WPF Grid for one entry of DeviceConfigData.GridItems and
 * keeps that entry's OverlayRect and OverlayLine strings in step with what is drawn. The
 * constructor restores a saved position. The Loaded handler records the rendered bounds and
 * redraws any saved leader line. The mouse handlers move the caption and redraw the line to
 * whichever of eight edge points lies nearest the attach point. Rectangles are stored as
 * "left_top_right_bottom" and lines as "x1_y1_x2_y2", each value an integer; the file also holds
 * input-state snapshot types and an RGB colour parsed from "r,g,b" text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System;

namespace MeldaRa
{
    /// <summary>
    /// Owns one TextBlock and at most one Line on the grid; m_index ties it to a GridItems row, so
    /// that row must keep its position for as long as the item is used.
    /// </summary>
    class Help_Item
    {
        private TextBlock dynamicLabel;
        /// <summary>
        /// Pointer position, relative to the root element, at the last press or accepted move.
        /// </summary>
        private Point m_oldPoint;
        /// <summary>
        /// True from a left press on the label until release, or until a move reaches the boundary.
        /// </summary>
        private bool m_isMove;
        /// <summary>
        /// Boxed Point for the line's far end, or null when no line is drawn.
        /// </summary>
        private object m_attach_pos;
        private Line m_attachLine;
        private Grid m_layout_grid;
        private int m_index;
        public event EventHandler Selected;
        public event EventHandler Dragged;

        private DeviceConfigData m_deviceConfigData;

        /// <summary>
        /// Runs after the label is laid out, so ActualWidth and ActualHeight hold real sizes. It
        /// overwrites OverlayRect from the margin and the rendered size, rounding with
        /// Convert.ToInt32. If a line was saved, it reattaches using only that line's first two
        /// numbers; the label end is recomputed by GetAttachCorner.
        /// </summary>
        private void DynamicLabel_Loaded(object sender, RoutedEventArgs e)
        {
            m_deviceConfigData.GridItems[m_index].OverlayRect = Convert.ToInt32(dynamicLabel.Margin.Left).ToString() + "_" + Convert.ToInt32(dynamicLabel.Margin.Top).ToString() + "_" +
    Convert.ToInt32(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth).ToString() + "_" + Convert.ToInt32(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight).ToString();
            if (m_deviceConfigData.GridItems[m_index].OverlayLine != "")
            {
                string[] tokens = m_deviceConfigData.GridItems[m_index].OverlayLine.Split('_');
                // A token that is not an integer makes Convert.ToInt32 throw here.
                System.Windows.Point pt = new System.Windows.Point(Convert.ToInt32(tokens[0]), Convert.ToInt32(tokens[1]));
                Attach(pt);
            }

        }

        bool m_isAttached = false;
        /// <summary>
        /// index must be a valid position in GridItems, since the row is read straight away.
        /// </summary>
        public Help_Item(Grid grid, int index, DeviceConfigData deviceConfigData)
        {
            m_index = index;

            m_layout_grid = grid;
            m_deviceConfigData = deviceConfigData;

            m_attach_pos = null;
            dynamicLabel = new TextBlock() { Name = "CurrentLabel", Text = deviceConfigData.GridItems[index].Comment };

            dynamicLabel.Loaded += DynamicLabel_Loaded;
            // With no saved rectangle, the label starts 10 pixels in from the top-left corner and
            // keeps its content size.
            if (deviceConfigData.GridItems[index].OverlayRect == "")
            {

                dynamicLabel.Margin = new System.Windows.Thickness(10, 10, 0, 0);
            }
            else
            {
                // A saved rectangle "10_20_110_45" gives Width 100, Height 25 and margin (10,20).
                string[] tokens = m_deviceConfigData.GridItems[index].OverlayRect.Split('_');
                dynamicLabel.Width = Convert.ToInt32(tokens[2]) - Convert.ToInt32(tokens[0]);
                dynamicLabel.Height = Convert.ToInt32(tokens[3]) - Convert.ToInt32(tokens[1]);
                dynamicLabel.Margin = new System.Windows.Thickness(Convert.ToInt32(tokens[0]), Convert.ToInt32(tokens[1]), 0, 0);
                if (m_deviceConfigData.GridItems[m_index].OverlayLine != "")
                {
                    // The flag is set now, but the line itself is drawn by the Loaded handler.
                    m_isAttached = true;
                }
            }
            dynamicLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dynamicLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            dynamicLabel.Padding = new System.Windows.Thickness(3, 2, 3, 2);
            dynamicLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            dynamicLabel.Background = new SolidColorBrush(System.Windows.Media.Colors.Orange);
            dynamicLabel.Cursor = Cursors.SizeAll;

            dynamicLabel.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            dynamicLabel.FontSize = 13;
            dynamicLabel.FontWeight = FontWeights.SemiBold;

            // Row 0, column 0 with left/top alignment makes Margin.Left and Margin.Top act as the
            // label's x and y, which is how every position in this class is read and stored.
            Grid.SetRow(dynamicLabel, 0);
            Grid.SetColumn(dynamicLabel, 0);

            dynamicLabel.MouseLeftButtonDown += DynamicLabel_MouseLeftButtonDown;
            dynamicLabel.MouseLeftButtonUp += DynamicLabel_MouseLeftButtonUp;
            dynamicLabel.MouseMove += DynamicLabel_MouseMove;

            m_layout_grid.Children.Add(dynamicLabel);
        }

        public void DynamicLabel_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_isMove && e.LeftButton == MouseButtonState.Pressed)
            {
                // The old line comes out first and a fresh one is drawn after the move, so at most
                // one line is on the grid.
                if (m_attach_pos != null)
                {
                    m_layout_grid.Children.Remove(m_attachLine);
                }
                TextBlock label = sender as TextBlock;
                // The difference from m_oldPoint is the pointer's travel since the last accepted
                // move.
                double newX = label.Margin.Left + e.GetPosition(null).X - m_oldPoint.X;
                double newY = label.Margin.Top + e.GetPosition(null).Y - m_oldPoint.Y;
                // The label must stay inside a 500 by 500 area from the grid origin; with width
                // 100, newX must stay below 400. A move that would leave that area ends the drag,
                // and a new press is needed to move again.
                if (newX >= 0 && newY >= 0 && newX + label.ActualWidth < 500 && newY + label.ActualHeight < 500)
                {
                    label.Margin = new Thickness(newX, newY, 0, 0);
                    m_oldPoint = e.GetPosition(null);
                }
                else
                {
                    m_isMove = false;
                }
                // CreateLine also saves OverlayLine and OverlayRect, so the position of a label
                // with a line is stored on every move; a label without a line is not.
                if (m_attach_pos != null)
                {
                    CreateLine();
                }

                // Raised on every move event during a drag, including the one that ended it at the
                // boundary.
                Dragged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetTextColor(System.Windows.Media.Color color)
        {
            dynamicLabel.Foreground = new SolidColorBrush(color);
        }


        public void SetSelection(bool isSelected)
        {

            // White marks the selected label and black an unselected one; either replaces a colour
            // set by SetTextColor.
            if (isSelected)
            {
                dynamicLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                dynamicLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            }

        }
        public void DynamicLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Starts a drag from the current pointer position and then raises Selected.
                m_isMove = true;
                m_oldPoint = e.GetPosition(null);

                Selected?.Invoke(this, EventArgs.Empty);
            }
        }
        public void DynamicLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_isMove = false;
        }

        /// <summary>
        /// Requires m_attach_pos to be set, because unboxing a null throws. Each call adds a new
        /// Line to the grid; MouseMove and Attach remove the previous one before calling.
        /// </summary>
        public void CreateLine()
        {
            m_attachLine = new Line();
            m_attachLine.X1 = ((Point)m_attach_pos).X;
            m_attachLine.Y1 = ((Point)m_attach_pos).Y;

            Point pt = GetAttachCorner();

            m_attachLine.X2 = pt.X;
            m_attachLine.Y2 = pt.Y;

            if (m_index >= 0)
            {
                m_deviceConfigData.GridItems[m_index].OverlayLine = Convert.ToInt32(m_attachLine.X1).ToString() + "_" + Convert.ToInt32(m_attachLine.Y1).ToString() + "_" +
                    Convert.ToInt32(m_attachLine.X2).ToString() + "_" + Convert.ToInt32(m_attachLine.Y2).ToString();


                m_deviceConfigData.GridItems[m_index].OverlayRect = Convert.ToInt32(dynamicLabel.Margin.Left).ToString() + "_" + Convert.ToInt32(dynamicLabel.Margin.Top).ToString() + "_" +
                    Convert.ToInt32(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth).ToString() + "_" + Convert.ToInt32(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight).ToString();
            }

            SolidColorBrush lineBrush = new SolidColorBrush();
            lineBrush.Color = System.Windows.Media.Colors.Orange;

            m_attachLine.StrokeThickness = 2;
            m_attachLine.Stroke = lineBrush;
            m_layout_grid.Children.Add(m_attachLine);
        }

        /// <summary>
        /// Measures from the attach point to the four corners and four edge midpoints and returns
        /// the nearest one, nudged inside by 2 pixels at corners and 1 at midpoints. Example:
        /// margin (100,50), size 80x20, attach point (300,60): the right midpoint (180,60) is 120
        /// away, beating the right corners at about 120.4, so (179,60) is returned.
        /// </summary>
        Point GetAttachCorner()
        {
            double[] distance = new double[8];
            Point[] corner = new Point[8];

            // Entries 0 to 3 are the top-left, top-right, bottom-left and bottom-right corners; 4
            // to 7 are the left, top, right and bottom midpoints.
            distance[0] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top - ((Point)m_attach_pos).Y, 2));
            corner[0] = new Point(dynamicLabel.Margin.Left + 2, dynamicLabel.Margin.Top + 2);

            distance[1] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top - ((Point)m_attach_pos).Y, 2));
            corner[1] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - 2, dynamicLabel.Margin.Top + 2);

            distance[2] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - ((Point)m_attach_pos).Y, 2));
            corner[2] = new Point(dynamicLabel.Margin.Left + 2, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - 2);

            distance[3] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - ((Point)m_attach_pos).Y, 2));
            corner[3] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - 2, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - 2);

            distance[4] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2 - ((Point)m_attach_pos).Y, 2));
            corner[4] = new Point(dynamicLabel.Margin.Left + 1, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2);

            distance[5] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2 - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top - ((Point)m_attach_pos).Y, 2));
            corner[5] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2, dynamicLabel.Margin.Top + 1);

            distance[6] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2 - ((Point)m_attach_pos).Y, 2));
            corner[6] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - 1, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2);

            distance[7] = System.Math.Sqrt(System.Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2 - ((Point)m_attach_pos).X, 2) + System.Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - ((Point)m_attach_pos).Y, 2));
            corner[7] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - 1);

            // Starting at 10000 means that if every distance is 10000 or more, index 0, the
            // top-left corner, is used.
            double min = 10000;
            int minsel = 0;

            for (int i = 0; i < 8; i++)
            {
                // Strict less-than keeps the lower index when two distances tie.
                if (distance[i] < min)
                {
                    min = distance[i];
                    minsel = i;
                }
            }
            return corner[minsel];
        }

        /// <summary>
        /// Removes the line and clears the saved line text, but leaves the label and its saved
        /// OverlayRect in place.
        /// </summary>
        public void Detach()
        {
            m_layout_grid.Children.Remove(m_attachLine);
            m_deviceConfigData.GridItems[m_index].OverlayLine = "";
            m_attach_pos = null;
            m_isAttached = false;

        }

        /// <summary>
        /// The row stays in GridItems with its mapping and comment; only its overlay strings are
        /// emptied.
        /// </summary>
        public void Remove()
        {
            Detach();
            m_layout_grid.Children.Remove(dynamicLabel);
            m_deviceConfigData.GridItems[m_index].OverlayLine = "";
            m_deviceConfigData.GridItems[m_index].OverlayRect = "";
        }

        public void Attach(Point pt)
        {
            if (m_attach_pos != null)
            {
                // Moving the attach point replaces the old line.
                m_layout_grid.Children.Remove(m_attachLine);
            }
            // pt is stored boxed, and CreateLine and GetAttachCorner unbox it; m_isAttached is set
            // only after the line exists.
            m_attach_pos = pt;
            CreateLine();
            m_isAttached = true;
        }

        /// <summary>
        /// Can be true before Loaded has drawn the line, because the constructor sets the flag from
        /// saved data.
        /// </summary>
        public bool IsAttached()
        {
            return m_isAttached;
        }

        public int GetIndex()
        {
            return m_index;
        }
    }


    /// <summary>
    /// Integer snapshot of a device's axes, one field per DirectInput axis name, plus Pov.
    /// </summary>
    public struct InputDeviceStateInt
    {
        public int ARx;
        public int ARy;
        public int ARz;
        public int AX;
        public int AY;
        public int AZ;
        public int FRx;
        public int FRy;
        public int FRz;
        public int FX;

        public int FY;
        public int FZ;
        public int Rx;

        public int Ry;
        public int Rz;

        public int VRx;
        public int VRy;
        public int VRz;
        public int VX;
        public int VY;
        public int VZ;
        public int X;
        public int Y;
        public int Z;

        public int Pov;

        public static bool operator ==(InputDeviceStateInt stateInt1, InputDeviceStateInt stateInt2)
        {
            // The struct's default Equals compares every field, so two snapshots are equal only
            // when all 25 integers match.
            return stateInt1.Equals(stateInt2);
        }

        public static bool operator !=(InputDeviceStateInt stateInt1, InputDeviceStateInt stateInt2)
        {
            return !stateInt1.Equals(stateInt2);
        }
    }



    public class InputDeviceState
    {
        public InputDeviceStateInt inputDeviceStateInt;

        public int[] Slider { get; set; }
        public int[] VSlider { get; set; }
        public int[] ASlider { get; set; }
        public int[] FSlider { get; set; }
        public byte[] Buttons { get; set; }

        /// <summary>
        /// Checks the scalar snapshot first, then Buttons, Slider, VSlider, ASlider and FSlider,
        /// returning false at the first difference. SequenceEqual throws ArgumentNullException on a
        /// null array, so all five arrays must be set on both states.
        /// </summary>
        public bool IsEqual(InputDeviceState state)
        {
            if (this.inputDeviceStateInt != state.inputDeviceStateInt)
            {
                return false;
            }

            if (!state.Buttons.SequenceEqual(this.Buttons))
            {
                return false;
            }
            if (!state.Slider.SequenceEqual(this.Slider))
            {
                return false;
            }
            if (!state.VSlider.SequenceEqual(this.VSlider))
            {
                return false;
            }
            if (!state.ASlider.SequenceEqual(this.ASlider))
            {
                return false;
            }
            if (!state.FSlider.SequenceEqual(this.FSlider))
            {
                return false;
            }
            return true;
        }

    }


    public struct RgbColor
    {
        public readonly byte R;
        public readonly byte G;
        public readonly byte B;

        /// <summary>
        /// "255,128,0" gives R=255, G=128, B=0. Fewer than three parts throws
        /// IndexOutOfRangeException, a part above 255 throws OverflowException, and extra parts are
        /// ignored.
        /// </summary>
        public RgbColor(string colorStr)
        {
            string[] tokens = colorStr.Split(',');
            R = Convert.ToByte(tokens[0]);
            G = Convert.ToByte(tokens[1]);
            B = Convert.ToByte(tokens[2]);
        }

        public RgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public string AsString()
        {
            // Writes the same comma-separated form the string constructor reads, so new
            // RgbColor(c.AsString()) gives back an equal colour.
            return R.ToString() + "," + G.ToString() + "," + B.ToString();
        }
    }
}
