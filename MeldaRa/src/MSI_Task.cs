/*
 * Drives motherboard lighting through a background polling loop built on the MSIRGB Lighting
 * object. Create starts the worker, which first initialises the lighting; if the board is not
 * recognised it retries once with the board check skipped. After that, every 50 ms the worker
 * either writes a pending colour or, when colour cycling is on, advances to the next colour and
 * raises ColorChanged. SetColor only records the requested colour and raises a flag under lockObj,
 * so all hardware writes happen on the worker thread. Destroy requests cancellation and disposes
 * the lighting under applyLockObj, so it waits for any write already in progress.
 */
using MSIRGB;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;

namespace MeldaRa
{
    class MSI_Task
    {
        /// <summary>
        /// The one worker shared by Create and Destroy.
        /// </summary>
        static BackgroundWorker bw = null;

        public static event EventHandler ColorChanged;

        static private Lighting _lighting;
        /// <summary>
        /// Set by SetColor and cleared by the worker; it is read and written only under lockObj.
        /// </summary>
        static private bool IsUpdate = false;
        private static readonly object lockObj = new object();
        /// <summary>
        /// Held while the worker applies a colour, so Destroy does not release the SDK under it.
        /// </summary>
        private static readonly object applyLockObj = new object();

        /// <summary>
        /// The last requested colour, each channel 0..255, guarded by lockObj.
        /// </summary>
        static private byte R, G, B;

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
                // Cancellation is only a request, and the loop sees it at its next check, up to 50
                // ms later. The disposal below can therefore happen while the loop still runs, and
                // ApplyColor's null check covers that case.
                if (bw != null)
                    bw.CancelAsync();
                lock (applyLockObj)
                {
                    if (_lighting != null)
                    {
                        _lighting.Dispose();
                        _lighting = null;
                    }
                }
                lock (lockObj)
                {
                    // After this reset to black, a later SetColor(0, 0, 0) matches the stored
                    // colour, so it is skipped and nothing is flagged.
                    R = G = B = 0;
                    IsUpdate = false;
                }
            }
            catch
            {
                Utils.Append_line_to_error_log("Cannot destroy MSI RGB");
            }
        }

        static void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            bool IsUpdateCopy = false;

            try
            {
                // Init returns 0 when ready, 1 when the board is not accepted (so a retry without
                // the motherboard check is worth trying), and 2 when the worker should stop.
                // Returning early here skips the final NextColor call after the loop.
                int result = Init();
                if (result == 2)
                    return;

                if (result == 1)
                {
                    result = Init(true);
                    if (result != 0)
                        return;
                }

                while (true)
                {
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        break;
                    }

                    lock (lockObj)
                    {
                        // The flag is copied and the lock released at once, so SetColor callers
                        // never wait on a hardware write.
                        IsUpdateCopy = IsUpdate;
                    }

                    if (IsUpdateCopy)
                    {
                        lock (lockObj)
                        {
                            // The flag is cleared before applying, so a SetColor that arrives
                            // during ApplyColor raises it again and is applied on the next pass.
                            IsUpdate = false;
                        }
                        lock (applyLockObj)
                        {
                            ApplyColor();
                        }
                    }
                    else if (EmbJoystick.LedColorCycle)
                    {
                        // Cycling runs only on passes with no pending colour. ColorChanged is
                        // raised with a null sender and null args, and only when NextColor reports
                        // a change.
                        if (RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.MSI))
                            ColorChanged?.Invoke(null, null);
                    }

                    Thread.Sleep(50);
                }

                // Reached only when the loop exits through cancellation.
                RGB_Manager.NextColor((byte)RGB_Manager.EmbJoystickTypes.Disabled);
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log("MSI_Task - Bw_DoWork: " + ex.Message);
            }
        }

        static void ApplyColor()
        {
            try
            {
                // Destroy may already have disposed the lighting and set it to null.
                if (_lighting == null)
                    return;

                Color newColor = new Color();
                lock (lockObj)
                {
                    newColor.R = R;
                    newColor.G = G;
                    newColor.B = B;
                }
                // Integer division scales each 0..255 channel to 0..15; for example 200 / 17 = 11
                // and 255 / 17 = 15.
                newColor.R /= 17;
                newColor.G /= 17;
                newColor.B /= 17;

                // The same colour is written to indices 1 through 8 inside one batch.
                _lighting.BatchBegin();
                for (byte i = 1; i <= 8; i++)
                    _lighting.SetColour(i, newColor);
                _lighting.BatchEnd();
            }
            catch (Exception e)
            {
                Utils.Append_line_to_error_log("AURA_Task - ApplyColor: " + e.Message);
            }
        }

        public static void SetColor(byte r, byte g, byte b)
        {
            try
            {
                lock (lockObj)
                {
                    // A repeat of the stored colour returns without flagging, so it causes no
                    // redundant hardware write.
                    if (R == r && G == g && B == b)
                        return;

                    R = r;
                    G = g;
                    B = b;

                    IsUpdate = true;
                }
            }
            catch (Exception e)
            {
                Utils.Append_line_to_error_log("AURA_Task - SetColor: " + e.Message);
            }
        }

        private static int Init(bool ignoreMbCheck = false)
        {
            try
            {
                // If the constructor throws, _lighting is not assigned by this call.
                _lighting = new Lighting(ignoreMbCheck);

                _lighting.SetFlashingSpeed(Lighting.FlashingSpeed.NoBlink);
                _lighting.SetBreathingModeEnabled(false);

                _lighting.SetRChannelInverted(false);
                _lighting.SetGChannelInverted(false);
                _lighting.SetBChannelInverted(false);

                return 0;
            }
            catch (MSIRGB.Lighting.Exception e)
            {
                // A Gigabyte board or missing board support maps to 1, which makes the caller
                // retry with ignoreMbCheck set. Every other error code maps to 2. On the retry
                // both 1 and 2 are non-zero, so the worker stops. Only MSIRGB.Lighting.Exception
                // is caught here; other exceptions reach the worker's catch, which logs them.
                if (e.GetErrorCode() == MSIRGB.Lighting.ErrorCode.GigabyteMBDetected)
                    return 1;
                else
                if (e.GetErrorCode() == MSIRGB.Lighting.ErrorCode.NoMBSupport)
                    return 1;
                else
                if (e.GetErrorCode() == MSIRGB.Lighting.ErrorCode.UnsupportedThirdPartyApp)
                    return 2;
                else
                if (e.GetErrorCode() == MSIRGB.Lighting.ErrorCode.UnsupportedColdFireDevice)
                    return 2;
                else
                {
                    return 2;
                }
            }
        }
    }
}
