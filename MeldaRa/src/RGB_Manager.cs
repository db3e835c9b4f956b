/*
 * Cycles a shared LED colour pair for the embedded joystick among several callers, with only one
 * caller owning the cycle at a time. The owner calls NextColor repeatedly, but colours change only
 * once every 141 calls. A counter paces this: IncreaseCounter steps it by 50 up to 7000 and then
 * resets it. Each change sets the regular colour to the next palette row and the vibration colour
 * to a fixed partner row. All state is static and guarded by one lock, and a call with user 0
 * releases ownership.
 */
using System;

namespace MeldaRa
{
    internal static class RGB_Manager
    {
        /// <summary>
        /// The lighting tasks that can own the colour cycle. Disabled releases it.
        /// </summary>
        public enum EmbJoystickTypes : byte { Disabled = 0, Logitech = 1, AURA, Creative, MSI }

        /// <summary>
        /// Rows are R, G, B. ColorIndex selects a row, so it must stay within 0..6.
        /// </summary>
        private static readonly byte[,] Palette = new byte[,]
        {
            { 255, 0, 0},//Red
            { 255, 100, 0},//Orange
            { 255, 255, 0},//Yellow
            { 0, 255, 0},//Lime
            { 0, 255, 255},//Cyan
            { 0, 0, 255},//Blue
            { 255, 0, 255},//Magenta
        };
        private static int ColorIndex = 0;
        /// <summary>
        /// Owner of the cycle, where 0 means free. The first nonzero caller sets it, and only a
        /// call with user 0 clears it.
        /// </summary>
        private static byte UsedBy = 0;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Pacing counter shared by all owners. It is not reset when ownership changes, so a new
        /// owner inherits the current phase.
        /// </summary>
        private static int counter = 0;

        public static bool NextColor(byte user)
        {
            try
            {
                lock (lockObj)
                {
                    // Zero releases the cycle for any caller, even one that never owned it, and
                    // never advances the colour.
                    if (user == 0)
                    {
                        UsedBy = user;
                        return false;
                    }
                    if (UsedBy == 0)
                    {
                        UsedBy = user;
                    }
                    else if (UsedBy != user)
                    {
                        return false;
                    }
                    // Colours change only when the counter is back at 0, so the very first call
                    // changes colour. The first row applied is 1, not 0, because the index is
                    // advanced before use.
                    if (counter == 0)
                    {
                        if (ColorIndex < 6)
                        {
                            ColorIndex++;
                        }
                        else
                        {
                            ColorIndex = 0;
                        }
                        EmbJoystick.LedColorRegularRGB = new RgbColor(Palette[ColorIndex, 0], Palette[ColorIndex, 1], Palette[ColorIndex, 2]);
                        // Each regular row has a fixed vibration row: 0→3, 1→4, 2→5, 3→6, 4→1,
                        // 5→2, 6→5.
                        if (ColorIndex == 0)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[3, 0], Palette[3, 1], Palette[3, 2]);
                        }
                        else if (ColorIndex == 1)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[4, 0], Palette[4, 1], Palette[4, 2]);
                        }
                        else if (ColorIndex == 2)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[5, 0], Palette[5, 1], Palette[5, 2]);
                        }
                        else if (ColorIndex == 3)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[6, 0], Palette[6, 1], Palette[6, 2]);
                        }
                        else if (ColorIndex == 4)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[1, 0], Palette[1, 1], Palette[1, 2]);
                        }
                        else if (ColorIndex == 5)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[2, 0], Palette[2, 1], Palette[2, 2]);
                        }
                        else if (ColorIndex == 6)
                        {
                            EmbJoystick.LedColorVibrationRGB = new RgbColor(Palette[5, 0], Palette[5, 1], Palette[5, 2]);
                        }
                        IncreaseCounter();
                        return true;
                    }
                    else
                    {
                        IncreaseCounter();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, so callers cannot tell a failure
                // from a skipped step.
                Utils.Append_line_to_error_log("NextColor: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Trace from 0: 140 steps of 50 reach 7000. The next call sees 7000 and resets to 0, and
        /// the call after that changes colour. That gives one change per 141 calls.
        /// </summary>
        private static void IncreaseCounter()
        {
            if (counter < 7000)
            {
                counter += 50;
            }
            else
            {
                counter = 0;
            }
        }
    }
}
