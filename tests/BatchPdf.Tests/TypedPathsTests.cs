using System;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Xunit;

namespace BatchPdf.Tests
{
	/// <summary>Output folders and paths typed relative to the current folder, through Start.Run.</summary>
	public class TypedPathsTests : BatchTest
	{
		private static string RunIn(string folder, params string[] args)
		{
			string old = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(folder);
			try
			{
				return Run(args);
			}
			finally
			{
				Directory.SetCurrentDirectory(old);
			}
		}

		[Fact]
		public void MergeCreatesTheOutputFolder()
		{
			string output = Path.Combine(_dir, "new", "joined");

			Assert.Contains("2 items done", Run("merge", "-i", MakePdf("a.pdf", 1, 200), MakePdf("b.pdf", 2, 300), "-o", output, "-f", "Joined"));

			Assert.Equal(3, new PdfReader(File.ReadAllBytes(Path.Combine(output, "Joined.pdf"))).NumberOfPages);
		}

		[Fact]
		public void MirrorOfRelativeFolderKeepsOnlyItsSubfolders()
		{
			MakePdf("in/tree/top.pdf", 1, 200);
			MakePdf("in/tree/sub/deep.pdf", 1, 200);

			Assert.Contains("2 items done", RunIn(_dir, "metadata", "-i", "in/tree", "-o", _out, "--mirror", "--title", "T"));

			Assert.Equal(new[] { "sub/deep.pdf", "top.pdf" }, Directory.GetFiles(_out, "*", SearchOption.AllDirectories)
				.Select(f => f.Substring(_out.Length + 1)).OrderBy(f => f, StringComparer.Ordinal));
		}

		[Fact]
		public void SignTakesImageByRelativePath()
		{
			string doc = MakePdf("doc.pdf", 1, 600, 800);
			using (var files = new MoreVerbsTests())
			{
				string pfx = files.MakePfx("secret");
				files.MakePng("sign.png", 80, 30);

				Assert.Contains("1 items done", RunIn(Path.GetDirectoryName(pfx), "sign", "-i", doc, "-o", _out, "--pfx", pfx,
					"--password", "secret", "--visible", "--image", "sign.png"));
			}

			var reader = new PdfReader(File.ReadAllBytes(Path.Combine(_out, "doc.pdf")));
			Assert.True(reader.AcroFields.VerifySignature(reader.AcroFields.GetSignatureNames().Single()).Verify());
		}
	}
}
