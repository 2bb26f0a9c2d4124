using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BatchPDFCommand.Core
{
	/// <summary>
	/// A kind of input file, known by its extensions (with the leading dot).
	/// </summary>
	public class FileFormat
	{
		public static readonly FileFormat PdfFiles = new FileFormat(".pdf");
		public static readonly FileFormat TiffImage = new FileFormat(".tif", ".tiff");
		public static readonly FileFormat Images = new FileFormat(".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff");
		public static readonly FileFormat PlainTextFiles = new FileFormat(".txt");
		public static readonly FileFormat HtmlFiles = new FileFormat(".html", ".htm");

		public FileFormat(params string[] extensions)
		{
			Extensions = new Collection<string>(extensions);
		}

		public Collection<string> Extensions { get; private set; }

		public Collection<string> Wildcards
		{
			get { return new Collection<string>(Extensions.Select(ext => "*" + ext).ToList()); }
		}

		public bool IsOneOf(string fileName)
		{
			return !string.IsNullOrEmpty(fileName)
				&& Extensions.Any(ext => fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
		}
	}
}
