/*
 * Drives Logitech LED lighting from a BackgroundWorker that starts the Logitech LED SDK and then
 * polls every 50 ms. SetColor only records the requested colour and raises a pending flag under
 * lockObj; the worker picks the flag up, clears it and sends the colour to the SDK while holding
 * applyLockObj. When no colour is pending and EmbJoystick.LedColorCycle is set, the worker asks
 * RGB_Manager for the next cycle colour instead. Destroy cancels the worker, shuts the SDK down
 * and resets the stored colour.
 */
using System;
using System.Threading;
using System.ComponentModel;

namespace MeldaRa
{
    class Logitech_Task
    {
        private static BackgroundWorker bw = null; // Task for LED color applying for Logitech devices

        /// <summary>
        /// Each call replaces bw with a new worker; the SDK is initialised on that worker's thread,
        /// not here.
        /// </summary>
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
                    // CancelAsync only requests a stop; the worker sees it at its next loop pass,
                    // up to 50 ms later, so the shutdown below can run first.
                    bw.CancelAsync();
                }

                // Taking applyLockObj waits out any ApplyColor in progress, and clearing
                // LedInitialized makes later ApplyColor calls return before touching the SDK.
                lock (applyLockObj)
                {
                    if (LedInitialized)
                    {
                        LedCSharp.LogitechGSDK.LogiLedShutdown();
                        LedInitialized = false;
                    }
                }

                lock (lockObj)
                {
                    // After this reset, SetColor(0, 0, 0) matches the stored colour and raises no
                    // update.
                    R = G = B = 0;
                    IsUpdate = false;
                }
            }
            catch
            {
                Utils.Append_line_to_error_log("Cannot destroy Logitech RGB");
            }
        }

        public static event EventHandler ColorChanged;

        private static bool IsUpdate = false;
        private static byte R = 0;
        private static byte G = 0;
        private static byte B = 0;

        private static readonly object lockObj = new object();
        /// <summary>
        /// Held while the worker applies a colour, so Destroy does not release the SDK under it.
        /// </summary>
        private static readonly object applyLockObj = new object();
        private static bool LedInitialized = false;

        private static void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            bool IsUpdateCopy = false;

            try
            {
                // Any nonzero Init result ends the worker without entering the loop; the codes 1
                // to 3 differ only in what was logged.
                if (Init() != 0) return;

                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    lock (lockObj)
                    {
                        IsUpdateCopy = IsUpdate;
                    }

                    if (IsUpdateCopy)
                    {
                        // The flag is cleared before applying, so a SetColor arriving during
                        // ApplyColor sets it again and is applied on the next pass rather than
                        // lost.
                        lock (lockObj)
                        {
                            IsUpdate = false;
                        }
                        lock (applyLockObj)
                        {
                            ApplyColor();
                        }
                    }
                    else
                    {
                        if(EmbJoystick.LedColorCycle)
                        {
                            if(RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Logitech))
                            {
                                // Raised on the worker thread with null sender and arguments, so
                                // handlers run off the UI thread.
                                ColorChanged?.Invoke(null, null);
                            }
                        }
                    }

                    Thread.Sleep(50);
                }
                // Reached only through the cancellation break; an Init failure returns early and
                // an exception jumps to the catch.
                RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("Logitech_Task - Bw_DoWork: " + ex.Message);
            }
        }

        private static void ApplyColor()
        {
            try
            {
                if (!LedInitialized) return;

                int sR = 0;
                int sG = 0;
                int sB = 0;

                lock (lockObj)
                {
                    // Channels are scaled from 0–255 to the SDK's 0–100 percent range: 128 gives
                    // 128*100/255 = 50.2, rounded to 50; 255 gives 100.
                    sR = (byte)Math.Round((R * 100.0) / 255.0);
                    sG = (byte)Math.Round((G * 100.0) / 255.0);
                    sB = (byte)Math.Round((B * 100.0) / 255.0);
                }

                LedCSharp.LogitechGSDK.LogiLedSetLighting(sR, sG, sB);
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("Logitech_Task - ApplyColor: " + ex.Message);
            }
        }

        public static void SetColor(byte r, byte g, byte b)
        {
            try
            {
                lock (lockObj)
                {
                    // Setting the same colour again leaves IsUpdate untouched, avoiding a
                    // redundant SDK call.
                    if ((R != r) || (G != g) || (B != b))
                    {
                        R = r;
                        G = g;
                        B = b;
                        IsUpdate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("Logitech_Task - SetColor: " + ex.Message);
            }
        }

        private static int Init()
        {
            try
            {
                LedInitialized = LedCSharp.LogitechGSDK.LogiLedInitWithName("MelraRen_Led");
                if (LedInitialized)
                {
                    // If targeting all device types fails, the SDK is shut down again so
                    // LedInitialized never stays true with an unusable session.
                    if (!LedCSharp.LogitechGSDK.LogiLedSetTargetDevice(LedCSharp.LogitechGSDK.LOGI_DEVICETYPE_ALL))
                    {
                        Utils.Append_line_to_error_log("Cannot set target for Logitech RGB");
                        LedCSharp.LogitechGSDK.LogiLedShutdown();
                        LedInitialized = false;
                        return 2;
                    }
                }
                else
                {
                    Utils.Append_line_to_error_log("Cannot initialize Logitech RGB");
                    return 1;
                }

                return 0;
            }
            catch
            {
                Utils.Append_line_to_error_log("Logitech RGB initialization exception!");
                return 3;
            }
        }

    }
}
