namespace BatchPDFCommand.Core
{
    /// <summary>
    /// This enum list two embedding layer - Overlay, individual layer of image or text
    /// above original pdf page. Underlay, origianl pdf page is overlap on this layer.
    /// </summary>
    public enum MarkEmbeddingLayer
    {
        /// <summary>
        /// Overlay draws the mark above the page content, while Underlay puts it beneath.
        /// </summary>
        Overlay,
        Underlay
    }
}
