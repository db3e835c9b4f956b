// Stand-in for XInputEmulator_, the driver that presents virtual Xbox 360 pads to games. A pad
// keeps the last status reported to it, and hands back the rumble that the game side set with
// SetVibration.
namespace XInputEmulator_
{
    public struct XInput_Contorls_Status
    {
        public bool btn_A, btn_B, btn_X, btn_Y, btn_Guide, btn_start, btn_back;
        public bool btn_left_shoulder, btn_right_shoulder, btn_left_thumb, btn_right_thumb;
        public bool dpad_UP, dpad_DOWN, dpad_LEFT, dpad_RIGHT;
        public byte left_trigger, right_trigger;
        public int ThumbLX, ThumbLY, ThumbRX, ThumbRY;
        public int LS_X_DZ_From, LS_X_DZ_To, LS_X_AntiDZ_From, LS_X_AntiDZ_To;
        public int LS_Y_DZ_From, LS_Y_DZ_To, LS_Y_AntiDZ_From, LS_Y_AntiDZ_To;
        public int RS_X_DZ_From, RS_X_DZ_To, RS_X_AntiDZ_From, RS_X_AntiDZ_To;
        public int RS_Y_DZ_From, RS_Y_DZ_To, RS_Y_AntiDZ_From, RS_Y_AntiDZ_To;
    }

    public class XInputEmulator
    {
        private readonly object lockObj = new object();
        private bool opened;
        private byte leftMotor;
        private byte rightMotor;
        private bool vibrationChanged;

        public bool IsActive { get; private set; }

        public XInput_Contorls_Status LastStatus { get; private set; }

        public void Open()
        {
            opened = true;
        }

        public void Plugin()
        {
            IsActive = opened;
        }

        public void Unplug()
        {
            IsActive = false;
        }

        public void Stop()
        {
            opened = false;
            IsActive = false;
        }

        /// <summary>
        /// What a game does: sets the pad's rumble motors.
        /// </summary>
        public void SetVibration(byte left, byte right)
        {
            lock (lockObj)
            {
                leftMotor = left;
                rightMotor = right;
                vibrationChanged = true;
            }
        }

        public void Report(XInput_Contorls_Status status, ref byte leftVibr, ref byte rightVibr, ref bool isUpdated)
        {
            lock (lockObj)
            {
                if (!IsActive)
                {
                    return;
                }
                LastStatus = status;
                leftVibr = leftMotor;
                rightVibr = rightMotor;
                isUpdated = vibrationChanged;
                vibrationChanged = false;
            }
        }
    }
}
