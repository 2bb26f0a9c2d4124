namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// ProfileStateEnum and ActionStateEnum declare the same members in the same order; the
    /// names after them are the UI's names for those states.
    /// </summary>
    public enum ProfileStateEnum
    {
        Hidden,
        Default,
        User,
        Original = Default,
        MODIFIED = Default,
        Custom = User,
        Created = User
    }

    public enum ActionStateEnum
    {
        Hidden,
        Default,
        User,
        CUSTOM = User,
        Original = User,
        Fresh = User,
        Pristine = Default,
        Locked = Default,
        Disabled = Hidden
    }
}
