using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Linq;

namespace BatchPDFCommand.Core
{
    /// <summary>
    /// Represents a PFX certificate as a byte array.
    /// </summary>
    public class PfxCertificate
    {
        public PfxCertificate(byte[] data, string password)
        {
            string alias = null;
            Pkcs12Store pfx = new Pkcs12StoreBuilder().Build();
            pfx.Load(new MemoryStream(data), password.ToCharArray());
            // The first alias that has a private key is used. If none has a key, the last alias is
            // left and GetKey gives null, which throws below.
            foreach (var de in pfx.Aliases)
            {
                alias = (string)de;
                if (pfx.IsKeyEntry(alias))
                    break;
            }
            AsymmetricKeyEntry akp = pfx.GetKey(alias);
            if (akp == null)
                throw new Exception("Invalid PFX file or incorrect password");

            PrivateKey = akp.Key;
            X509CertificateEntry[] ce = pfx.GetCertificateChain(alias);
            // The chain is in the order the store returns it.
            Chain = ce.Select(x => x.Certificate).ToArray();
        }

        /// <summary>
        /// Gets or sets a certificate chain
        /// </summary>
        public X509Certificate[] Chain { get; set; }

        /// <summary>
        /// Gets or sets a private key
        /// </summary>
        public Org.BouncyCastle.Crypto.AsymmetricKeyParameter PrivateKey { get; set; }
    }
}
