namespace BatchPDFCommand.Core
{
    /// <summary>
    /// The length units supported by the iText API
    /// </summary>
    public enum UnitType
    {
        /// <summary>
        /// Point is iText's native unit, with 72 points to an inch.
        /// </summary>
        Point,
        Millimeter,
        Centimeter,
        Inch,
        Pica
    }
}
