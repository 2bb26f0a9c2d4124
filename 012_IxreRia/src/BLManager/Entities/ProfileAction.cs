namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Action as a profile uses it; stored in ProfileActions when the profile owns it.
    /// </summary>
    public class ProfileAction : Action
    {
        public ProfileAction()
        {
            this.TBLNAME = "Profile";
        }

        public MappingIcon Icon { get; set; }

        /// <summary>
        /// The icon is copied with the action.
        /// </summary>
        public override Action Clone()
        {
            ProfileAction clone = (ProfileAction)base.Clone();
            if (Icon != null)
                clone.Icon = Icon.Clone();
            return clone;
        }
    }
}
