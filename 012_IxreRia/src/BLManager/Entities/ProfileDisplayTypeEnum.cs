/*
 * Two display modes, Profile or Device; Profile is zero, the default.
 */
namespace IxreRia.BLManager.Entities
{
    public enum ProfileDisplayTypeEnum
    {
        Profile,
        Device
    }
}
