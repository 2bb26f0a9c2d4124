/*
 * Battery level and charger mode codes using the single bits 1, 2, 4 and 8, with zero meaning
 * Power0 or Error.
 */
namespace IxreRia
{
    public enum BateryStatusEnum
    {
        Power0 = 0x00000000,
        Power25 = 0x00000001,
        Power50 = 0x00000002,
        Power75 = 0x00000004,
        Power100 = 0x00000008
    }

    public enum BateryChargerModeEnum
    {
        Error = 0x00000000,
        ChargerOff = 0x00000001,
        ChargerOn = 0x00000002,
        ChargerIdle = 0x00000004,
        ChargerError = 0x00000008
    }
}
