/*
 * Collects the encryption settings: either an open and owner password pair or a PFX certificate
 * with its password, plus copy, screen-reader, print and edit permissions. Each read of Actor
 * copies all of these into a new Encryption option, with the four permission values nested in a
 * Permissions object. It stores that option on the base actor and returns the actor. Parallel
 * running is switched off for this verb.
 */
using BatchPDFCommand.Core;
using BatchPDFCommand.Core.Actors;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    internal class EncryptOptions : CommonOptions<PdfEncryptor>
    {
        /// <summary>
        /// This is a switch: leaving it out gives false, and giving the flag on the command line
        /// sets it to true.
        /// </summary>
        [Option("allowcopy", Required = false, DefaultValue = false, HelpText = "If present, indicates to allow content copy. Default to not")]
        public bool AllowCopy
        {
            get;
            set;
        }

        [Option("allowscreenreader", Required = false, DefaultValue = false, HelpText = "If present, indicates to allow screen reader. Default to not")]
        public bool AllowScreenReader
        {
            get;
            set;
        }

        /// <summary>
        /// Neither password has a default, so a password that is not given stays null and reaches
        /// the Encryption option as null.
        /// </summary>
        [Option("ownerpassword", Required = false, HelpText = "Optional owner password")]
        public string OwnerPassword
        {
            get;
            set;
        }

        [Option("openpassword", Required = false, HelpText = "Optional open password")]
        public string OpenPassword
        {
            get;
            set;
        }

        /// <summary>
        /// The path is passed through unchanged as PfxFilePath; this class neither checks that the
        /// file exists nor reads it.
        /// </summary>
        [Option("pfxfile", Required = false, HelpText = "If specified, pfx file will be used to encrypt instead of passwords. ")]
        public string PfxFile
        {
            get;
            set;
        }

        [Option("certificatepassword", Required = false, HelpText = "To be used in combination with pfx file")]
        public string CertificatePassword
        {
            get;
            set;
        }

        /// <summary>
        /// The value is parsed from the enum member name typed after --print, and is None when the
        /// option is absent.
        /// </summary>
        [Option("print", Required = false, DefaultValue = PrintingPermission.None, HelpText = "Specify print permission. Possible values: None, LowResolution, HighResolution")]
        public PrintingPermission PrintPermission
        {
            get;
            set;
        }

        [Option("edit", Required = false, DefaultValue = EditingPermission.None, HelpText = "Specify edit permission. Possible values: None, ManipulatePages, FillingSigning, FillingSigningCommenting, AllExceptPageExtraction")]
        public EditingPermission EditPermission
        {
            get;
            set;
        }

        public override PdfEncryptor Actor
        {
            get
            {
                base.Actor.Option = new Encryption
                {
                    CanBeParallel = false,
                    OpenPassword = OpenPassword,
                    OwnerPassword = OwnerPassword,
                    Permission = new Permissions
                    {
                        AllowCopyContent = AllowCopy,
                        AllowScreenReader = AllowScreenReader,
                        EditingPermission = EditPermission,
                        PrintingPermission = PrintPermission
                    },
                    PfxFilePath = PfxFile,
                    CertificatePassword = CertificatePassword
                };
                return base.Actor;
            }
        }
    }
}
