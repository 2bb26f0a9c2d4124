/*
 * Seven layer types numbered 0 to 6 in order; the second group of names are aliases, so
 * LeftJoystickDirectional equals LeftJoystick4Direction and RightJoystickMouse equals
 * RightJoystickMouseMovement.
 */
namespace IxreRia.BLManager.Entities
{
    public enum HotspotLayerType
    {
        Regular, LeftJoystick4Direction, LeftJoystick8Direction, LeftJoystickMouseMovement, RightJoystick4Direction, RightJoystick8Direction, RightJoystickMouseMovement,
        Base = Regular, LeftJoystickDirectional = LeftJoystick4Direction, LeftJoystickRange = LeftJoystick8Direction, LeftJoystickMouse = LeftJoystickMouseMovement,
        RightJoystickDirectional = RightJoystick4Direction, RightJoystickRange = RightJoystick8Direction, RightJoystickMouse = RightJoystickMouseMovement
    }
}
