// Stand-in for Managed DirectX input (Microsoft.DirectX.DirectInput), the Windows game controller
// API. Only the members MeldaRa calls are here. No controller is attached until a caller attaches
// one with Manager.Attach; an attached controller reports the state set on it, and the force
// feedback effects started on it are kept in its Effects list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    public enum EnumDevicesFlags { AttachedOnly = 1 }

    [Flags]
    public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Foreground = 4, Background = 8 }

    public enum EffectType { All = 0, ConstantForce = 1 }

    [Flags]
    public enum EffectFlags { ObjectOffsets = 2, Cartesian = 0x10, Polar = 0x20, Spherical = 0x40 }

    public enum EffectStartFlags : uint { NoDownload = 0x80000000 }

    public enum DeviceDataFormat { Joystick = 2 }

    public static class DInputHelper
    {
        // The type code is the low byte of an effect type.
        public static int GetTypeCode(int effectType)
        {
            return effectType & 0xff;
        }
    }

    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }
    }

    public class InputLostException : DirectXException
    {
        public InputLostException() : base("The device is not attached.") { }
    }

    public class NotAcquiredException : DirectXException
    {
        public NotAcquiredException() : base("The device is not acquired.") { }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; } = Guid.NewGuid();
        public Guid ProductGuid { get; set; }
        public string InstanceName { get; set; } = "";
        public string ProductName { get; set; } = "";
        public short Usage { get; set; } = 4;
    }

    public class DeviceList : IEnumerable
    {
        private readonly List<DeviceInstance> items;

        internal DeviceList(List<DeviceInstance> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public struct Caps
    {
        public bool ForceFeedback;
        public int NumberAxes;
        public int NumberButtons;
        public int NumberPointOfViews;
    }

    public struct DeviceObjectInstance
    {
        public int Flags;
        public int Offset;
    }

    public struct EffectInformation
    {
        public Guid EffectGuid;
        public int EffectType;
    }

    /// <summary>
    /// Axes, sliders, POVs and buttons as a controller reports them.
    /// </summary>
    public class JoystickState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int Rx { get; set; }
        public int Ry { get; set; }
        public int Rz { get; set; }
        public int AX { get; set; }
        public int AY { get; set; }
        public int AZ { get; set; }
        public int ARx { get; set; }
        public int ARy { get; set; }
        public int ARz { get; set; }
        public int FX { get; set; }
        public int FY { get; set; }
        public int FZ { get; set; }
        public int FRx { get; set; }
        public int FRy { get; set; }
        public int FRz { get; set; }
        public int VX { get; set; }
        public int VY { get; set; }
        public int VZ { get; set; }
        public int VRx { get; set; }
        public int VRy { get; set; }
        public int VRz { get; set; }
        public int[] Slider = new int[2];
        public int[] ASlider = new int[2];
        public int[] FSlider = new int[2];
        public int[] VSlider = new int[2];
        public int[] PointOfView = new int[] { -1, -1, -1, -1 };
        public byte[] Buttons = new byte[128];

        public int[] GetSlider() { return Slider; }
        public int[] GetASlider() { return ASlider; }
        public int[] GetFSlider() { return FSlider; }
        public int[] GetVSlider() { return VSlider; }
        public int[] GetPointOfView() { return PointOfView; }
        public byte[] GetButtons() { return Buttons; }

        internal JoystickState Copy()
        {
            JoystickState copy = (JoystickState)MemberwiseClone();
            copy.Slider = (int[])Slider.Clone();
            copy.ASlider = (int[])ASlider.Clone();
            copy.FSlider = (int[])FSlider.Clone();
            copy.VSlider = (int[])VSlider.Clone();
            copy.PointOfView = (int[])PointOfView.Clone();
            copy.Buttons = (byte[])Buttons.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A controller plugged into the stand-in: what it is, what it has and what it reports.
    /// </summary>
    public class AttachedController
    {
        public DeviceInstance Instance = new DeviceInstance();
        public Caps Caps;
        public List<DeviceObjectInstance> Objects = new List<DeviceObjectInstance>();
        public List<EffectInformation> SupportedEffects = new List<EffectInformation>();
        public JoystickState State = new JoystickState();
        public List<EffectObject> Effects = new List<EffectObject>();
        public bool Lost;
    }

    public static class Manager
    {
        private static readonly List<AttachedController> attached = new List<AttachedController>();

        public static void Attach(AttachedController controller)
        {
            lock (attached) { attached.Add(controller); }
        }

        /// <summary>
        /// Unplugs the controller: it leaves the device list and every open Device on it is lost.
        /// </summary>
        public static void Detach(AttachedController controller)
        {
            lock (attached) { attached.Remove(controller); }
            controller.Lost = true;
        }

        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            // deviceClass and flags are ignored, so every attached controller is listed whatever
            // its class.
            lock (attached) { return new DeviceList(attached.Select(a => a.Instance).ToList()); }
        }

        internal static AttachedController Find(Guid instanceGuid)
        {
            lock (attached) { return attached.FirstOrDefault(a => a.Instance.InstanceGuid == instanceGuid); }
        }
    }

    public class Device : IDisposable
    {
        internal readonly AttachedController controller;
        private bool acquired;
        private JoystickState state = new JoystickState();

        public Device(Guid instanceGuid)
        {
            controller = Manager.Find(instanceGuid);
            if (controller == null)
            {
                throw new InputLostException();
            }
        }

        public Caps Caps
        {
            get { return controller.Caps; }
        }

        public DeviceInstance DeviceInformation
        {
            get { return controller.Instance; }
        }

        public List<DeviceObjectInstance> Objects
        {
            get { return controller.Objects; }
        }

        public JoystickState CurrentJoystickState
        {
            get { return state; }
        }

        /// <summary>
        /// In DirectInput, Acquire fails until a data format is set. Here this and
        /// SetCooperativeLevel have empty bodies, so Acquire and Poll work without them.
        /// </summary>
        public void SetDataFormat(DeviceDataFormat format) { }

        public void SetCooperativeLevel(IntPtr hwnd, CooperativeLevelFlags flags) { }

        public void Acquire()
        {
            if (controller.Lost)
            {
                throw new InputLostException();
            }
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        /// <summary>
        /// Takes the controller's current state; CurrentJoystickState returns it until the next
        /// poll.
        /// </summary>
        public void Poll()
        {
            if (controller.Lost)
            {
                throw new InputLostException();
            }
            if (!acquired)
            {
                throw new NotAcquiredException();
            }
            state = controller.State.Copy();
        }

        public List<EffectInformation> GetEffects(EffectType type)
        {
            return controller.SupportedEffects.Where(e => type == EffectType.All || DInputHelper.GetTypeCode(e.EffectType) == (int)type).ToList();
        }

        /// <summary>
        /// Unlike DirectInput, where Dispose releases the device, here it only drops acquisition:
        /// the device can be acquired and polled again, and its effects stay in the controller's
        /// Effects list.
        /// </summary>
        public void Dispose()
        {
            acquired = false;
        }
    }

    public struct ConstantForce
    {
        public int Magnitude;
    }

    public struct Condition
    {
    }

    public class Effect
    {
        public EffectType EffectType;
        public EffectFlags Flags;
        public int Duration;
        public int SamplePeriod;
        public int Gain;
        public int TriggerButton;
        public int TriggerRepeatInterval;
        public bool UsesEnvelope;
        public ConstantForce Constant;
        public Condition[] ConditionStruct;
        public int[] Direction;
        public int[] Axes;

        public void SetDirection(int[] direction) { Direction = direction; }

        public void SetAxes(int[] axes) { Axes = axes; }
    }

    /// <summary>
    /// An effect downloaded to a controller. Playing is true from Start until Stop or Unload.
    /// </summary>
    public class EffectObject
    {
        public readonly Guid EffectGuid;
        public readonly Effect Parameters;
        public bool Playing { get; private set; }
        private readonly AttachedController controller;

        public EffectObject(Guid effectGuid, Effect effect, Device device)
        {
            EffectGuid = effectGuid;
            Parameters = effect;
            controller = device.controller;
            controller.Effects.Add(this);
        }

        /// <summary>
        /// iterations and flags are ignored here, whereas DirectInput plays the effect the given
        /// number of times and NoDownload skips downloading it.
        /// </summary>
        public void Start(int iterations, EffectStartFlags flags)
        {
            if (controller.Lost)
            {
                throw new InputLostException();
            }
            Playing = true;
        }

        public void Stop()
        {
            Playing = false;
        }

        public void Unload()
        {
            Playing = false;
            controller.Effects.Remove(this);
        }
    }
}
