/*
 * Converts one text file to a PDF with a shared TextToPdfConverter configured from the options.
 * The read encoding comes from Option.Encoding, used as a code page number when it parses and
 * otherwise as an encoding name. When the option is empty, a charset detector guesses the encoding
 * from the file's bytes, falling back to UTF-8.
 */
using System.IO;
using System.Text;
using Mozilla.CharDet;

namespace BatchPDFCommand.Core
{
	public class TextConverter : Actor<DestinationItem, TextToPdfOption>
	{
		private const int BufferSize = 0x400;
		/// <summary>
		/// One converter is static and shared by all instances; its properties are set again on
		/// every call before Convert.
		/// </summary>
		protected static readonly TextToPdfConverter Converter = new TextToPdfConverter();

		protected override void Work()
		{
			string sourceFile = WorkItem.Source;
			string destFile = WorkItem.Destination;
			Helper.VerifyItem(sourceFile, ref destFile);
			Encoding readEncoding = null;
			string enc = Option.Encoding;
			if (enc.IsNullOrEmpty())
			{
				using (FileStream fs = File.OpenRead(sourceFile))
				{
					readEncoding = DetectEncoding(fs);
				}
			}
			else
			{
				// Example: "1252" selects code page 1252, while a value ParseInt returns null for,
				// such as "utf-8", is looked up by name.
				int? codepage = enc.ParseInt();
				if (codepage != null)
				{
					readEncoding = Encoding.GetEncoding(codepage.Value);
				}
				else
				{
					readEncoding = Encoding.GetEncoding(enc);
				}
			}
			// A byte order mark in the file still overrides readEncoding in StreamReader.
			using (StreamReader reader = new StreamReader(sourceFile, readEncoding))
			{
				Converter.PageFormat = Option.PageFormat;
				Converter.FontName = Option.FontName;
				Converter.FontSize = Option.FontSize;
				Converter.FontColor = Option.FontColor;
				Converter.EmbedFont = Option.EmbedFont;
				Converter.Convert(reader, destFile);
			}
		}

		protected static Encoding DetectEncoding(FileStream fs)
		{
			byte[] buffer = new byte[BufferSize];
			UniversalDetector detector = new UniversalDetector();
			int readSize = 0;
			// Reads 1024-byte blocks until the detector reports a charset or the file ends.
			while ((readSize = fs.Read(buffer, 0, BufferSize)) > 0)
			{
				detector.HandleData(buffer, readSize);
				if (detector.DetectedCharsetName != null)
				{
					break;
				}
			}
			detector.DataEnd();
			try
			{
				// When the detector makes no guess at all, the file is read as UTF-8.
				return detector.DetectedCharsetName == null ? Encoding.UTF8 : Encoding.GetEncoding(detector.DetectedCharsetName);
			}
			catch (System.Exception)
			{
				// A guess the runtime has no encoding for (e.g. x-mac-cyrillic) is read as UTF-8 too.
				return Encoding.UTF8;
			}
		}
	}
}
