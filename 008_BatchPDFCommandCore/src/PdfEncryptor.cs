/*
 * Encrypts a PDF through the inherited stamper, either with open and owner passwords or, for any
 * other SecurityLevel, with the certificate chain as recipients.
 */
using iTextSharp.text.pdf;
using System.IO;

namespace BatchPDFCommand.Core
{
	public class PdfEncryptor : SinglePdfManipulator<SecurityOption>
	{
		private bool IsPasswordSecurity
		{
			get
			{
				return Option.SecurityLevel == SecurityLevel.PasswordSecurity;
			}
		}

		protected override void ReadPdf(string path)
		{
			Reader = new PdfReader(File.ReadAllBytes(path));
		}

		protected override void Manipulate()
		{
			if (IsPasswordSecurity)
			{
				Stamper.SetEncryption(true, Option.OpenPassword, Option.OwnerPassword, Option.Permission.AllPermissions);
			}
			else
			{
				// Every recipient gets the same permission value, with 128-bit standard
				// encryption.
				Stamper.SetEncryption(Option.Certificate.Chain, new int[] { Option.Permission.AllPermissions }, PdfWriter.STANDARD_ENCRYPTION_128);
			}
		}
	}
}
