using System;
using System.Collections.Generic;
using Microsoft.DirectX.DirectInput;

namespace MeldaRa
{
    /// <summary>
    /// One DirectInput game controller: opened from the list GetControllers reads, polled by
    /// UpdateStatus and linked to its configuration through ConfigIndex and MelrarenDeviceInfo.
    /// Axes run from 0 to 65535 with the centre at 32767/32768. GetButtons holds the real buttons
    /// first and then eight POV directions, one per POV member, from GetNumOfButtons() - 8 on.
    /// </summary>
    public class EmbJoystick
    {
        /// <summary>
        /// The POV directions clockwise from up. Each member is the offset of its direction from
        /// the first POV button, so GetNumOfButtons() - 8 + (int)POV.Right is the Right button; a
        /// POV value cast from such an index is what GetBtnState takes.
        /// </summary>
        public enum POV { Up, UpRight, Right, DownRight, Down, DownLeft, Left, UpLeft }

        public static RgbColor LedColorRegularRGB = new RgbColor(0, 0, 255);
        public static RgbColor LedColorVibrationRGB = new RgbColor(255, 0, 0);
        public static volatile bool LedColorCycle = false;
        public static volatile bool LedVibrationGain = false;
        public static volatile bool HandleFailures = true;
        /// <summary>
        /// HID usages of the controllers GetControllers found, comma-separated.
        /// </summary>
        public static string UsbHidUsages = "";

        /// <summary>
        /// Filled by GetControllers; SetDevice opens the entries one after the other.
        /// </summary>
        private static List<DeviceInstance> s_controllers = new List<DeviceInstance>();
        private static int s_nextController = 0;

        /// <summary>
        /// Offsets of the axes in the joystick data format, named as the axis properties.
        /// </summary>
        private static readonly Dictionary<int, string> AxisOffsets = new Dictionary<int, string>
        {
            { 0, "X" }, { 4, "Y" }, { 8, "Z" }, { 12, "Rx" }, { 16, "Ry" }, { 20, "Rz" }, { 24, "U" }, { 28, "V" },
            { 176, "VX" }, { 180, "VY" }, { 184, "VZ" }, { 188, "VRx" }, { 192, "VRy" }, { 196, "VRz" }, { 200, "VU" }, { 204, "VV" },
            { 208, "AX" }, { 212, "AY" }, { 216, "AZ" }, { 220, "ARx" }, { 224, "ARy" }, { 228, "ARz" }, { 232, "AU" }, { 236, "AV" },
            { 240, "FX" }, { 244, "FY" }, { 248, "FZ" }, { 252, "FRx" }, { 256, "FRy" }, { 260, "FRz" }, { 264, "FU" }, { 268, "FV" }
        };

        /// <summary>
        /// Effect duration that lasts until the effect is stopped.
        /// </summary>
        private const int INFINITE = -1;

        private readonly IntPtr m_hwnd;
        private Device m_device = null;
        private DirectInputVibrator m_vibrator = null;
        private int m_numOfButtons = 0;
        private List<string> m_axesNames = new List<string>();
        private InputDeviceState m_state = null;
        private InputDeviceState m_prevState = null;

        /// <summary>
        /// Position in the joystick array, which is also the index of its virtual pad.
        /// </summary>
        public int Index = 0;
        /// <summary>
        /// Slot of the applied config in MainWindow.deviceInfoList; -1 when none is applied.
        /// </summary>
        public int ConfigIndex = -1;
        /// <summary>
        /// The blank config InitJoystick gives the device, until a matching saved config replaces it.
        /// </summary>
        public MelraRenDeviceInfo MelrarenDeviceInfo = null;
        public string DeviceName = "";
        /// <summary>
        /// Product name with '&amp;' for spaces, then '&amp;' and the product's VID/PID, e.g.
        /// "Pad&amp;One&amp;0268054c". Saved configs are matched to devices by it.
        /// </summary>
        public string DeviceTypeName = "";
        public List<MappingItem> mappingList = new List<MappingItem>();
        public bool isTriggersInitialized = false;
        public bool isConnected = false;

