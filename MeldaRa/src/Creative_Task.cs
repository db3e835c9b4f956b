/*
 * A worker started by Create sets up the native LED strip once through Init and then polls every
 * 50 ms. When SetColor has recorded a changed colour, the worker clears the pending flag and sends
 * the colour, scaled to 0–100, through AuroraApplyColor. Otherwise, while
 * EmbJoystick.LedColorCycle is set, it asks RGB_Manager for the next cycling colour and raises
 * ColorChanged when NextColor returns true. lockObj guards the colour and the pending flag that
 * callers and the worker share, and applyLockObj keeps Destroy's AuroraDestroy from running during
 * an apply.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;

namespace MeldaRa
{
    /// <summary>
    /// Follows the same worker pattern as AURA_Task, but drives the LED strip through native
    /// CreativeRGB.dll calls.
    /// </summary>
    class Creative_Task
    {
        static BackgroundWorker bw = null;
        /// <summary>
        /// Set by SetColor and cleared by the worker just before it applies, always under lockObj.
        /// </summary>
        static bool IsUpdate = false;
        static byte R = 0;
        static byte G = 0;
        static byte B = 0;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Held while the worker applies a colour, so Destroy does not release the SDK under it.
        /// </summary>
        private static readonly object applyLockObj = new object();
        /// <summary>
        /// Set only by Init and cleared by Destroy. ApplyColor reads it inside applyLockObj, so it
        /// cannot change partway through an apply.
        /// </summary>
        private static bool LedInitialized = false;
        public static event EventHandler ColorChanged;
        /// <summary>
        /// Init treats a return of 0 as success and any other value as failure.
        /// </summary>
        [DllImport("CreativeRGB.dll")]
        public static extern int AuroraCreate(int totalNumOfLeds, int isLedOrderingReversed);
        [DllImport("CreativeRGB.dll")]
        public static extern int AuroraDestroy();
        /// <summary>
        /// Receives channel values that ApplyColor has already scaled to 0–100.
        /// </summary>
        [DllImport("CreativeRGB.dll")]
        public static extern void AuroraApplyColor(int R, int G, int B);

        public static void Create()
        {
            bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Bw_DoWork);
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
        }

        public static void Destroy()
        {
            try
            {
                if (bw != null)
                {
                    // This only requests cancellation. The loop sees it on its next poll, up to 50
                    // ms later, so Destroy can return while the worker is still finishing.
                    bw.CancelAsync();
                }
                // AuroraDestroy is called only after a successful AuroraCreate.
                lock (applyLockObj)
                {
                    if (LedInitialized)
                    {
                        AuroraDestroy();
                        LedInitialized = false;
                    }
                }
                lock (lockObj)
                {
                    // After this reset, a SetColor(0, 0, 0) matches the stored colour and raises
                    // no update.
                    R = G = B = 0; IsUpdate = false;
                }
            }
            catch
            {
                Utils.Append_line_to_error_log("Cannot destroy Creative RGB");
            }
        }

        static void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            bool IsUpdateCopy = false;
            try
            {
                // On failure LedInitialized stays false, so ApplyColor and Destroy make no native
                // calls.
                if (Init() != 0) { return; }

                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    lock (lockObj) { IsUpdateCopy = IsUpdate; }

                    if (IsUpdateCopy)
                    {
                        // Cleared before applying, so a SetColor that arrives during the native
                        // call sets the flag again and the newest colour goes out on the next
                        // poll.
                        lock (lockObj) { IsUpdate = false; }
                        lock (applyLockObj) { ApplyColor(); }
                    }
                    else if (EmbJoystick.LedColorCycle)
                    {
                        if (RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Creative))
                        {
                            ColorChanged?.Invoke(null, null);
                        }
                    }

                    Thread.Sleep(50);
                }

                // Runs only when the loop ends through cancellation, not when Init fails or an
                // exception is caught.
                RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("Creative_Task - Bw_DoWork: " + ex.Message);
            }
        }

        static void ApplyColor()
        {
            try
            {
                if (!LedInitialized) { return; }
                int R2 = 0, G2 = 0, B2 = 0;

                // All three channels are read under one lock, so a concurrent SetColor cannot
                // leave them from two different colours.
                lock (lockObj)
                {
                    // Scales 0–255 down to 0–100. For example, 255 becomes 100, 128 becomes 50 and
                    // 1 becomes 0.
                    R2 = (byte)Math.Round(R * 100.0 / 255.0);
                    G2 = (byte)Math.Round(G * 100.0 / 255.0);
                    B2 = (byte)Math.Round(B * 100.0 / 255.0);
                }

                AuroraApplyColor(R2, G2, B2);
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("Creative_Task - ApplyColor: " + ex.Message);
            }
        }

        public static void SetColor(byte r, byte g, byte b)
        {
            try
            {
                lock (lockObj)
                {
                    // An unchanged colour leaves IsUpdate false, so repeating it makes no native
                    // call.
                    if (R != r || G != g || B != b)
                    {
                        R = r; G = g; B = b; IsUpdate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("Creative_Task - SetColor: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 on success, 1 when AuroraCreate returns nonzero, and 2 on an exception such as
        /// the DLL failing to load.
        /// </summary>
        static int Init()
        {
            try
            {
                // The boolean ordering setting is passed to the native call as 0 or 1.
                if (AuroraCreate(Simulator.CreativeAE5LampsNum, Convert.ToInt32(Simulator.CreativeIsLedOrderingReversed)) == 0)
                {
                    LedInitialized = true;
                }
                else
                {
                    LedInitialized = false;
                }

                if (!LedInitialized)
                {
                    Utils.Append_line_to_error_log("Cannot initialize Creative RGB");
                    // Bw_DoWork stops on any nonzero result, so 1 and 2 differ only in the line
                    // written to the log.
                    return 1;
                }

                return 0;
            }
            catch
            {
                Utils.Append_line_to_error_log("Creative RGB initialization exception!");
                return 2;
            }
        }
    }
}
