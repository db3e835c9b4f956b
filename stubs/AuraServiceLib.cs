// Stand-in for AuraServiceLib, the COM interop of the ASUS AURA lighting service. No lighting
// device is present unless a caller adds one to AuraSdk.Devices; the colours set on its lights
// stay there and Apply counts the updates.
using System.Collections;
using System.Collections.Generic;

namespace AuraServiceLib
{
    public interface IAuraRgbLight
    {
        byte Red { get; set; }
        byte Green { get; set; }
        byte Blue { get; set; }
    }

    public interface IAuraRgbLightCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IAuraSyncDevice
    {
        uint Type { get; }
        IAuraRgbLightCollection Lights { get; }
        void Apply();
    }

    public interface IAuraSyncDeviceCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IAuraSdk2
    {
        void SwitchMode();
        IAuraSyncDeviceCollection Enumerate(uint type);
        void ReleaseControl(uint reserved);
    }

    public class AuraRgbLight : IAuraRgbLight
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    public class AuraSyncDevice : IAuraSyncDevice, IAuraRgbLightCollection
    {
        private readonly List<AuraRgbLight> lights = new List<AuraRgbLight>();

        public AuraSyncDevice(uint type, int numberOfLights)
        {
            Type = type;
            for (int i = 0; i < numberOfLights; i++)
            {
                lights.Add(new AuraRgbLight());
            }
        }

        public uint Type { get; private set; }

        public IAuraRgbLightCollection Lights
        {
            get { return this; }
        }

        public int Count
        {
            get { return lights.Count; }
        }

        public int Applied { get; private set; }

        public AuraRgbLight this[int index]
        {
            get { return lights[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return lights.GetEnumerator();
        }

        public void Apply()
        {
            // Apply only counts the call; unlike the AURA service, it sends nothing to a device,
            // so the colours stay on the light objects.
            Applied++;
        }
    }

    public class AuraSdk : IAuraSdk2, IAuraSyncDeviceCollection
    {
        public static readonly List<IAuraSyncDevice> Devices = new List<IAuraSyncDevice>();

        public static bool InControl { get; private set; }

        public int Count
        {
            get { return Devices.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return Devices.GetEnumerator();
        }

        public void SwitchMode()
        {
            InControl = true;
        }

        public IAuraSyncDeviceCollection Enumerate(uint type)
        {
            // The type argument is ignored, and every device in Devices is returned whatever its
            // type.
            return this;
        }

        public void ReleaseControl(uint reserved)
        {
            InControl = false;
        }
    }
}
