/*
 * Adds four margin strings and a WkHtmlToXSharp page orientation to the BaseOption settings.
 */
using WkHtmlToXSharp;

namespace BatchPDFCommand.Core
{
	public class HtmlToPdfOption : BaseOption
	{
		public string MarginTop;
		public string MarginLeft;
		public string MarginBottom;
		public string MarginRight;
		public PdfOrientation Orientation;
	}
}
