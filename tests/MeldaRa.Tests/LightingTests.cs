using System;
using System.Diagnostics;
using System.Threading;
using AuraServiceLib;
using LedCSharp;
using Xunit;

namespace MeldaRa.Tests
{
    /// <summary>
    /// The lighting tasks as MainWindow starts them: Create, then SetColor with the regular colour.
    /// </summary>
    public class LightingTests : IDisposable
    {
        public LightingTests()
        {
            EmbJoystick.LedColorRegularRGB = new RgbColor(0, 0, 255);
            EmbJoystick.LedColorVibrationRGB = new RgbColor(255, 0, 0);
            EmbJoystick.LedVibrationGain = false;
        }

        public void Dispose()
        {
            EmbJoystick.LedVibrationGain = false;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The tasks set colours on their own threads, so the condition is retried every 10 ms
            // for up to five seconds, then asserted once more.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        [Fact]
        public void AuraLightsShowTheRumbleAndReturnToTheRegularColour()
        {
            AuraSyncDevice board = new AuraSyncDevice(0x00010000, 2);
            AuraSdk.Devices.Add(board);
            try
            {
                AURA_Task.Create();
                AURA_Task.SetColor(10, 20, 30);
                WaitFor(() => board[0].Red == 10 && board[0].Green == 20 && board[1].Blue == 30);

                EmbJoystick.AURA_Update(200, 100);
                // With the gain off, any rumble shows the full vibration colour, 255, 0, 0, on
                // both lights.
                WaitFor(() => board[0].Red == 255 && board[0].Blue == 0 && board[1].Red == 255);

                // Blink on Vibration: the vibration colour dimmed by the stronger motor.
                EmbJoystick.LedVibrationGain = true;
                // Red 255 scaled by the stronger motor gives 255 × 51 / 255 = 51.
                EmbJoystick.AURA_Update(0, 51);
                WaitFor(() => board[0].Red == 51 && board[1].Red == 51);

                EmbJoystick.AURA_Update(0, 0);
                WaitFor(() => board[0].Red == 0 && board[0].Blue == 255 && board[1].Blue == 255);
            }
            finally
            {
                AURA_Task.Destroy();
                // Devices is static, so the board is removed for the other tests.
                AuraSdk.Devices.Clear();
            }
        }

        [Fact]
        public void LogitechGetsTheColourInPercent()
        {
            LogitechGSDK.DevicePresent = true;
            try
            {
                Logitech_Task.Create();
                Logitech_Task.SetColor(255, 128, 0);
                // 255, 128 and 0 become 100, 50 and 0: 128 × 100 / 255 is about 50.2, which is
                // taken as 50.
                WaitFor(() => LogitechGSDK.Red == 100 && LogitechGSDK.Green == 50 && LogitechGSDK.Blue == 0);
            }
            finally
            {
                Logitech_Task.Destroy();
                LogitechGSDK.DevicePresent = false;
            }
        }
    }
}
