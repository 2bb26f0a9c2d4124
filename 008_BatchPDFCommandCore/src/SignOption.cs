/*
 * Settings read by PdfSigner. X and Y place the visible signature's lower-left corner on page 1,
 * and an Image, when set, fixes the box size.
 */
using iTextSharp.text;

namespace BatchPDFCommand.Core
{
	public class SignOption : BaseOption
	{
		public PfxCertificate Certificate;
		public string SignatureName;
		public Image Image;
		public int X;
		public int Y;
		public bool VisibleSignature;
		public string Reason;
		public string Contact;
		public string Location;
		public CertifyLevel CertifyLevel;
		public PdfMetadata Metadata;
		public string OpenPassword;
		public string OwnerPassword;
		public Permissions Permission;
	}
}
