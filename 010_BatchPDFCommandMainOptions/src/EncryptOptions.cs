/*
 * Declares the encrypt verb and turns its options into a SecurityOption on the shared
 * PdfEncryptor. As in decryption, Password and PfxFile both trigger RetrieveCertificate, so a
 * certificate is loaded once both are non-empty. The presence of that certificate switches the run
 * from password to certificate security. The copy, screen-reader, print and edit flags become the
 * document permissions.
 */
using System;
using System.IO;
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("encrypt", HelpText = "Encrypt PDF documents with password or PFX file")]
    internal class EncryptOptions: CommonOptions<PdfEncryptor>
    {
        private string _password;
        private string _pfxFile;
        private PfxCertificate _certificate;

        public EncryptOptions()
        {
            
        }

        [Option('p', "password", Required = true, HelpText = "The password of the PDF document or the PFX file depends on what you choose to encrypt the PDF document")]
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RetrieveCertificate();
            }
        }

        /// <summary>
        /// Defaults to an empty string; the Actor getter passes it as OpenPassword whatever the
        /// security level.
        /// </summary>
        [Option("openpassword", Required = false, Default = "", HelpText = "The open password. Only specify this when you use password security")]
        public string OpenPassword
        {
            get;
            set;
        }

        [Option("pfx", Required = false, MetaValue = "PFX FILE", HelpText = "The PFX file to be used to encrypt PDF document. If specified, indicates certificate security")]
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

        [Option("allowcopy", Default = false, Required = false, HelpText = "If present, indicates to allow content copying. Default to not")]
        public bool AllowCopy { get; set; }

        [Option("allowscreenreader", Default = false, Required = false, HelpText = "If present, indicates to allow screen reader. Default to not")]
        public bool AllowScreenReader { get; set; }

        /// <summary>
        /// Print and edit default to None and copy and screen reader default to off, so an encrypt
        /// with only -p forbids printing, editing, copying and screen reading.
        /// </summary>
        [Option("print", Default = PrintingPermission.None, Required = false, HelpText = "Specify print permission. Possible values: None, LowResolution, HighResolution")]
        public PrintingPermission PrintPermission { get; set; }

        [Option("edit", Default = EditingPermission.None, Required = false, HelpText = "Specify edit permission. Possible values: None, ManipulatePages, FillingSigning, FillingSigningCommenting, AllExceptPageExtraction")]
        public EditingPermission EditPermission { get; set; }

        private void RetrieveCertificate()
        {
            if (string.IsNullOrEmpty(_password) || string.IsNullOrEmpty(_pfxFile))
            {
                return;
            }

            // Any failure reading the file or building the certificate is rethrown as a plain
            // Exception with one fixed message, so callers see the same text for a missing file
            // and for a wrong password.
            try
            {
                _certificate = new PfxCertificate(File.ReadAllBytes(_pfxFile), _password);
            }
            catch
            {
                throw new Exception("Invalid PFX file or incorrect password");
            }
        }

        /// <summary>
        /// Each read builds a new SecurityOption and overwrites the actor's Option, so the returned
        /// actor reflects the option values as they stand at that moment.
        /// </summary>
        public override PdfEncryptor Actor
        {
            get
            {
                SecurityOption option = new SecurityOption
                {
                    Certificate = _certificate,
                    SecurityLevel = _certificate == null ? SecurityLevel.PasswordSecurity : SecurityLevel.CertificateSecurity,
                    OpenPassword = OpenPassword,
                    OwnerPassword = Password,
                    Permission = new Permissions
                    {
                        AllowCopyContent = AllowCopy,
                        AllowScreenReader = AllowScreenReader,
                        EditingPermission = EditPermission,
                        PrintingPermission = PrintPermission
                    }
                };
                // Parallel processing is allowed only for password security, matching the decrypt
                // verb.
                option.CanBeParallel = option.SecurityLevel == SecurityLevel.PasswordSecurity;
                base.Actor.Option = option;
                return base.Actor;
            }
        }
    }
}
