/*
 * Seven distinct device kinds, valued 0 to 6; every later name is an alias, so ProfiledMouseDevice
 * equals Mouse and Controller equals Free.
 */
namespace IxreRia.BLManager.Entities
{
    public enum DeviceType
    {
        Keyboard,
        Mouse,
        Sound,
        Headset,
        Free,
        LEDMouse,
        D3G,
        mouse = Mouse,
        ProfiledMouseDevice = Mouse,
        ProfiledHeadsetDevice = Headset,
        FREE = Free,
        ISS = Free,
        Controller = Free,
        ProfiledFreeControllerDevice = Free
    }
}
