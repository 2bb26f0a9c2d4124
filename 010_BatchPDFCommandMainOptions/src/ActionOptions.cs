using BatchPDFCommand.Main.Options;
using CommandLine;
using CommandLine.Text;

namespace BatchPDFCommand.Main.Options
{
    /// <summary>
    /// Root options for the command-line parser; each property marked with VerbOption is one verb,
    /// and its name is what the user types.
    /// </summary>
    internal class ActionOptions
    {
        public ActionOptions()
        {
            // Verb instances are created up front so each verb has an object ready before parsing;
            // the activate and deactivate verbs are not created here.
            HtmlToPdfVerb = new HtmlToPdfOptions();
            ImageToPdfVerb = new ImageToPdfOptions();
            TextToPdfVerb = new TextToPdfOptions();
            TextMarkVerb = new TextWatermarkOptions();
            ImageMarkVerb = new ImageWatermarkOptions();
            StampVerb = new StampOptions();
            EncryptVerb = new EncryptOptions();
            DecryptVerb = new DecryptOptions();
            MetadataVerb = new MetadataOptions();
            SignVerb = new SignOptions();
            MergeVerb = new MergeOptions();
            BurstVerb = new BurstOptions();
        }

        #region Pdfization
        [VerbOption("html", HelpText = "Convert html documents to PDF documents")]
        public HtmlToPdfOptions HtmlToPdfVerb { get; set; }

        [VerbOption("image", HelpText = "Convert common image formats to PDF documents")]
        public ImageToPdfOptions ImageToPdfVerb { get; set; }

        [VerbOption("text", HelpText = "Convert plain text files to PDF documents")]
        public TextToPdfOptions TextToPdfVerb { get; set; }
        #endregion

        #region Watermark
        [VerbOption("textmark", HelpText = "Add text watermark to PDF documents")]
        public TextWatermarkOptions TextMarkVerb { get; set; }

        [VerbOption("imagemark", HelpText = "Add image watermark to PDF documents")]
        public ImageWatermarkOptions ImageMarkVerb { get; set; }

        [VerbOption("stamp", HelpText = "Add image stamp to PDF documents")]
        public StampOptions StampVerb { get; set; }
        #endregion

        #region Security
        [VerbOption("encrypt", HelpText = "Encrypt PDF documents with password or PFX file")]
        public EncryptOptions EncryptVerb { get; set; }

        [VerbOption("decrypt", HelpText = "Decrypt PDF documents with password or PFX file")]
        public DecryptOptions DecryptVerb { get; set; }
        #endregion

        #region Metadata
        [VerbOption("metadata", HelpText = "Add metadata to PDF documents")]
        public MetadataOptions MetadataVerb { get; set; }
        #endregion

        #region Sign
        [VerbOption("sign", HelpText = "Sign PDF documents using PFX file")]
        public SignOptions SignVerb { get; set; }
        #endregion

        #region Burst
        [VerbOption("burst", HelpText = "Burst PDF files into pages. ")]
        public BurstOptions BurstVerb { get; set; }
        #endregion

        [VerbOption("merge", HelpText = "Merge multiple PDF documents into one")]
        public MergeOptions MergeVerb
        {
            get;
            set;
        }

        [VerbOption("activate", HelpText = "Activate your copy of Batch PDF Command")]
        public ActivateOptions ActivateVerb
        {
            get;
            set;
        }

        [VerbOption("deactivate", HelpText = "Deactivate your copy of Batch PDF Command so that you can reactivate on another machine")]
        public DeactivateOptions DeactivateVerb
        {
            get;
            set;
        }

        /// <summary>
        /// Filled in by the parser with the errors of the last parse, which the help output
        /// reports.
        /// </summary>
        [ParserState]
        public IParserState LastParserState { get; set; }

        [HelpVerbOption]
        public string GetUsage(string verb, object verbInstance)
        {
            // When help is requested for a specific verb, help is built for that verb with its
            // parsing errors included; otherwise the general help lists every verb.
            if (verbInstance != null)
            {
                return HelpText.AutoBuild(verbInstance as object, (HelpText current) =>
                {
                    HelpText.DefaultParsingErrorsHandler(verbInstance, current);
                }, false);
            }
            return HelpText.AutoBuild(this);
        }
    }
}
