/*
 * Declares the decrypt verb, where a password and an optional PFX file choose between password and
 * certificate decryption. Both setters call RetrieveCertificate, so the certificate is loaded when
 * the second of the two non-empty values arrives, whatever order the parser sets them in. The
 * Actor getter then packs the result into a SecurityOption.
 */
using System.IO;
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("decrypt", HelpText = "Decrypt PDF documents with password or PFX file")]
    internal class DecryptOptions : CommonOptions<PdfDecryptor>
    {
        private string _password;
        private string _pfxFile;
        private PfxCertificate _certificate;

        public DecryptOptions()
        {
            
        }
        
        private void RetrieveCertificate()
        {
            // Without a PFX file the certificate stays null, which the Actor getter reads as
            // password security.
            if (string.IsNullOrEmpty(_password) || string.IsNullOrEmpty(_pfxFile))
            {
                return;
            }

            _certificate = new PfxCertificate(File.ReadAllBytes(_pfxFile), _password);
        }

        [Option('p', "password", Required = true, HelpText = "The password of the PDF document or the PFX file depends on what you choose to decrypt the PDF document")]
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RetrieveCertificate();
            }
        }

        [Option( "pfx", Required = false, MetaValue = "PFX FILE", HelpText = "The PFX file to be used to decrypt PDF document. If specified, indicates certificate security")]
        public string PfxFile
        {
            get
            {
                return _pfxFile;
            }
            set
            {
                _pfxFile = value;
                RetrieveCertificate();
            }
        }

        public override PdfDecryptor Actor
        {
            get
            {
                // The password goes in as the owner password in both modes; in certificate mode it
                // has also unlocked the PFX.
                SecurityOption option = new SecurityOption
                {
                    Certificate = _certificate,
                    SecurityLevel = _certificate == null ? SecurityLevel.PasswordSecurity : SecurityLevel.CertificateSecurity,
                    OwnerPassword = Password,
                } ;

                // Only password-based runs are marked parallel; certificate runs are not.
                option.CanBeParallel = option.SecurityLevel == SecurityLevel.PasswordSecurity;
                base.Actor.Option = option;
                return base.Actor;
            }
        }
    }
}
