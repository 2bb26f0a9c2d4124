using System;
using System.Collections.Generic;
using System.IO;
using System.util;
using BatchPDFCommand.Main;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace BatchPdf.Tests
{
	/// <summary>
	/// A temporary folder with an output folder in it, and verbs run through Start.Run (behind
	/// the licence gate) with what they print.
	/// </summary>
	public abstract class BatchTest : IDisposable
	{
		protected readonly string _dir = Path.Combine(Path.GetTempPath(), "bpc-" + Guid.NewGuid().ToString("N"));
		protected readonly string _out;

		protected BatchTest()
		{
			_out = Path.Combine(_dir, "out");
			Directory.CreateDirectory(_out);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>Writes a PDF of pages of the given size, with a bookmark to its last page.</summary>
		protected string MakePdf(string name, int pages, float width, float height = 300)
		{
			string path = Path.Combine(_dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = File.Create(path))
			{
				var document = new Document(new Rectangle(width, height));
				var writer = PdfWriter.GetInstance(document, stream);
				document.Open();
				for (int i = 1; i <= pages; i++)
				{
					document.NewPage();
					document.Add(new Paragraph(name + " page " + i));
				}
				writer.Outlines = new List<INullValueDictionary<string, object>>
				{
					new NullValueDictionary<string, object> { ["Title"] = name, ["Action"] = "GoTo", ["Page"] = pages + " Fit" }
				};
				document.Close();
			}
			return path;
		}

		protected static string Run(params string[] args)
		{
			var output = new StringWriter();
			var (oldOut, oldError) = (Console.Out, Console.Error);
			Console.SetOut(output);
			Console.SetError(output);
			try
			{
				Start.Run(args);
			}
			finally
			{
				Console.SetOut(oldOut);
				Console.SetError(oldError);
			}
			return output.ToString();
		}
	}
}
