// Stand-in for OverlayWrapperNS, the renderer that draws MeldaRa's settings and mapping overlays
// over a running game. It draws nothing: it keeps the overlay's window data and whether it runs.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace OverlayWrapperNS
{
    public class OverlayDataItem
    {
        public readonly int LineX1, LineY1, LineX2, LineY2;
        public readonly int RectLeft, RectTop, RectRight, RectBottom;
        public readonly string Text;

        public OverlayDataItem(int lineX1, int lineY1, int lineX2, int lineY2, int rectLeft, int rectTop, int rectRight, int rectBottom, string text)
        {
            LineX1 = lineX1; LineY1 = lineY1; LineX2 = lineX2; LineY2 = lineY2;
            RectLeft = rectLeft; RectTop = rectTop; RectRight = rectRight; RectBottom = rectBottom;
            Text = text;
        }
    }

    public class OverlayWrapper
    {
        public enum WndType { SETTINGS, MAPPING }

        public static Size DisplaySize;
        public static string GPUManufacturer = "";
        public static double ScaleX = 1.0;
        public static double ScaleY = 1.0;
        public static bool ShowCPU;
        public static bool ShowGPU;
        public static bool ShowJoyInfo;
        public static bool ShowJoyHelp;
        public static string CpuFanIndex = "1";
        public static int OverlaySettingsLeftPos = 20;
        public static int OverlaySettingsTopPos = 20;
        public static int OverlaySettingsOpacity = 100;
        public static int OverlayHelpLeftPos = 320;
        public static int OverlayHelpTopPos = 20;
        public static int OverlayHelpOpacity = 100;
        public static string LeftStickX = "100";
        public static string LeftStickY = "100";
        public static string RightStickX = "100";
        public static string RightStickY = "100";
        public static string TriggerLeft = "100";
        public static string TriggerRight = "100";
        public static string Vibration = "OFF";
        public static string Mode = "OFF";
        public static int VisibleOverlay;

        public int Left { get; private set; }
        public int Top { get; private set; }
        public readonly int Width;
        public readonly int Height;
        public readonly WndType Type;
        public readonly SolidColorBrush Background;
        public readonly SolidColorBrush Foreground;
        public readonly string ImagePath;
        public readonly List<OverlayDataItem> Items;
        public bool IsRunning { get; private set; }

        public OverlayWrapper(int left, int top, int width, int height, WndType type, SolidColorBrush background, SolidColorBrush foreground)
            : this(left, top, width, height, type, background, foreground, "", new List<OverlayDataItem>())
        {
        }

        public OverlayWrapper(int left, int top, int width, int height, WndType type, SolidColorBrush background, SolidColorBrush foreground, string imagePath, List<OverlayDataItem> items)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            Type = type;
            Background = background;
            Foreground = foreground;
            ImagePath = imagePath;
            Items = items;
        }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void MoveOverlayWindowTo(int left, int top)
        {
            Left = left;
            Top = top;
        }

        public void ResetHWMonitor() { }
    }
}
