namespace BatchPDFCommand.Core
{
    /// <summary>
    /// A fundamenatl status indicator of "Idle" or "Busy"
    /// </summary>
    public enum WorkStatus
    {
        /// <summary>
        /// Only two states exist, so any work in progress counts as Busy.
        /// </summary>
        Idle,
        Busy
    }
}