        public EmbJoystick(IntPtr hwnd)
        {
            m_hwnd = hwnd;
        }

        /// <summary>
        /// Reads the attached game controllers afresh and returns how many there are.
        /// </summary>
        public static byte GetControllers()
        {
            s_controllers = new List<DeviceInstance>();
            List<string> usages = new List<string>();
            foreach (DeviceInstance instance in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly))
            {
                s_controllers.Add(instance);
                usages.Add(instance.Usage.ToString());
            }
            s_nextController = 0;
            UsbHidUsages = string.Join(",", usages);
            return (byte)s_controllers.Count;
        }

        /// <summary>
        /// Opens the next controller GetControllers found and returns its name.
        /// </summary>
        public string SetDevice(bool exclusive)
        {
            DeviceInstance instance = s_controllers[s_nextController++];
            m_device = new Device(instance.InstanceGuid);
            m_device.SetDataFormat(DeviceDataFormat.Joystick);
            m_device.SetCooperativeLevel(m_hwnd, (exclusive ? CooperativeLevelFlags.Exclusive : CooperativeLevelFlags.NonExclusive) | CooperativeLevelFlags.Background);
            m_device.Acquire();
            DeviceName = instance.InstanceName;
            DeviceTypeName = instance.ProductName.Replace(' ', '&') + "&" + Utils.GetPidVidFromGuid(instance.ProductGuid.ToString());
            return DeviceName;
        }

        /// <summary>
        /// Reads the capabilities, so buttons and axes are known before the first poll, sets up
        /// force feedback and gives the device a blank config.
        /// </summary>
        public void InitJoystick(int index)
        {
            Index = index;
            m_numOfButtons = m_device.Caps.NumberButtons + 8;
            m_axesNames = new List<string>();
            foreach (DeviceObjectInstance instance in m_device.Objects)
            {
                if (AxisOffsets.ContainsKey(instance.Offset) && !m_axesNames.Contains(AxisOffsets[instance.Offset]))
                {
                    m_axesNames.Add(AxisOffsets[instance.Offset]);
                }
            }
            m_state = new InputDeviceState() { Slider = new int[2], VSlider = new int[2], ASlider = new int[2], FSlider = new int[2], Buttons = new byte[m_numOfButtons] };
            m_state.inputDeviceStateInt.Pov = -1;
            m_vibrator = new DirectInputVibrator(m_device);
            isConnected = true;
            MelrarenDeviceInfo = new MelraRenDeviceInfo(DeviceName, DeviceTypeName, "", index);
        }

        public void ReleaseJoystick()
        {
            isConnected = false;
            try
            {
                m_vibrator.ClearForces();
                m_device.Unacquire();
                m_device.Dispose();
            }
            catch (Exception e)
            {
                HandleError(null, e);
            }
        }

        /// <summary>
        /// Polls the device and keeps the state it read. Returns false when the device is lost.
        /// </summary>
        public bool UpdateStatus()
        {
            try
            {
                if (HandleFailures)
                {
                    // Try to grab device after it was grabbed by the game
                    m_device.Acquire();
                }
                m_device.Poll();
                m_prevState = m_state;
                m_state = ReadState(m_device.CurrentJoystickState);
                return true;
            }
            catch (Exception e)
            {
                HandleError(m_device, e);
                return false;
            }
        }

