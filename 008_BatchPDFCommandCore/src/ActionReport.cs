namespace BatchPDFCommand.Core
{
    /// <summary>
    /// A structure record the total count of pdf files were processed before all items finished
    /// </summary>
    public struct ActionReport
    {
        /// <summary>
        /// Counts for one batch. When preparation fails, all items are counted as undone.
        /// </summary>
        public int DoneItemsCount;
        public int UndoneItemsCount;
        public int ErrorItemsCount;
    }
}
