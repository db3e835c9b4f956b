/*
 * Loads an image from the application's Images resources into a writable bitmap. Every pixel whose
 * colour is exactly (220, 220, 220) is replaced with the brush colour, and the modified bitmap is
 * returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldaRa
{
    public static class ModifyImage
    {
        public static WriteableBitmap ModifyImageMethod(string imageFileName, SolidColorBrush bgColor)
        {
            var bitmap = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/Images/" + imageFileName)));

            bitmap.Lock();

            IntPtr p = bitmap.BackBuffer;
            int stride = bitmap.BackBufferStride;
            int w = bitmap.PixelWidth;
            int h = bitmap.PixelHeight;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Each pixel is treated as 4 bytes, and stride is used for the row offset
                    // because rows may be padded beyond w * 4 bytes.
                    IntPtr pixel = p + y * stride + x * 4;
                    int color = Marshal.ReadInt32(pixel);
                    byte b = (byte)(color & 0xff);
                    byte g = (byte)((color >> 8) & 0xff);
                    byte r = (byte)((color >> 16) & 0xff);
                    // Only exact matches are replaced; a pixel of (221, 220, 220) is left
                    // unchanged.
                    if (r == 220 && g == 220 && b == 220)
                    {
                        // Alpha is forced to 0xFF; for example, a brush of (255, 0, 0) gives
                        // 0xFFFF0000.
                        color = unchecked((int)0xff000000) | bgColor.Color.R << 16 | bgColor.Color.G << 8 | bgColor.Color.B;
                        Marshal.WriteInt32(pixel, color);
                    }
                }
            }
            // Marks the whole image changed so WPF picks up the back-buffer writes after Unlock.
            bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));

            bitmap.Unlock();

            return bitmap;
        }
    }
}