        private InputDeviceState ReadState(JoystickState js)
        {
            InputDeviceState state = new InputDeviceState();
            state.inputDeviceStateInt.X = js.X;
            state.inputDeviceStateInt.Y = js.Y;
            state.inputDeviceStateInt.Z = js.Z;
            state.inputDeviceStateInt.Rx = js.Rx;
            state.inputDeviceStateInt.Ry = js.Ry;
            state.inputDeviceStateInt.Rz = js.Rz;
            state.inputDeviceStateInt.AX = js.AX;
            state.inputDeviceStateInt.AY = js.AY;
            state.inputDeviceStateInt.AZ = js.AZ;
            state.inputDeviceStateInt.ARx = js.ARx;
            state.inputDeviceStateInt.ARy = js.ARy;
            state.inputDeviceStateInt.ARz = js.ARz;
            state.inputDeviceStateInt.FX = js.FX;
            state.inputDeviceStateInt.FY = js.FY;
            state.inputDeviceStateInt.FZ = js.FZ;
            state.inputDeviceStateInt.FRx = js.FRx;
            state.inputDeviceStateInt.FRy = js.FRy;
            state.inputDeviceStateInt.FRz = js.FRz;
            state.inputDeviceStateInt.VX = js.VX;
            state.inputDeviceStateInt.VY = js.VY;
            state.inputDeviceStateInt.VZ = js.VZ;
            state.inputDeviceStateInt.VRx = js.VRx;
            state.inputDeviceStateInt.VRy = js.VRy;
            state.inputDeviceStateInt.VRz = js.VRz;
            state.Slider = js.GetSlider();
            state.VSlider = js.GetVSlider();
            state.ASlider = js.GetASlider();
            state.FSlider = js.GetFSlider();

            // A centred POV reports 0xFFFF in its low word.
            int pov = js.GetPointOfView()[0];
            state.inputDeviceStateInt.Pov = (pov & 0xFFFF) == 0xFFFF ? -1 : pov;

            state.Buttons = new byte[m_numOfButtons];
            Array.Copy(js.GetButtons(), state.Buttons, m_numOfButtons - 8);
            if (state.inputDeviceStateInt.Pov >= 0)
            {
                // Hundredths of a degree clockwise from up: 4500 per direction, so 9000 is Right.
                int direction = (state.inputDeviceStateInt.Pov + 2250) / 4500 % 8;
                state.Buttons[m_numOfButtons - 8 + direction] = 128;
            }
            return state;
        }

        /// <summary>
        /// True when the last poll read the same state as the one before it.
        /// </summary>
        public bool IsEqual
        {
            get { return m_prevState != null && m_state.IsEqual(m_prevState); }
        }

        public int X { get { return m_state.inputDeviceStateInt.X; } }
        public int Y { get { return m_state.inputDeviceStateInt.Y; } }
        public int Z { get { return m_state.inputDeviceStateInt.Z; } }
        public int Rx { get { return m_state.inputDeviceStateInt.Rx; } }
        public int Ry { get { return m_state.inputDeviceStateInt.Ry; } }
        public int Rz { get { return m_state.inputDeviceStateInt.Rz; } }
        public int AX { get { return m_state.inputDeviceStateInt.AX; } }
        public int AY { get { return m_state.inputDeviceStateInt.AY; } }
        public int AZ { get { return m_state.inputDeviceStateInt.AZ; } }
        public int ARx { get { return m_state.inputDeviceStateInt.ARx; } }
        public int ARy { get { return m_state.inputDeviceStateInt.ARy; } }
        public int ARz { get { return m_state.inputDeviceStateInt.ARz; } }
        public int FX { get { return m_state.inputDeviceStateInt.FX; } }
        public int FY { get { return m_state.inputDeviceStateInt.FY; } }
        public int FZ { get { return m_state.inputDeviceStateInt.FZ; } }
        public int FRx { get { return m_state.inputDeviceStateInt.FRx; } }
        public int FRy { get { return m_state.inputDeviceStateInt.FRy; } }
        public int FRz { get { return m_state.inputDeviceStateInt.FRz; } }
        public int VX { get { return m_state.inputDeviceStateInt.VX; } }
        public int VY { get { return m_state.inputDeviceStateInt.VY; } }
        public int VZ { get { return m_state.inputDeviceStateInt.VZ; } }
        public int VRx { get { return m_state.inputDeviceStateInt.VRx; } }
        public int VRy { get { return m_state.inputDeviceStateInt.VRy; } }
        public int VRz { get { return m_state.inputDeviceStateInt.VRz; } }
        public int U { get { return m_state.Slider[0]; } }
        public int V { get { return m_state.Slider[1]; } }
        public int VU { get { return m_state.VSlider[0]; } }
        public int VV { get { return m_state.VSlider[1]; } }
        public int AU { get { return m_state.ASlider[0]; } }
        public int AV { get { return m_state.ASlider[1]; } }
        public int FU { get { return m_state.FSlider[0]; } }
        public int FV { get { return m_state.FSlider[1]; } }

