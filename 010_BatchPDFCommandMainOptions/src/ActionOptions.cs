/*
 * Gathers the option class of every verb into one root object for the command-line parser, with
 * one public property per verb, grouped by feature in regions. The constructor fills most of these
 * properties with new option instances. The static VerbTypes walks the same properties by
 * reflection to give the parser its list of verb types. The parser then fills whichever verb
 * object the user chose, and that object's Actor getter turns its parsed values into a configured
 * actor.
 */
using BatchPDFCommand.Main.Options;
using CommandLine;
using System;
using System.Linq;

namespace BatchPDFCommand.Main.Options
{
    /// <summary>
    /// Root options for the command-line parser; the type of each property is one verb, and the
    /// name in its Verb attribute is what the user types.
    /// </summary>
    internal class ActionOptions
    {
        /// <summary>
        /// Each assignment gives the matching property a default-constructed options object, so
        /// these properties are non-null before any parsing happens.
        /// </summary>
        public ActionOptions()
        {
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
        public HtmlToPdfOptions HtmlToPdfVerb { get; set; }

        public ImageToPdfOptions ImageToPdfVerb { get; set; }

        public TextToPdfOptions TextToPdfVerb { get; set; }
        #endregion

        #region Watermark
        public TextWatermarkOptions TextMarkVerb { get; set; }

        public ImageWatermarkOptions ImageMarkVerb { get; set; }

        public StampOptions StampVerb { get; set; }
        #endregion

        #region Security
        public EncryptOptions EncryptVerb { get; set; }

        public DecryptOptions DecryptVerb { get; set; }
        #endregion

        #region Metadata
        public MetadataOptions MetadataVerb { get; set; }
        #endregion

        #region Sign
        public SignOptions SignVerb { get; set; }
        #endregion

        #region Burst
        public BurstOptions BurstVerb { get; set; }
        #endregion

        public MergeOptions MergeVerb
        {
            get;
            set;
        }

        public ActivateOptions ActivateVerb
        {
            get;
            set;
        }

        public DeactivateOptions DeactivateVerb
        {
            get;
            set;
        }

        /// <summary>
        /// The verb types, in the order of the properties above; each carries its Verb attribute.
        /// </summary>
        public static Type[] VerbTypes
        {
            get
            {
                // GetProperties also returns the static VerbTypes itself, but its type, Type[],
                // has no Verb attribute and is filtered out. The filter also drops any property
                // type whose Verb attribute is only inherited, because IsDefined is called with
                // inherit set to false.
                return typeof(ActionOptions).GetProperties()
                    .Select(property => property.PropertyType)
                    .Where(type => type.IsDefined(typeof(VerbAttribute), false))
                    .ToArray();
            }
        }
    }
}
