// Stand-in for the Plugin.DeviceInfo package (not served here): the phone's device information,
// of which the app only asks for a generated id, new and unique on each call.
using System;

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string GenerateAppId() => Guid.NewGuid().ToString();
    }
}
