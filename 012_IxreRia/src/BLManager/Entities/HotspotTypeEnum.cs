/*
 * Hotspot positions with explicit values: Regular is 0, the left stick's eight directions are 1 to
 * 8 and the right stick's are 11 to 18, so each right value is its left twin plus 10.
 */
namespace IxreRia.BLManager.Entities
{
    public enum HotspotTypeEnum
    {
        Regular = 0,
        LeftJoystickUp = 1,
        LeftJoystickLeft =2,
        LeftJoystickDown = 3,
        LeftJoystickRight = 4,
        LeftJoystickUpperLeft = 5,
        LeftJoystickUpperRight = 6,
        LeftJoystickLowerLeft = 7,
        LeftJoystickLowerRight = 8,

              RightJoystickUp = 11,
        RightJoystickLeft =12, 
        RightJoystickDown = 13,
        RightJoystickRight = 14, 
        RightJoystickUpperLeft = 15,
        RightJoystickUpperRight = 16, 
        RightJoystickLowerLeft = 17,
        RightJoystickLowerRight = 18,
        /// <summary>
        /// Button is an alias of Regular, value 0.
        /// </summary>
        Button = Regular

    }
}
