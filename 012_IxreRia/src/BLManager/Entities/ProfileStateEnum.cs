namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// ProfileStateEnum and ActionStateEnum declare the same members in the same order.
    /// </summary>
    public enum ProfileStateEnum
    {
        Hidden,
        Default,
        User
    }

    public enum ActionStateEnum
    {
        Hidden,
        Default,
        User
    }
}
