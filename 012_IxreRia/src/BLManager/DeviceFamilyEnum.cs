/*
 * Two device families; DiabloIII is zero and so the default value.
 */
namespace IxreRia.BLManager
{
    public enum DeviceFamilyEnum
    {
        DiabloIII,
        WoW
    }
}
