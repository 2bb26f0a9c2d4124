namespace BatchPDFCommand.Core
{
    /// <summary>
    /// The enum of standard page format.
    /// </summary>
    public enum PageFormat
    {
        /// <summary>
        /// These name standard sizes: the A series and B5 are ISO formats, and the rest are North
        /// American.
        /// </summary>
        A0,
        A1,
        A2,
        A3,
        A4,
        A5,
        A6,

        B5,

        
        Letter,
        Legal,
        Ledger,
        P11x17
    }
}
