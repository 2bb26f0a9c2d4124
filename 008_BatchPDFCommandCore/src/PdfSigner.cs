/*
 * Signs one PDF with a detached CMS signature made with the certificate's private key and SHA-256.
 * The signature can be visible on page 1, and the output can be password-encrypted. It fits into
 * the SinglePdfManipulator flow by swapping in a signature stamper and doing all the signing in
 * Manipulate.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace BatchPDFCommand.Core
{
	public class PdfSigner : SinglePdfManipulator<SignOption>
	{
		protected override void OpenStamper()
		{
			// '\0' keeps the source PDF version. The signed document is held in memory.
			Stamper = PdfStamper.CreateSignature(Reader, DestFileStream, '\0', null, false);
			// Encryption is added only when an open password is given; the owner password and
			// permissions are then applied with it.
			if (!string.IsNullOrEmpty(Option.OpenPassword))
			{
				Stamper.SetEncryption(true, Option.OpenPassword, Option.OwnerPassword, Option.Permission.AllPermissions);
			}
		}

		protected override void Manipulate()
		{
			// The info dictionary and the XMP stream are both built from the same metadata, so
			// Metadata must be set.
			Stamper.MoreInfo = Option.Metadata.Data;
			Stamper.XmpMetadata = Option.Metadata.GetStreamedMetadata();
			PdfSignatureAppearance appearance = Stamper.SignatureAppearance;
			appearance.Reason = Option.Reason;
			appearance.Contact = Option.Contact;
			appearance.Location = Option.Location;
			appearance.CertificationLevel = (int)Option.CertifyLevel;
			// An empty SignatureName lets the appearance generate a new field name.
			string signatureName = string.IsNullOrEmpty(Option.SignatureName) ? appearance.GetNewSigName() : Option.SignatureName;
			if (Option.VisibleSignature)
			{
				if (Option.Image != null)
				{
					Image img = Option.Image;
					// Graphic only: the image fills the box, with no description text.
					appearance.Image = img;
					appearance.Layer2Text = " ";
					appearance.Render = PdfSignatureAppearance.SignatureRender.Description;
					// The box takes the image's own size, so a 200 x 80 image at (36, 36) spans
					// from (36, 36) to (236, 116).
					float x0 = img.Width;
					float y0 = img.Height;
					appearance.SetVisibleSignature(new Rectangle(Option.X, Option.Y, Option.X + x0, Option.Y + y0),
						1, signatureName);
				}
				else
				{
					// Without an image, the box is 150 x 50 points, starting at (X, Y).
					appearance.SetVisibleSignature(new Rectangle(Option.X, Option.Y, Option.X + 150f, Option.Y + 50f), 1, signatureName);
				}
			}
			PfxCertificate cert = Option.Certificate;
			IExternalSignature pks = new PrivateKeySignature(cert.PrivateKey, "SHA-256");
			// No CRL, OCSP or timestamp clients are used, and 0 lets the library choose the
			// reserved signature size.
			MakeSignature.SignDetached(appearance, pks, cert.Chain, null, null, null, 0, CryptoStandard.Cms);
		}
	}
}
