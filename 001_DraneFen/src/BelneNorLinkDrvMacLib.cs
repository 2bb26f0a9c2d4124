/*
 * Integer codes passed to the native imports: fade modes to D3HSetLedFadeMode, axes to the
 * joystick mappings, and modes 1, 2 and 16 to KKDSetMode.
 */
namespace DraneFen
{
    public enum FadeModes
    {
        FadeNormalPWM = 0,
        FadeUsbAudio = 1,
        FadeSlow = 2,
        FadeMid = 3,
        FadeFast = 4
    };

    public enum JoystickAxe
    {
        Axe1X = 0,
        Axe1Y,
        Axe2X,
        Axe2Y
    };

    public enum KKDModes
    {
        KKDStandardMode = 0X1,
        KKDDriverMode = 0X2,
        KKDUpgradeMode = 0X10
    }
}
