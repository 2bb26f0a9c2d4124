/*
 * Opens a protected source PDF with either the owner password or a certificate, so the inherited
 * stamper flow can rewrite it. It adds no Manipulate step of its own.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace BatchPDFCommand.Core
{
	public class PdfDecryptor : SinglePdfManipulator<SecurityOption>
	{
		private string Password
		{
			get { return Option.OwnerPassword; }
		}

		private bool IsPasswordSecurity
		{
			get { return Option.SecurityLevel == SecurityLevel.PasswordSecurity; }
		}

		protected override void ReadPdf(string path)
		{
			using FileStream fs = File.OpenRead(path);
			// SecurityLevel picks the unlocking method: password security uses OwnerPassword, and
			// any other level uses the certificate.
			if (IsPasswordSecurity)
			{
				try
				{
					Reader = new PdfReader(fs, DocWriter.GetIsoBytes(Password), true);
				}
				catch
				{
					// Any failure while opening, not only a wrong password, surfaces with this
					// message.
					throw new SellanexException("Invalid password");
				}
			}
			else
			{
				try
				{
					PfxCertificate cert = Option.Certificate;
					// Only the first certificate of the chain is passed, together with the private
					// key.
					Reader = new PdfReader(fs, cert.Chain[0], cert.PrivateKey);
				}
				catch
				{
					throw new SellanexException("Invalid certificate");
				}
			}
		}
	}
}
