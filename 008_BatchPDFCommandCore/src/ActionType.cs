namespace BatchPDFCommand.Core
{
    /// <summary>
    /// A status indicator of enabling or disabling adding watermark
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Start turns the action on and Stop turns it off.
        /// </summary>
        Start,
        Stop
    }
}
