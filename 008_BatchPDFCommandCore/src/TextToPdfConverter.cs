using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;

namespace BatchPDFCommand.Core
{
	/// <summary>
	/// Writes a plain text as PDF, one paragraph per line, on pages of the given format in the
	/// given font, size and colour.
	/// </summary>
	public class TextToPdfConverter
	{
		public PageFormat PageFormat { get; set; }
		public string FontName { get; set; }
		public float FontSize { get; set; }
		public Color FontColor { get; set; }
		public bool EmbedFont { get; set; }

		public void Convert(TextReader reader, string destination)
		{
			Font font = SharpHelper.GetFont(FontName, EmbedFont, FontSize, new BaseColor(FontColor), Font.NORMAL);
			var doc = new Document(GetPageSize(PageFormat));
			using (var stream = File.Create(destination))
			{
				var writer = PdfWriter.GetInstance(doc, stream);
				doc.Open();
				// An empty text still gives one (empty) page.
				writer.PageEmpty = false;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// A blank line keeps its height.
					doc.Add(new Paragraph(line.Length == 0 ? " " : line, font));
				}
				doc.Close();
				writer.Close();
			}
		}

		/// <summary>
		/// The page sizes are named as in PageFormat, except 11x17.
		/// </summary>
		public static Rectangle GetPageSize(PageFormat format)
		{
			string name = format == PageFormat.P11x17 ? "_11X17" : format.ToString();
			return (Rectangle)typeof(PageSize).GetField(name).GetValue(null);
		}
	}
}
