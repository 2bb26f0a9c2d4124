namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// No explicit values, so reordering the members changes their numbers.
    /// </summary>
    public enum DeviceType
    {
        Keyboard,
        Mouse,
        Sound,
        Headset,
        Free
    }
}
