/*
 * Key press modes with explicit values; PressRelease is zero, the default.
 */
namespace IxreRia.Actions
{
    public enum KeyPressType
    {
        Repease = -1,
        PressRelease = 0x00000000,
        Release = 0x00000001
    }
}
