namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// The action categories; BLManager only creates it at start-up.
    /// </summary>
    public class ActionCategories
    {
        public ActionCategories()
        {
        }
    }
}
