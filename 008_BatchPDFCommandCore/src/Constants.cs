/*
 * Shared string constants: the PDF extension, a CR-LF line break, a four-space indent, the default
 * merged-file name and a purchase link.
 */
namespace BatchPDFCommand.Core
{
    public static class Constants
    {
        public const string PdfExtension = ".pdf";
        public const string NewLine = "\r\n";
        public const string FourSpaces = "    ";
        public const string DefaultMergedFileName = "Merged";
        public const string PurchaseLink = "http://store.example/BuyNow.aspx?product=bpc";
    }

}
