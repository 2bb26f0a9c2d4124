/*
 * Gathers everything the sign verb needs: the PFX certificate and its password, the certify level,
 * an optional visible-signature appearance, signing details, document metadata and an optional
 * encryption layer with permissions. Both the PFX path setter and the password setter call
 * RetrieveCertificate, so the certificate is built once both values are present, in whichever
 * order the parser sets them. The image and position setters parse their input straight away into
 * private fields and throw on bad input. Each read of Actor assembles all of this into one
 * SignOption, with parallel running off, and returns the base actor.
 */
using System;
using System.Linq;
using BatchPDFCommand.Core;
using CommandLine;
using iTextSharp.text;
using System.IO;

namespace BatchPDFCommand.Main.Options
{
    [Verb("sign", HelpText = "Sign PDF documents using PFX file")]
    internal class SignOptions : CommonOptions<PdfSigner>
    {
        /// <summary>
        /// Stays null until both the PFX path and its password are non-empty.
        /// </summary>
        private PfxCertificate _certificate;
        private string _pfxFile;
        private string _password;
        private Image _image;
        /// <summary>
        /// These hold the coordinates of the visible signature in points and are filled by the
        /// Position setter.
        /// </summary>
        private int _x;
        private int _y;

        /// <summary>
        /// Returns early while either value is null or empty. Once both are set, it reads the whole
        /// file and builds the certificate. ReadAllBytes throws for a missing file, and that
        /// exception comes out of whichever setter ran last.
        /// </summary>
        private void RetrieveCertificate()
        {
            if (string.IsNullOrEmpty(_password) || string.IsNullOrEmpty(_pfxFile))
                return;
            // Each call replaces any earlier certificate, so setting either value again rebuilds
            // the certificate from the current pair.
            _certificate = new PfxCertificate(File.ReadAllBytes(_pfxFile), _password);
        }

        [Option("pfx", Required = true, MetaValue = "PFX FILE", HelpText = "The PFX file to be used to sign PDF documents")]
        public string PfxFile
        {
            get
            {
                return _pfxFile;
            }
            set
            {
                // The path is stored before the certificate is built, so RetrieveCertificate sees
                // the new value.
                _pfxFile = value;
                RetrieveCertificate();
            }
        }

