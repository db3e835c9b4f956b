// Stand-in for MSIRGB, the library that sets the lighting of MSI motherboards. No board is
// present unless a caller sets BoardPresent; without one the constructor throws NoMBSupport as the
// library does on an unsupported machine. The colours set on the eight LED groups are kept.
using System;
using System.Windows.Media;

namespace MSIRGB
{
    public class Lighting : IDisposable
    {
        public enum ErrorCode { NoMBSupport, GigabyteMBDetected, UnsupportedThirdPartyApp, UnsupportedColdFireDevice }

        public enum FlashingSpeed { NoBlink }

        public class Exception : System.Exception
        {
            private readonly ErrorCode code;

            public Exception(ErrorCode code) : base(code.ToString())
            {
                this.code = code;
            }

            public ErrorCode GetErrorCode()
            {
                return code;
            }
        }

        public static bool BoardPresent;

        public readonly Color[] Colours = new Color[9];

        public Lighting(bool ignoreMbCheck)
        {
            if (!BoardPresent)
            {
                throw new Exception(ErrorCode.NoMBSupport);
            }
        }

        public void SetFlashingSpeed(FlashingSpeed speed) { }

        public void SetBreathingModeEnabled(bool enabled) { }

        public void SetRChannelInverted(bool inverted) { }

        public void SetGChannelInverted(bool inverted) { }

        public void SetBChannelInverted(bool inverted) { }

        public void BatchBegin() { }

        public void SetColour(byte index, Color colour)
        {
            Colours[index] = colour;
        }

        public void BatchEnd() { }

        public void Dispose() { }
    }
}
