/*
 * Holds one device's mapping settings: vibration on/off and converter text, how a sensitivity
 * switch behaves, two sets of per-axis stick sensitivities plus trigger sensitivities and
 * inversion, smart-stick flags, the grid of mapping rows, and a deadzone for each DirectInput axis
 * name. The parameterless constructor fills in defaults and the second constructor builds a copy
 * from another instance. Most scalar settings are public volatile fields. The grid rows are
 * GridItem objects that Help_Item edits in place through their index.
 */
using System.Collections.Generic;
using Microsoft.DirectX.DirectInput;
using System.Windows;

namespace MeldaRa
{
    #region DeviceConfigurationManager 
    public class DeviceConfigData
    {
        /// <summary>
        /// Explicit values fix each member's integer, so converting these enums to and from int
        /// gives stable numbers.
        /// </summary>
        public enum SENS_SW_TYPE { Skip = 0, ExtraBtn = 1, ReplaceBtn = 2 }
        public enum SENS_SW_BEHABIOR { Toggle = 0, Hold = 1 }
        public enum SENS_SW_STICK { Left = 0, Right = 1, Both = 2 }

        public enum SEL_SENS { One = 0, Two = 1 };

        public volatile bool VibrationEnabled;
        public string VibrationConverterData;

        public SENS_SW_TYPE SensitivitySwitchType { get; set; }
        public SENS_SW_BEHABIOR SensitivitySwitchBehavior { get; set; }
        /// <summary>
        /// Both is the initializer value, and the parameterless constructor sets the same value
        /// again.
        /// </summary>
        public SENS_SW_STICK SensitivitySwitchStick { get; set; } = SENS_SW_STICK.Both;

        /// <summary>
        /// Each row is one mapping entry; its position in this list is the index Help_Item uses to
        /// find the row it edits.
        /// </summary>
        public List<GridItem> GridItems;

        public volatile SEL_SENS SelectedSensitivity;

        /// <summary>
        /// Each sensitivity is a byte, so 0 to 255; the parameterless constructor starts all ten at
        /// 100.
        /// </summary>
        public volatile byte Left_X1_Sensitivity;
        public volatile byte Left_Y1_Sensitivity;
        public volatile byte Left_X2_Sensitivity;
        public volatile byte Left_Y2_Sensitivity;
        public volatile byte Right_X1_Sensitivity;
        public volatile byte Right_Y1_Sensitivity;
        public volatile byte Right_X2_Sensitivity;
        public volatile byte Right_Y2_Sensitivity;
        public volatile byte Left_Trigger_Sensitivity;
        public volatile byte Right_Trigger_Sensitivity;
        public volatile bool IsLeftTriggerInverted;
        public volatile bool IsRightTriggerInverted;
        public volatile bool SmartStickLeft;
        public volatile bool SmartStickRight;

        /// <summary>
        /// Keyed by the names in DirectInputAxes; the parameterless constructor adds one entry per
        /// name.
        /// </summary>
        public volatile Dictionary<string, Deadzone> Deadzones;
        /// <summary>
        /// 26 distinct axis names, shared by every instance through this static field; the array
        /// order is the order in which the default deadzones are added.
        /// </summary>
        public static readonly string[] DirectInputAxes = new string[] { "X", "Y", "Z", "ARx", "ARy", "ARz", "AX", "AY", "AZ", "FRx", "FRy", "FRz", "FX", "FY", "FZ", "Rx", "Ry", "Rz", "VRx", "VRy", "VRz", "VX", "VY", "VZ", "U", "V" };

        /// <summary>
        /// Flags start off and enums at their zero member, except SensitivitySwitchStick, which is
        /// Both; all ten sensitivities start at 100 and the grid starts empty.
        /// </summary>
        public DeviceConfigData()
        {
            VibrationEnabled = false;
            SmartStickLeft = false;
            SmartStickRight = false;
            // The default converter setting is gain, magnitude and effect flags joined by
            // underscores, the shape the Vibration Converter dialog reads and writes.
            VibrationConverterData = "10000" + "_" + "10000" + "_" + "Cartesian";

            GridItems = new List<GridItem>();

            SensitivitySwitchType = SENS_SW_TYPE.Skip;
            SensitivitySwitchBehavior = SENS_SW_BEHABIOR.Toggle;
            SensitivitySwitchStick = SENS_SW_STICK.Both;

            SelectedSensitivity = SEL_SENS.One;

            Left_X1_Sensitivity = 100;
            Left_Y1_Sensitivity = 100;
            Left_X2_Sensitivity = 100;
            Left_Y2_Sensitivity = 100;
            Right_X1_Sensitivity = 100;
            Right_Y1_Sensitivity = 100;
            Right_X2_Sensitivity = 100;
            Right_Y2_Sensitivity = 100;
            Left_Trigger_Sensitivity = 100;
            Right_Trigger_Sensitivity = 100;
            Deadzones = new Dictionary<string, Deadzone>();
            foreach (string a in DirectInputAxes)
            {
                // Each deadzone is created with all four arguments 32767. Add would throw on a
                // repeated name, which cannot happen with this list.
                Deadzones.Add(a, new Deadzone(32767, 32767, 32767, 32767));
            }
        }

        /// <summary>
        /// Copies another instance; data, its GridItems and its Deadzones must be non-null, or
        /// construction throws.
        /// </summary>
        public DeviceConfigData(DeviceConfigData data)
        {
            VibrationEnabled = data.VibrationEnabled;
            SmartStickLeft = data.SmartStickLeft;
            SmartStickRight = data.SmartStickRight;
            VibrationConverterData = data.VibrationConverterData;

            GridItems = new List<GridItem>();
            // Rows are rebuilt as new GridItem objects, so editing the copy's overlay strings
            // leaves the source rows untouched; null comment or overlay strings become empty in
            // the copy.
            foreach (GridItem de in data.GridItems)
            {
                GridItem dd = new GridItem(de.XboxGamepad, de.Joystick, de.Comment, de.OverlayLine, de.OverlayRect);
                GridItems.Add(dd);
            }

            SensitivitySwitchType = data.SensitivitySwitchType;
            SensitivitySwitchBehavior = data.SensitivitySwitchBehavior;
            SensitivitySwitchStick = data.SensitivitySwitchStick;

            SelectedSensitivity = data.SelectedSensitivity;

            Left_X1_Sensitivity = data.Left_X1_Sensitivity;
            Left_Y1_Sensitivity = data.Left_Y1_Sensitivity;
            Left_X2_Sensitivity = data.Left_X2_Sensitivity;
            Left_Y2_Sensitivity = data.Left_Y2_Sensitivity;
            Right_X1_Sensitivity = data.Right_X1_Sensitivity;
            Right_Y1_Sensitivity = data.Right_Y1_Sensitivity;
            Right_X2_Sensitivity = data.Right_X2_Sensitivity;
            Right_Y2_Sensitivity = data.Right_Y2_Sensitivity;
            Left_Trigger_Sensitivity = data.Left_Trigger_Sensitivity;
            Right_Trigger_Sensitivity = data.Right_Trigger_Sensitivity;

            // The new dictionary starts with the same keys and values as the source but is a
            // separate collection, so adding or replacing entries in one does not change the
            // other.
            Deadzones = new Dictionary<string, Deadzone>(data.Deadzones);
        }
    }

    #endregion


}
