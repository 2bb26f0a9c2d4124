/*
 * Joystick selector and two-short speed entries passed to the joystick mapping imports.
 */
namespace ZaltaLia
{
    public enum JoystickIndex
    {
        Joystick1 = 0,
        Joystick2
    }

    public struct MouseSpeedDef
    {
        public short SpeedY { set; get; }
        public short SpeedX { set; get; }
    }
}