        [Option("password", Required = true, HelpText = "The password for the PFX file")]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RetrieveCertificate();
            }
        }

        #region Security Layer
        /// <summary>
        /// These security options are copied into the password fields and the Permissions object of
        /// SignOption, in the same shape that EncryptOptions uses.
        /// </summary>
        [Option("openpassword", Required = false, HelpText = "Optional open password for the result PDF file")]
        public string OpenPassword
        {
            get;
            set;
        }

        [Option("ownerpassword", Required = false, HelpText = "Optional owner password for the result PDF file")]
        public string OwnerPassword
        {
            get;
            set;
        }

        [Option("allowcopy", Required = false, Default = false, HelpText = "If present, indicates to allow content copying. Default to not")]
        public bool AllowCopy
        {
            get;
            set;
        }

        [Option("allowscreenreader", Required = false, Default = false, HelpText = "If present, indicates to allow screen reader. Default to not")]

        public bool AllowScreenReader
        {
            get;
            set;
        }

        [Option("print", Required = false, Default = PrintingPermission.None, HelpText = "Specify print permission. Possible values: None, LowResolution, HighResolution")]
        public PrintingPermission PrintPermission
        {
            get;
            set;
        }

        [Option("edit", Required = false, Default = EditingPermission.None, HelpText = "Specify edit permission. Possible values: None, ManipulatePages, FillingSigning, FillingSigningCommenting, AllExceptPageExtraction")]
        public EditingPermission EditPermission
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Parsed from the CertifyLevel member name, and NotCertified when the option is absent.
        /// </summary>
        [Option("level", Required = false, Default = CertifyLevel.NotCertified, HelpText = "The certify level. Possible values: NotCertified | NoChangesAllowed | FormFilling | FormFillingAndAnnotations")]
        public CertifyLevel CertifyLevel
        {
            get;
            set;
        }

        [Option("visible", Required = false, Default = false, HelpText = "Specify whether to make the signature visible")]
        public bool Visible
        {
            get;
            set;
        }

        #region Signature Appearance

        [Option("signaturename", Required = false, Default = "", HelpText = "The name of the visible signature field. Used only when you intend to create visible signature by specifying --visible argument. If not provided, use an auto generated signature name like Signature0, Signature1, etc")]
        public string SignatureName
        {
            get;
            set;
        }

        /// <summary>
        /// The getter returns an empty string. The file is loaded at parse time into _image as an
        /// iTextSharp image, so a bad file throws from the setter before any document is signed.
        /// </summary>
        [Option("image", Required = false, MetaValue = "IMAGE FILE", HelpText = "The image file that will be used to fill the signature field. Only specify it when you intend to make signature visible by specifying the \"visible\" option")]
        public string Image
        {
            get
            {
                return string.Empty;
            }
            set
            {
                if (File.Exists(value))
                {
                    if (FileFormat.Images.IsOneOf(value))
                    {
                        try
                        {
                            // The path is made absolute before loading, so a relative path
                            // resolves against the current working directory.
                            _image = iTextSharp.text.Image.GetInstance(Path.GetFullPath(value));
                        }
                        catch
                        {
                            throw new Exception("Invalid image");
                        }
                    }
                    else
                        throw new Exception("Invalid image extension");
                }
                else
                    throw new Exception($"Cannot file the path of the image file: {value}");
            }
        }

        /// <summary>
        /// The getter returns an empty string; only the parsed _x and _y are kept.
        /// </summary>
        [Option("position", Required = false, Default = "100,100", HelpText = "The position of the visible signature field. Only specify it when you intend to create visible signature by using the \"visible\" option.Format: horizontal(in points),vertical(in points).Example: 400,300")]
        public string Position
        {
            get
            {
                return string.Empty;
            }
            set
            {
                try
                {
                    // "400,300" gives _x 400 and _y 300. A non-integer part throws from int.Parse,
                    // and a single value fails on parts[1]; both end as "Invalid position". Any
                    // parts after the second are ignored.
                    var parts = value.Split(',').Select(int.Parse).ToArray();
                    _x = parts[0];
                    _y = parts[1];
                }
                catch
                {
                    throw new Exception("Invalid position");
                }
            }
        }
        #endregion

        /// <summary>
        /// Reason, contact and location default to empty strings and are passed to SignOption as
        /// given.
        /// </summary>
        [Option("reason", Required = false, Default = "", HelpText = "Specify the reason")]
        public string Reason
        {
            get;
            set;
        }

        [Option("contact", Required = false, Default = "", HelpText = "Specify the contact")]
        public string Contact
        {
            get;
            set;
        }

        [Option("location", Required = false, Default = "", HelpText = "Specify the location")]
        public string Location
        {
            get;
            set;
        }

        #region Metadata
        /// <summary>
        /// These six fields go into the Metadata of SignOption, built the same way as in
        /// MetadataOptions. Producer has no Default, so it is null when absent.
        /// </summary>
        [Option("author", Required = false, Default = "", HelpText = "Specify the author")]
        public string Author
        {
            get;
            set;
        }

        [Option("title", Required = false, Default = "", HelpText = "Specify the title")]
        public string Title
        {
            get;
            set;
        }

        [Option("subject", Required = false, Default = "", HelpText = "Specify the subject")]
        public string Subject
        {
            get;
            set;
        }

        [Option("keywords", Required = false, Default = "", HelpText = "Specify the keywords")]
        public string Keywords
        {
            get;
            set;
        }

        [Option("creator", Required = false, Default = "", HelpText = "Specify the creator")]
        public string Creator
        {
            get;
            set;
        }

        [Option("producer", Required = false, HelpText = "Specify the producer")]
        public string Producer
        {
            get;
            set;
        }
        #endregion

        public override PdfSigner Actor
        {
            get
            {
                // _certificate is still null at this point if either the PFX path or its password
                // was empty.
                base.Actor.Option = new SignOption
                {
                    Certificate = _certificate,
                    CertifyLevel = CertifyLevel,
                    SignatureName = SignatureName,
                    Reason = Reason,
                    Contact = Contact,
                    Location = Location,
                    VisibleSignature = Visible,
                    Image = _image,
                    X = _x,
                    Y = _y,
                    Metadata = new PdfMetadata
                    {
                        Author = Author,
                        Title = Title,
                        Subject = Subject,
                        Keywords = Keywords,
                        Creator = Creator,
                        Producer = Producer
                    },
                    CanBeParallel = false,
                    OpenPassword = OpenPassword,
                    OwnerPassword = OwnerPassword,
                    Permission = new Permissions
                    {
                        AllowCopyContent = AllowCopy,
                        AllowScreenReader = AllowScreenReader,
                        EditingPermission = EditPermission,
                        PrintingPermission = PrintPermission
                    }
                };
                return base.Actor;
            }
        }
    }
}
