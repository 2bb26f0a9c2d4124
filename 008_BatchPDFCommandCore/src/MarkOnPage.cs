namespace BatchPDFCommand.Core
{
    /// <summary>
    /// This enum list four options represent which pages will be embedded image or text.
    /// </summary>
    public enum MarkOnPage
    {
        AllPages,
        /// <summary>
        /// FirstPage marks only the first page of each document.
        /// </summary>
        FirstPage,
        OddPages,
        EvenPages
    }
}
