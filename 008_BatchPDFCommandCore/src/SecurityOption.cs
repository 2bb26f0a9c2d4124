/*
 * Settings read by PdfEncryptor and PdfDecryptor; SecurityLevel chooses between the password
 * fields and Certificate.
 */
namespace BatchPDFCommand.Core
{
	public class SecurityOption : BaseOption
	{
		public SecurityLevel SecurityLevel;
		public string OwnerPassword;
		public PfxCertificate Certificate;
		public string OpenPassword;
		public Permissions Permission;
	}
}
