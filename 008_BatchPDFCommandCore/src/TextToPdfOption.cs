/*
 * Font, color, page format, encoding and embedding settings that TextConverter copies onto its
 * converter.
 */
using System.Drawing;

namespace BatchPDFCommand.Core
{
	public class TextToPdfOption : BaseOption
	{
		public string FontName;
		public float FontSize;
		public Color FontColor;
		public PageFormat PageFormat;
		public string Encoding;
		public bool EmbedFont;
	}
}
