using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace BatchPdf.Tests
{
	/// <summary>
	/// textmark, imagemark, stamp, sign, text, image and html through Start.Run (behind the
	/// licence gate), checked in the PDF they write.
	/// </summary>
	public class MoreVerbsTests : BatchTest
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		internal string MakePng(string name, int width, int height)
		{
			string path = Path.Combine(_dir, name);
			using (var bitmap = new Bitmap(width, height))
			{
				using (var g = Graphics.FromImage(bitmap))
					g.Clear(Color.Red);
				bitmap.Save(path, ImageFormat.Png);
			}
			return path;
		}

		/// <summary>
		/// An uncompressed grey TIFF with one frame per width (height 10); written by hand since
		/// libgdiplus saves no multi-frame TIFF.
		/// </summary>
		private string MakeTiff(string name, params int[] widths)
		{
			string path = Path.Combine(_dir, name);
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(new byte[] { 0x49, 0x49, 42, 0 });
				writer.Write(8);
				foreach (var width in widths)
				{
					long ifd = writer.BaseStream.Position, pixels = ifd + 2 + 9 * 12 + 4;
					int[][] tags = { new[] { 256, 3, width }, new[] { 257, 3, 10 }, new[] { 258, 3, 8 }, new[] { 259, 3, 1 },
						new[] { 262, 3, 1 }, new[] { 273, 4, (int)pixels }, new[] { 277, 3, 1 }, new[] { 278, 3, 10 }, new[] { 279, 4, width * 10 } };
					writer.Write((short)tags.Length);
					foreach (var tag in tags)
					{
						writer.Write((short)tag[0]);
						writer.Write((short)tag[1]);
						writer.Write(1);
						writer.Write(tag[2]);
					}
					bool last = width == widths.Last();
					writer.Write(last ? 0 : (int)(pixels + width * 10));
					writer.Write(Enumerable.Repeat((byte)128, width * 10).ToArray());
				}
			}
			return path;
		}

		private string MakeFile(string name, string text, Encoding encoding)
		{
			string path = Path.Combine(_dir, name);
			File.WriteAllText(path, text, encoding);
			return path;
		}

		private static string[] PageTexts(string pdf)
		{
			using (var document = PigDocument.Open(File.ReadAllBytes(pdf)))
				return document.GetPages().Select(p => p.Text).ToArray();
		}

		/// <summary>The translation (e, f) of each "cm" on the page's own content.</summary>
		private static string[] Placements(PdfReader reader, int page)
		{
			string content = Latin1.GetString(reader.GetPageContent(page));
			return Regex.Matches(content, @"(?m)^\S+ \S+ \S+ \S+ (\S+) (\S+) cm").Cast<Match>()
				.Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();
		}

		private static PdfDictionary[] XObjects(PdfDictionary resources)
		{
			var xobjects = resources?.GetAsDict(PdfName.Xobject);
			return xobjects == null ? new PdfDictionary[0]
				: xobjects.Keys.Select(key => (PdfDictionary)PdfReader.GetPdfObject(xobjects.Get(key))).ToArray();
		}

		/// <summary>Per page, the marks (forms) drawn on it that hold an image.</summary>
		private static int[] ImageMarksPerPage(string pdf)
		{
			var reader = new PdfReader(File.ReadAllBytes(pdf));
			return Enumerable.Range(1, reader.NumberOfPages).Select(i => XObjects(reader.GetPageN(i).GetAsDict(PdfName.Resources))
				.Count(form => XObjects(form.GetAsDict(PdfName.Resources)).Any(x => PdfName.Image.Equals(x.Get(PdfName.Subtype))))).ToArray();
		}

		[Fact]
		public void TextMarkIsOnEveryPageAndVisibleByDefault()
		{
			string doc = MakePdf("doc.pdf", 2, 600, 800);

			Assert.Contains("1 items done", Run("textmark", "-i", doc, "-o", _out, "-t", "Draft Über", "-f", "DejaVu Sans", "-s", "30"));

			string result = Path.Combine(_out, "doc.pdf");
			Assert.All(PageTexts(result), text => Assert.Contains("Draft Über", text));
			// Without --opacity the mark is fully opaque: no transparency state at all.
			Assert.DoesNotContain("/ca", Latin1.GetString(File.ReadAllBytes(result)));
		}

		/// <summary>
		/// A custom position in percent centres the mark like the Center layout; points are taken
		/// as they are, measured from the top. The opacity becomes the text's fill opacity.
		/// </summary>
		[Fact]
		public void TextMarkCustomPositionUnits()
		{
			string doc = MakePdf("doc.pdf", 1, 600, 800);
			string[] mark = { "textmark", "-i", doc, "-t", "X", "-f", "DejaVu Sans", "-s", "20", "--overwrite" };

			Run(mark.Concat(new[] { "-o", Path.Combine(_dir, "c") }).ToArray());
			Run(mark.Concat(new[] { "-o", Path.Combine(_dir, "p"), "--layout", "Custom", "--position", "50%,50%,0" }).ToArray());
			Run(mark.Concat(new[] { "-o", _out, "--layout", "custom", "--position", "10pt,20pt,0", "--foreground", "--opacity", "40" }).ToArray());

			string[] center = Placements(new PdfReader(File.ReadAllBytes(Path.Combine(_dir, "c", "doc.pdf"))), 1);
			Assert.Equal(center, Placements(new PdfReader(File.ReadAllBytes(Path.Combine(_dir, "p", "doc.pdf"))), 1));
			var reader = new PdfReader(File.ReadAllBytes(Path.Combine(_out, "doc.pdf")));
			Assert.StartsWith("10 ", Placements(reader, 1).Single());
			// --foreground draws the mark after the page's own text.
			string content = Latin1.GetString(reader.GetPageContent(1));
			Assert.True(content.IndexOf(" cm") > content.IndexOf("Tj"));
			Assert.Contains("/ca 0.4", Latin1.GetString(File.ReadAllBytes(Path.Combine(_out, "doc.pdf"))));
		}

		[Fact]
		public void ImageMarkOnEveryPageStampOnlyOnFirst()
		{
			string doc = MakePdf("doc.pdf", 3, 600, 800);
			string image = MakePng("mark.png", 40, 20);

			Run("imagemark", "-i", doc, "-o", _out, "--image", image, "--opacity", "50", "--layout", "UpperLeftToLowerRight");
			Assert.Equal(new[] { 1, 1, 1 }, ImageMarksPerPage(Path.Combine(_out, "doc.pdf")));

			string stamps = Path.Combine(_dir, "stamps");
			Run("stamp", "-i", doc, "-o", stamps, "--image", image, "--position", "1,2,0");
			var reader = new PdfReader(File.ReadAllBytes(Path.Combine(stamps, "doc.pdf")));
			Assert.Equal(new[] { 1, 0, 0 }, ImageMarksPerPage(Path.Combine(stamps, "doc.pdf")));
			// 1 inch from the left, 2 inches below the top edge of the 800 pt page.
			Assert.Equal("72 636", Placements(reader, 1).Single());
		}

		internal string MakePfx(string password)
		{
			var generator = new RsaKeyPairGenerator();
			generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
			var keys = generator.GenerateKeyPair();
			var certificates = new X509V3CertificateGenerator();
			var name = new X509Name("CN=Batch test");
			certificates.SetSerialNumber(BigInteger.One);
			certificates.SetIssuerDN(name);
			certificates.SetSubjectDN(name);
			certificates.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			certificates.SetNotAfter(DateTime.UtcNow.AddDays(1));
			certificates.SetPublicKey(keys.Public);
			var certificate = certificates.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private));
			var store = new Pkcs12StoreBuilder().Build();
			store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
			string path = Path.Combine(_dir, "id.pfx");
			using (var stream = File.Create(path))
				store.Save(stream, password.ToCharArray(), new SecureRandom());
			return path;
		}

		private static float[] SignatureBox(PdfReader reader)
		{
			var box = reader.GetPageN(1).GetAsArray(PdfName.Annots).ArrayList
				.Select(a => ((PdfDictionary)PdfReader.GetPdfObject(a)).GetAsArray(PdfName.Rect)).Single();
			return box.ArrayList.Select(n => ((PdfNumber)n).FloatValue).ToArray();
		}

		[Fact]
		public void SignWithPfxGivesValidCertifiedVisibleSignature()
		{
			string doc = MakePdf("doc.pdf", 1, 600, 800);
			string pfx = MakePfx("secret");

			Assert.Contains("1 items done", Run("sign", "-i", doc, "-o", _out, "--pfx", pfx, "--password", "secret",
				"--visible", "--position", "400,300", "--level", "FormFilling", "--reason", "Approved"));

			var reader = new PdfReader(File.ReadAllBytes(Path.Combine(_out, "doc.pdf")));
			var fields = reader.AcroFields;
			string name = fields.GetSignatureNames().Single();
			var signature = fields.VerifySignature(name);
			Assert.True(signature.Verify());
			Assert.Equal("Approved", signature.Reason);
			Assert.Equal(new[] { 400f, 300f, 550f, 350f }, SignatureBox(reader));
			var reference = (PdfDictionary)((PdfArray)((PdfDictionary)PdfReader.GetPdfObject(
				((PdfDictionary)reader.Catalog.Get(PdfName.Perms)).Get(PdfName.Docmdp))).Get(PdfName.Reference)).ArrayList[0];
			Assert.Equal(2, ((PdfNumber)reference.GetAsDict(PdfName.Transformparams).Get(PdfName.P)).IntValue);

			// With an image the box takes the image's size.
			string withImage = Path.Combine(_dir, "image");
			Run("sign", "-i", doc, "-o", withImage, "--pfx", pfx, "--password", "secret", "--visible", "--position", "10,20",
				"--image", MakePng("sign.png", 80, 30));
			reader = new PdfReader(File.ReadAllBytes(Path.Combine(withImage, "doc.pdf")));
			Assert.True(reader.AcroFields.VerifySignature(reader.AcroFields.GetSignatureNames().Single()).Verify());
			Assert.Equal(new[] { 10f, 20f, 90f, 50f }, SignatureBox(reader));
		}

		[Fact]
		public void TextFileBecomesPdfWithItsLines()
		{
			string utf8 = MakeFile("notes.txt", "Grüße aus Köln\r\nZweite Zeile\n", new UTF8Encoding(false));

			Run("text", "-i", utf8, "-o", _out, "-f", "DejaVu Sans", "-s", "12", "-p", "A4", "--embed");

			string result = Path.Combine(_out, "notes.pdf");
			string text = PageTexts(result).Single();
			Assert.Contains("Grüße aus Köln", text);
			Assert.Contains("Zweite Zeile", text);
			Assert.Equal(595f, new PdfReader(File.ReadAllBytes(result)).GetPageSize(1).Width);
		}

		[Fact]
		public void TextFileInWindows1252IsReadWithoutAnEncodingGiven()
		{
			string letter = MakeFile("letter.txt", "Sehr geehrte Damen und Herren,\r\nfür Ihre Anfrage danken wir Ihnen. Die Größe der Lieferung wird nächste Woche geprüft.\r\n",
				Encoding.GetEncoding(1252));

			Run("text", "-i", letter, "-o", _out, "-f", "DejaVu Sans", "-s", "12");

			Assert.Contains("Die Größe der Lieferung wird nächste Woche geprüft.", PageTexts(Path.Combine(_out, "letter.pdf")).Single());
		}

		/// <summary>
		/// A number given as the encoding is a code page, anything else an encoding name; an
		/// unknown one fails the item. An unknown font family falls back with a warning.
		/// </summary>
		[Fact]
		public void TextEncodingAndFontFallback()
		{
			string latin = MakeFile("latin.txt", "Straße", Encoding.GetEncoding(1252));

			Run("text", "-i", latin, "-o", _out, "-f", "DejaVu Sans", "-s", "12", "-e", "1252");
			string failed = Run("text", "-i", latin, "-o", _out, "-f", "DejaVu Sans", "-s", "12", "-e", "no-such-charset");
			string fallback = Run("text", "-i", latin, "-o", Path.Combine(_dir, "f"), "-f", "No Such Family", "-s", "12", "-e", "windows-1252");

			Assert.Contains("Straße", PageTexts(Path.Combine(_out, "latin.pdf")).Single());
			Assert.Contains("0 items done, 1 items failed", failed);
			Assert.Contains("Cannot create font family No Such Family", fallback);
			Assert.Contains("Straße", PageTexts(Path.Combine(_dir, "f", "latin.pdf")).Single());
		}

		[Fact]
		public void ImagesAndTiffFramesBecomePages()
		{
			string png = MakePng("photo.png", 60, 30);
			string tiff = MakeTiff("scan.tif", 50, 51);

			Assert.Contains("2 items done", Run("image", "-i", png, tiff, "-o", _out));

			var photo = new PdfReader(File.ReadAllBytes(Path.Combine(_out, "photo.pdf")));
			Assert.Equal(new[] { 1, 60, 30 }, new[] { photo.NumberOfPages, (int)photo.GetPageSize(1).Width, (int)photo.GetPageSize(1).Height });
			var reader = new PdfReader(File.ReadAllBytes(Path.Combine(_out, "scan.pdf")));
			Assert.Equal(new[] { 50f, 51f }, Enumerable.Range(1, reader.NumberOfPages).Select(i => reader.GetPageSize(i).Width));
		}

		[Fact]
		public void HtmlFileBecomesPdf()
		{
			string html = MakeFile("page.html", "<html><body><h1>Quarterly report</h1></body></html>", Encoding.UTF8);

			Run("html", "-i", html, "-o", _out, "--margin", "2", "--landscape");

			var reader = new PdfReader(File.ReadAllBytes(Path.Combine(_out, "page.pdf")));
			var size = reader.GetPageSizeWithRotation(1);
			Assert.True(size.Width > size.Height);
			Assert.Contains("Quarterly", PageTexts(Path.Combine(_out, "page.pdf")).Single());
		}
	}
}
