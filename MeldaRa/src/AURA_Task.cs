/*
 * Runs a background worker that drives AURA RGB lighting through the AuraServiceLib SDK. SetColor
 * stores a requested colour and raises a pending flag under lockObj. The worker polls every 50 ms:
 * when a colour is pending it applies it, and otherwise it may advance colour cycling through
 * RGB_Manager. ApplyColor sets non-keyboard devices in one step, then sweeps notebook keyboards in
 * chunks from the last light down, and stops as soon as a newer colour arrives. Create starts the
 * worker, and Destroy cancels it and releases SDK control.
 */
using System;
using System.ComponentModel;
using System.Threading;
using AuraServiceLib;

namespace MeldaRa
{
    public static class AURA_Task
    {
        /// <summary>
        /// The worker sets sdk2 and devices. Destroy clears them, and so does an enumeration that
        /// finds nothing. ApplyColor returns early while either is null.
        /// </summary>
        static IAuraSdk2 sdk2 = null;
        static IAuraSyncDeviceCollection devices = null;
        static BackgroundWorker bw = null;
        /// <summary>
        /// IsUpdate, R, G and B are read and written only under lockObj. SetColor raises IsUpdate,
        /// and the worker clears it just before applying.
        /// </summary>
        static bool IsUpdate = false;
        static byte R;
        static byte G;
        static byte B;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Held while the worker applies a colour, so Destroy does not release the SDK under it.
        /// </summary>
        private static readonly object applyLockObj = new object();
        /// <summary>
        /// Devices whose Type equals this value get the chunked sweep in ApplyColor. Every other
        /// device is coloured and applied in one step.
        /// </summary>
        private const uint NotebookKeyboardType = 0x00070000;
        /// <summary>
        /// Raised on the worker thread with a null sender and null args whenever NextColor reports
        /// a change during cycling, so handlers run off the UI thread.
        /// </summary>
        public static event EventHandler ColorChanged;

