using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using iTextSharp.text.pdf.security;

namespace BatchPDFCommand.Core
{
	/// <summary>
	/// Signs with a private key held in memory (e.g. from a PFX file), as PdfSigner needs for
	/// MakeSignature.SignDetached.
	/// </summary>
	public class PrivateKeySignature : IExternalSignature
	{
		private readonly AsymmetricKeyParameter _key;
		private readonly string _hashAlgorithm;

		/// <param name="hashAlgorithm">e.g. "SHA-256"</param>
		public PrivateKeySignature(AsymmetricKeyParameter key, string hashAlgorithm)
		{
			_key = key;
			_hashAlgorithm = hashAlgorithm;
		}

		public string GetHashAlgorithm()
		{
			return _hashAlgorithm;
		}

		public string GetEncryptionAlgorithm()
		{
			if (_key is RsaKeyParameters)
				return "RSA";
			return _key is DsaKeyParameters ? "DSA" : "ECDSA";
		}

		/// <summary>
		/// Hashes the message and signs the hash.
		/// </summary>
		public byte[] Sign(byte[] message)
		{
			ISigner signer = SignerUtilities.GetSigner(_hashAlgorithm.Replace("-", "") + "with" + GetEncryptionAlgorithm());
			signer.Init(true, _key);
			signer.BlockUpdate(message, 0, message.Length);
			return signer.GenerateSignature();
		}
	}
}