        /// <summary>
        /// Names of the axes this device has, spelled as the axis properties.
        /// </summary>
        public List<string> GetAxesNames()
        {
            return m_axesNames;
        }

        public byte[] GetButtons()
        {
            return m_state == null ? null : m_state.Buttons;
        }

        /// <summary>
        /// The real buttons plus the eight POV directions.
        /// </summary>
        public int GetNumOfButtons()
        {
            return m_numOfButtons;
        }

        /// <summary>
        /// source is a button number as a string, or a POV cast from a button index. Above 0 when
        /// pressed.
        /// </summary>
        public int GetBtnState(object source)
        {
            int index = source is POV ? (int)source : Convert.ToInt32(source);
            return m_state.Buttons[index];
        }

        /// <summary>
        /// The first POV in hundredths of a degree, -1 when centred.
        /// </summary>
        public int GetPov()
        {
            return m_state.inputDeviceStateInt.Pov;
        }

        public bool IsForceFeedback()
        {
            return m_device.Caps.ForceFeedback;
        }

        /// <summary>
        /// Plays the game's rumble as a constant force. The converter data is
        /// "gain_magnitude_flags", e.g. "10000_10000_Cartesian"; the stronger motor scales the
        /// magnitude, and no rumble stops the force.
        /// </summary>
        public void VibrationFromGame(byte left, byte right)
        {
            try
            {
                string[] data = MelrarenDeviceInfo.ConfigInfo.VibrationConverterData.Split('_');
                int gain = Convert.ToInt32(data[0]);
                int magnitude = Convert.ToInt32(data[1]);
                EffectFlags flags = EffectFlags.ObjectOffsets | (EffectFlags)Enum.Parse(typeof(EffectFlags), data[2], true);

                // Unloading the previous effect also stops it.
                m_vibrator.ClearForces();
                int strength = Math.Max(left, right);
                if (strength > 0)
                {
                    int index = m_vibrator.AddForce(EffectType.ConstantForce, magnitude * strength / 255, flags, INFINITE, gain);
                    if (index >= 0)
                    {
                        m_vibrator.SendForce(index);
                    }
                }
            }
            catch (Exception e)
            {
                HandleError(m_device, e);
            }
        }

        /// <summary>
        /// Logs the error and, with HandleFailures on, tries to acquire the device again. device
        /// may be null.
        /// </summary>
        public static void HandleError(Device device, Exception e)
        {
            Utils.Error_log(e);
            if (HandleFailures && device != null)
            {
                try
                {
                    device.Acquire();
                }
                catch (Exception)
                {
                }
            }
        }

        public static void AURA_Update(byte left, byte right)
        {
            RgbColor color = GetLedColor(left, right);
            AURA_Task.SetColor(color.R, color.G, color.B);
        }

        public static void MSI_Update(byte left, byte right)
        {
            RgbColor color = GetLedColor(left, right);
            MSI_Task.SetColor(color.R, color.G, color.B);
        }

        public static void Logitech_Update(byte left, byte right)
        {
            RgbColor color = GetLedColor(left, right);
            Logitech_Task.SetColor(color.R, color.G, color.B);
        }

        public static void Creative_Update(byte left, byte right)
        {
            RgbColor color = GetLedColor(left, right);
            Creative_Task.SetColor(color.R, color.G, color.B);
        }

        /// <summary>
        /// The vibration colour while the game vibrates, dimmed by the stronger motor when
        /// LedVibrationGain is on; the regular colour once the rumble stops.
        /// </summary>
        private static RgbColor GetLedColor(byte left, byte right)
        {
            int strength = Math.Max(left, right);
            if (strength == 0)
            {
                return LedColorRegularRGB;
            }
            RgbColor color = LedColorVibrationRGB;
            if (!LedVibrationGain)
            {
                return color;
            }
            return new RgbColor((byte)(color.R * strength / 255), (byte)(color.G * strength / 255), (byte)(color.B * strength / 255));
        }
    }
}
