/*
 * Device kinds for priority, with None first so it is the default value.
 */
namespace IxreRia.BLManager
{
    public enum ConnectedDevicePriorityEnum
    {
        None,
        Headset,
        Mouse,
        Keyboard
    }
}
