namespace BatchPDFCommand.Core
{
    /// <summary>
    /// This enum enumerate the unit types of length in Sellanex Mode
    /// </summary>
    public enum PositionUnit
    {
        Inch,
        Point,
        /// <summary>
        /// Percentage is a share of a length rather than an absolute distance.
        /// </summary>
        Percentage
    }
}
