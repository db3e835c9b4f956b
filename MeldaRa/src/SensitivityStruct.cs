namespace MeldaRa
{
    /// <summary>
    /// The sensitivities the Sensitivity dialog edits, in percent from 0 to 255, and the switch
    /// settings that decide which second-set boxes it locks.
    /// </summary>
    public struct SensitivityStruct
    {
        public int left_X1;
        public int left_Y1;
        public int left_X2;
        public int left_Y2;
        public int right_X1;
        public int right_Y1;
        public int right_X2;
        public int right_Y2;
        public int left_Trigger;
        public int right_Trigger;
        public DeviceConfigData.SENS_SW_TYPE sensitivitySwitchType;
        public DeviceConfigData.SENS_SW_STICK sensitivitySwitchStick;
    }
}
