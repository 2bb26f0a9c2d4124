namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// The profile categories (table ProfileCategories); BLManager only creates it at start-up.
    /// </summary>
    public class ProfileCategories
    {
        public ProfileCategories()
        {
        }
    }
}
