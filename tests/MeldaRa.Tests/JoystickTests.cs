using System;
using Microsoft.DirectX.DirectInput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeldaRa.Tests
{
    /// <summary>
    /// A controller plugged into the DirectInput stand-in, connected as MainWindow.GrabJoysticks
    /// connects it.
    /// </summary>
    public class JoystickTests : IDisposable
    {
        private readonly AttachedController pad = Attach("Pad One");

        public void Dispose()
        {
            Manager.Detach(pad);
        }

        internal static AttachedController Attach(string name)
        {
            AttachedController c = new AttachedController();
            c.Instance.InstanceName = name;
            c.Instance.ProductName = name;
            c.Instance.ProductGuid = new Guid("0268054c-0000-0000-0000-504944564944");
            // Four buttons and one POV give EmbJoystick 12 buttons, because the POV's eight
            // directions follow the real buttons, as the index arithmetic in the polling fact
            // shows.
            c.Caps = new Caps { NumberButtons = 4, NumberAxes = 3, NumberPointOfViews = 1, ForceFeedback = true };
            // Offsets 0, 4 and 20 are where X, Y and Rz sit in DirectInput's joystick state, one
            // int each, which is why those three axes are named.
            c.Objects.Add(new DeviceObjectInstance { Offset = 0, Flags = 1 });
            c.Objects.Add(new DeviceObjectInstance { Offset = 4, Flags = 1 });
            c.Objects.Add(new DeviceObjectInstance { Offset = 20 });
            c.SupportedEffects.Add(new EffectInformation { EffectGuid = Guid.NewGuid(), EffectType = (int)EffectType.ConstantForce });
            Manager.Attach(c);
            return c;
        }

        internal static EmbJoystick[] Connect()
        {
            EmbJoystick[] joysticks = new EmbJoystick[EmbJoystick.GetControllers()];
            for (int i = 0; i < joysticks.Length; i++)
            {
                joysticks[i] = new EmbJoystick(IntPtr.Zero);
                joysticks[i].SetDevice(false);
                joysticks[i].InitJoystick(i);
            }
            return joysticks;
        }

        [Fact]
        public void ConnectingOpensTheAttachedController()
        {
            Assert.Equal(1, EmbJoystick.GetControllers());
            EmbJoystick joy = new EmbJoystick(IntPtr.Zero);
            Assert.Equal("Pad One", joy.SetDevice(false));
            joy.InitJoystick(0);

            Assert.Equal("Pad&One&0268054c", joy.DeviceTypeName);
            Assert.Equal(new[] { "X", "Y", "Rz" }, joy.GetAxesNames());
            Assert.Equal(12, joy.GetNumOfButtons());
            Assert.Equal(12, joy.GetButtons().Length);
            Assert.True(joy.IsForceFeedback());

            // Until a saved config of its type is applied, the controller has a blank one.
            Assert.Equal("Pad One", joy.MelrarenDeviceInfo.GetName());
            Assert.Equal(joy.DeviceTypeName, joy.MelrarenDeviceInfo.GetTypeName());
            Assert.Empty(joy.MelrarenDeviceInfo.ConfigInfo.GridItems);
        }

        [Fact]
        public void PollingReadsAxesButtonsAndPov()
        {
            EmbJoystick joy = Connect()[0];
            pad.State.X = 65535;
            pad.State.Slider[0] = 1234;
            pad.State.Buttons[2] = 128;
            // 9000 is 90 degrees in DirectInput's hundredths of a degree. The checks below expect
            // it to press POV direction 2 of the eight, and expect -1 (centred) to press none.
            pad.State.PointOfView[0] = 9000;

            Assert.True(joy.UpdateStatus());
            Assert.False(joy.IsEqual);
            Assert.Equal(65535, joy.X);
            Assert.Equal(1234, joy.U);
            Assert.True(joy.GetBtnState("2") > 0);
            Assert.Equal(0, joy.GetBtnState("1"));
            Assert.Equal(9000, joy.GetPov());
            Assert.True(joy.GetBtnState((EmbJoystick.POV)(joy.GetNumOfButtons() - 8 + 2)) > 0);
            Assert.Equal(0, joy.GetBtnState((EmbJoystick.POV)(joy.GetNumOfButtons() - 8 + 0)));

            // A second poll with nothing changed sets IsEqual, so IsEqual tells whether the new
            // state matches the previous poll.
            Assert.True(joy.UpdateStatus());
            Assert.True(joy.IsEqual);

            pad.State.PointOfView[0] = -1;
            Assert.True(joy.UpdateStatus());
            Assert.False(joy.IsEqual);
            Assert.Equal(-1, joy.GetPov());
            Assert.Equal(0, joy.GetBtnState((EmbJoystick.POV)(joy.GetNumOfButtons() - 8 + 2)));
        }

        [Fact]
        public void ALostControllerFailsItsPoll()
        {
            EmbJoystick joy = Connect()[0];
            Assert.True(joy.UpdateStatus());
            Manager.Detach(pad);
            Assert.False(joy.UpdateStatus());
        }

        [Fact]
        public void GameRumblePlaysTheConverterEffect()
        {
            EmbJoystick joy = Connect()[0];

            // The default converter data, as the Vibration Converter dialog shows it.
            joy.VibrationFromGame(255, 0);
            EffectObject effect = Assert.Single(pad.Effects);
            Assert.True(effect.Playing);
            Assert.Equal(10000, effect.Parameters.Gain);
            Assert.Equal(10000, effect.Parameters.Constant.Magnitude);
            Assert.Equal(EffectFlags.ObjectOffsets | EffectFlags.Cartesian, effect.Parameters.Flags);

            // The dialog's "gain_magnitude_flags" reach the effect; the stronger motor scales it.
            joy.MelrarenDeviceInfo.ConfigInfo.VibrationConverterData = "5000_8000_Spherical";
            // The stronger motor is 102 of 255, so the magnitude is 8000 × 102 / 255 = 3200. A
            // single effect again means the old one was unloaded before the new one was made.
            joy.VibrationFromGame(51, 102);
            effect = Assert.Single(pad.Effects);
            Assert.Equal(5000, effect.Parameters.Gain);
            Assert.Equal(3200, effect.Parameters.Constant.Magnitude);
            Assert.Equal(EffectFlags.ObjectOffsets | EffectFlags.Spherical, effect.Parameters.Flags);

            // With both motors at zero the effect is unloaded, not just stopped.
            joy.VibrationFromGame(0, 0);
            Assert.Empty(pad.Effects);
        }
    }
}
