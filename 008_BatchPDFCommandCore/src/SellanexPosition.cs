namespace BatchPDFCommand.Core
{
    /// <summary>
    /// This struct represent a position of sellanex. included offset, distance from the anchor;
    /// rotate, how much in degrees to rotate the sellanex.
    /// </summary>
    public struct SellanexPosition
    {
        /// <summary>
        /// Each axis has its own unit, so X and Y can mix units, such as inches across and a
        /// percentage down.
        /// </summary>
        public float X;
        public PositionUnit XUnit;

        public float Y;
        public PositionUnit YUnit;

        /// <summary>
        /// Rotation is given in degrees.
        /// </summary>
        public float Rotation;
    }
}
