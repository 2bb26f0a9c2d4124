namespace BatchPDFCommand.Core
{
    /// <summary>
    /// Processing one PDF File has this four stats.
    /// </summary>
    public enum ItemStatus
    {
        /// <summary>
        /// An item starts Idle and ends as either Done or Error.
        /// </summary>
        Idle,
        Processing,
        Done,
        Error
    }
}
