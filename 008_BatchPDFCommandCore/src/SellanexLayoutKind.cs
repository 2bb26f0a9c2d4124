namespace BatchPDFCommand.Core
{
    /// <summary>
    /// This enum enumerate possible options using Stamp Generator for Stamp file name<br />
    /// corresponding anchor of embedding location. Lower Left -> Lower right
    /// </summary>
    /// <remarks>
    /// Possible options
    /// | 8  5  2 |
    /// | 7  4  1 |
    /// | 6  3  0 |
    /// </remarks>
    public enum SellanexLayoutKind
    {
        /// <summary>
        /// Declaration order fixes each member's numeric value, so reordering changes any stored or
        /// mapped values.
        /// </summary>
        UpperLeft,
        LowerLeft,
        UpperRight,
        LowerRight,
        UpperMiddle,
        LowerMiddle,
        Center,
        LowerLeftToUpperRight,
        UpperLeftToLowerRight,
        /// <summary>
        /// Custom takes an explicitly given position instead of a preset anchor.
        /// </summary>
        Custom
    }
}