        public static void Create()
        {
            // Each call builds a new worker and replaces the reference held in bw.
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
                    // CancelAsync only sets a flag. The loop sees it on its next pass, after any
                    // apply in progress and the 50 ms sleep.
                    bw.CancelAsync();
                }
                // Taking applyLockObj waits for a running ApplyColor to finish before the SDK is
                // released and the fields are cleared.
                lock (applyLockObj)
                {
                    if (sdk2 != null)
                    {
                        sdk2.ReleaseControl(0);
                        sdk2 = null;
                        devices = null;
                    }
                }
                lock (lockObj)
                {
                    R = G = B = 0; IsUpdate = false;
                }
            }
            catch
            {
                // Any failure while cancelling or releasing is logged and not rethrown.
                Utils.Append_line_to_error_log("Cannot destroy AURA");
            }
        }

        static void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            bool IsUpdateCopy = false;
            try
            {
                AuraSdk sdk1 = new AuraSdk();
                sdk2 = sdk1 as IAuraSdk2;
                devices = sdk1.Enumerate(0);

                // With no devices, control is released and the worker ends without entering the
                // loop. Later SetColor calls then only update the stored colour.
                if (devices == null || devices.Count == 0)
                {
                    if (sdk2 != null)
                    {
                        sdk2.ReleaseControl(0);
                        sdk2 = null;
                    }
                    devices = null;
                    return;
                }

                sdk1.SwitchMode();

                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    // The flag is copied and then cleared before ApplyColor runs. A SetColor that
                    // arrives during the apply raises it again, which makes ApplyColor stop early
                    // and triggers a fresh apply on the next pass.
                    lock (lockObj) { IsUpdateCopy = IsUpdate; }

                    if (IsUpdateCopy)
                    {
                        lock (lockObj) { IsUpdate = false; }
                        lock (applyLockObj) { ApplyColor(); }
                    }
                    else if (EmbJoystick.LedColorCycle)
                    {
                        // Cycling runs only when no colour is pending and
                        // EmbJoystick.LedColorCycle is set. The event fires only when NextColor
                        // returns true.
                        if (RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.AURA))
                        {
                            ColorChanged?.Invoke(null, null);
                        }
                    }

                    Thread.Sleep(50);
                }

                // Reached only through the cancellation break, not through the early return or an
                // exception.
                RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("AURA_Task - Bw_DoWork: " + ex.Message);
            }
        }

        static void ApplyColor()
        {
            try
            {
                // Destroy may have released the SDK between passes.
                if (sdk2 == null || devices == null) { return; }

                // A snapshot keeps one apply consistent even if SetColor changes the colour
                // midway.
                byte RCopy, GCopy, BCopy;
                lock (lockObj)
                {
                    RCopy = R;
                    GCopy = G;
                    BCopy = B;
                }
                bool IsUpdateCopy = false;

                // Each device gets a pending check before and after its Apply, so a newer colour
                // abandons the remaining devices.
                foreach (IAuraSyncDevice dev in devices)
                {
                    if (dev.Type != NotebookKeyboardType) // apply first color to all devices except NB keyboard
                    {
                        lock (lockObj) { IsUpdateCopy = IsUpdate; }
                        if (IsUpdateCopy)
                        {
                            return;
                        }

                        foreach (AuraServiceLib.IAuraRgbLight light in dev.Lights)
                        {
                            light.Red = RCopy;
                            light.Green = GCopy;
                            light.Blue = BCopy;
                        }
                        dev.Apply();

                        lock (lockObj) { IsUpdateCopy = IsUpdate; }
                        if (IsUpdateCopy)
                        {
                            return;
                        }
                    }
                }

                // find max lights in the shortest keyboard
                int kbCount = 0;
                // Ends as the smallest nonzero light count among keyboards, and keyboards with no
                // lights are ignored. For example, keyboards with 120 and 96 lights give 96.
                int maxLights = 0;

                foreach (IAuraSyncDevice dev in devices)
                {
                    if (dev.Type == NotebookKeyboardType)
                    {
                        kbCount++;
                        if (dev.Lights.Count > 0)
                        {
                            if (maxLights == 0 || (maxLights > 0 && dev.Lights.Count < maxLights))
                            {
                                maxLights = dev.Lights.Count;
                            }
                        }
                    }
                }

                if (kbCount == 0 || maxLights == 0) { return; } // keyboard not found or no lights

                // For example, 96 lights give a step of 24 and 10 lights give 5. A single light
                // gives 0, which the next line clamps to 1.
                int step = maxLights < 16 ? maxLights / 2 : maxLights / 4;
                if (step < 1) { step = 1; }

                // Each pass colours indices in (from - step, from]. With 96 lights and a step of
                // 24, the passes cover 72–95, 48–71, 24–47 and 0–23.
                for (int from = maxLights - 1; from >= 0; from -= step)
                {
                    lock (lockObj) { IsUpdateCopy = IsUpdate; }
                    if (IsUpdateCopy)
                    {
                        return;
                    }

                    foreach (IAuraSyncDevice dev in devices)
                    {
                        if (dev.Type == NotebookKeyboardType)
                        {
                            int i = 0;
                            foreach (IAuraRgbLight light in dev.Lights)
                            {
                                if (i <= from && i > from - step)
                                {
                                    light.Red = RCopy;
                                    light.Green = GCopy;
                                    light.Blue = BCopy;
                                }
                                i++;
                            }
                        }
                    }

                    // All keyboards are applied after each chunk, so the colour spreads visibly
                    // pass by pass.
                    foreach (IAuraSyncDevice dev in devices)
                    {
                        if (dev.Type == NotebookKeyboardType)
                        {
                            dev.Apply();
                        }
                    }

                    lock (lockObj) { IsUpdateCopy = IsUpdate; }
                    if (IsUpdateCopy)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // The apply is abandoned, but the worker loop keeps running.
                Utils.Append_line_to_error_log("AURA_Task - ApplyColor: " + ex.Message);
            }
        }

        public static void SetColor(byte r, byte g, byte b)
        {
            try
            {
                lock (lockObj)
                {
                    // Only a changed colour raises the flag, so repeating the current colour
                    // triggers no apply.
                    if (R != r || G != g || B != b)
                    {
                        R = r; G = g; B = b; IsUpdate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("AURA_Task - SetColor: " + ex.Message);
            }
        }
    }
}
