using iTextSharp.text.pdf;

namespace BatchPDFCommand.Core.Actors
{
    /// <summary>
    /// Sets the Adobe extended metadata stored in the PDF file.
    /// </summary>
    public class PdfMetadataAdder : SinglePdfManipulator<PdfMetadata>
    {
        public PdfMetadataAdder() { }

        protected override void Manipulate()
        {
            // SetStandardMetadata
            Stamper.MoreInfo = Option.Data;
            // Both the info dictionary and the XMP stream are replaced from the same option
            // object.
            Stamper.XmpMetadata = Option.GetStreamedMetadata();
        }
    }
}
