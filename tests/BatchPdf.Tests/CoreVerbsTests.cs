using System;
using System.IO;
using System.Linq;
using BatchPDFCommand.Main;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace BatchPdf.Tests
{
	/// <summary>
	/// merge, burst, encrypt, decrypt and metadata through Start.Run (behind the licence gate),
	/// and the gate itself through Start.Main.
	/// </summary>
	public class CoreVerbsTests : BatchTest
	{
		private static PdfReader Open(string path, string password = null)
		{
			return password == null ? new PdfReader(File.ReadAllBytes(path)) : new PdfReader(File.ReadAllBytes(path), DocWriter.GetIsoBytes(password));
		}

		[Fact]
		public void MergeKeepsPageOrderAndShiftsBookmarks()
		{
			string a = MakePdf("a.pdf", 3, 200);
			string b = MakePdf("b.pdf", 2, 300);

			Run("merge", "-i", a, b, "-o", _out, "-f", "Both");

			var reader = Open(Path.Combine(_out, "Both.pdf"));
			Assert.Equal(new[] { 200f, 200f, 200f, 300f, 300f },
				Enumerable.Range(1, reader.NumberOfPages).Select(i => reader.GetPageSize(i).Width));
			var bookmarks = SimpleBookmark.GetBookmark(reader);
			Assert.Equal(new[] { "a.pdf 3", "b.pdf 5" },
				bookmarks.Select(m => m["Title"] + " " + ((string)m["Page"]).Split(' ')[0]));
		}

		[Fact]
		public void BurstWritesOneFilePerStep()
		{
			string doc = MakePdf("doc.pdf", 5, 200);

			Run("burst", "-i", doc, "-o", _out, "-s", "2");

			string folder = Directory.GetDirectories(_out).Single();
			Assert.StartsWith("doc.Bursted.", Path.GetFileName(folder));
			var files = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
			Assert.Equal(new[] { "doc - 1.pdf", "doc - 2.pdf", "doc - 3.pdf" }, files.Select(Path.GetFileName));
			Assert.Equal(new[] { 2, 2, 1 }, files.Select(f => Open(f).NumberOfPages));
		}

		[Fact]
		public void EncryptThenDecryptWithOwnerPassword()
		{
			string doc = MakePdf("doc.pdf", 1, 200);
			string encrypted = Path.Combine(_dir, "enc");

			Run("encrypt", "-i", doc, "-o", encrypted, "-p", "owner", "--openpassword", "user", "--print", "highresolution");

			string locked = Path.Combine(encrypted, "doc.pdf");
			Assert.ThrowsAny<Exception>(() => Open(locked));
			Assert.True(Open(locked, "user").IsEncrypted());

			string wrong = Run("decrypt", "-i", locked, "-o", _out, "-p", "nope");
			Assert.Contains("Invalid password", wrong);
			Assert.Contains("0 items done, 1 items failed", wrong);

			Run("decrypt", "-i", locked, "-o", _out, "-p", "owner", "--overwrite");
			var reader = Open(Path.Combine(_out, "doc.pdf"));
			Assert.False(reader.IsEncrypted());
			Assert.Equal(1, reader.NumberOfPages);
		}

		[Fact]
		public void MetadataIsWrittenToInfoAndXmp()
		{
			string doc = MakePdf("doc.pdf", 1, 200);

			Run("metadata", "-i", doc, "-o", _out, "--author", "Ann", "--title", "Plans");

			var reader = Open(Path.Combine(_out, "doc.pdf"));
			Assert.Equal("Ann", reader.Info["Author"]);
			Assert.Equal("Plans", reader.Info["Title"]);
			Assert.Contains("Plans", System.Text.Encoding.UTF8.GetString(reader.Metadata));
		}

		/// <summary>
		/// Named files go straight to the output folder, files found in folders keep their
		/// sub-folder with --mirror; an existing output gets a numbered name unless --overwrite.
		/// </summary>
		[Fact]
		public void OutputNamesFollowMirrorAndOverwrite()
		{
			string named = MakePdf("named.pdf", 1, 200);
			MakePdf("tree/top.pdf", 1, 200);
			MakePdf("tree/sub/deep.pdf", 1, 200);
			string[] args = { "metadata", "-i", named, Path.Combine(_dir, "tree"), "-o", _out, "--mirror", "--title", "T" };

			Assert.Contains("3 items done", Run(args));
			Run(args);
			Run(args.Concat(new[] { "--overwrite" }).ToArray());

			string[] expected = { "named.pdf", "named2.pdf", "sub/deep.pdf", "sub/deep2.pdf", "top.pdf", "top2.pdf" };
			Assert.Equal(expected, Directory.GetFiles(_out, "*", SearchOption.AllDirectories)
				.Select(f => f.Substring(_out.Length + 1)).OrderBy(f => f, StringComparer.Ordinal));
		}

		[Fact]
		public void LicenceGateStopsVerbsAndRefusesKeys()
		{
			string doc = MakePdf("doc.pdf", 1, 200);
			var error = new StringWriter();
			var oldError = Console.Error;
			Console.SetError(error);
			try
			{
				Start.Main(new[] { "metadata", "-i", doc, "-o", _out, "--title", "T" });
				Start.Main(new[] { "activate", "-k", "AAAA-BBBB" });
			}
			finally
			{
				Console.SetError(oldError);
			}

			Assert.Contains("Trial expired", error.ToString());
			Assert.Contains("\"AAAA-BBBB\" is invalid", error.ToString());
			Assert.Empty(Directory.GetFiles(_out));
		}
	}
}
