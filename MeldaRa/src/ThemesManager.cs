using System;
using System.Windows.Media;

namespace MeldaRa
{
    /// <summary>
    /// The accent colour every window paints its background with, and the lighter hover colour
    /// derived from it. "Red" is the only theme; its colours are the defaults until the user picks
    /// another colour with Refresh.
    /// </summary>
    public static class ThemesManager
    {
        public static string currentThemeName = "Red";

        private static Color m_bgColor = Color.FromArgb(0xFF, 0x3A, 0x00, 0x00);

        public static SolidColorBrush GetBgBrush()
        {
            return new SolidColorBrush(m_bgColor);
        }

        /// <summary>
        /// Each channel of the accent colour brightened 2.2 times, so #FF3A0000 gives #FF800000.
        /// </summary>
        public static Brush GetHoverBrush()
        {
            return new SolidColorBrush(Color.FromArgb(m_bgColor.A, Brighten(m_bgColor.R), Brighten(m_bgColor.G), Brighten(m_bgColor.B)));
        }

        public static void Refresh(Color color)
        {
            m_bgColor = color;
        }

        private static byte Brighten(byte channel)
        {
            return (byte)Math.Min(255, Math.Round(channel * 2.2));
        }
    }
}
