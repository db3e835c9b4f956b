// Stand-in for LedCSharp.LogitechGSDK, the Logitech LED SDK. No Logitech device is present unless
// a caller sets DevicePresent; the last lighting set (in percent) stays in Red, Green and Blue.
namespace LedCSharp
{
    public static class LogitechGSDK
    {
        public const int LOGI_DEVICETYPE_ALL = 7;

        public static bool DevicePresent;
        public static int Red, Green, Blue;
        private static bool initialized;

        public static bool LogiLedInitWithName(string name)
        {
            initialized = DevicePresent;
            return initialized;
        }

        public static bool LogiLedSetTargetDevice(int targetDevice)
        {
            return initialized;
        }

        public static bool LogiLedSetLighting(int redPercentage, int greenPercentage, int bluePercentage)
        {
            if (!initialized)
            {
                return false;
            }
            Red = redPercentage;
            Green = greenPercentage;
            Blue = bluePercentage;
            return true;
        }

        public static void LogiLedShutdown()
        {
            initialized = false;
        }
    }
}
