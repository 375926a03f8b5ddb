/*
 * Names the two USB port events: a new device was connected, or a device was removed.
 */
namespace LicenseManagerGUI.Helpers
{
    public enum UsbPortState
    {
        NewDeviceConnected,
        DeviceRemoved
    }
}
