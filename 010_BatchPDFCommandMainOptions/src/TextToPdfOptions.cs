/*
 * Holds the page size, font, colour, encoding and embedding choices for text conversion, and
 * declares plain text files as the source format. The colour setter turns hex text into a Color at
 * parse time. Each read of Actor copies everything into a new TextToPdfOption, with the font size
 * passed through Unit, and returns the base actor.
 */
using System.Drawing;
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("text", HelpText = "Convert plain text files to PDF documents")]
    internal class TextToPdfOptions : CommonOptions<TextConverter>
    {
        /// <summary>
        /// Black until --fontcolor parses; a value that fails to parse leaves the previous colour
        /// in place.
        /// </summary>
        private Color _color = Color.Black;

        [Option('p', "pagesize", Default = PageFormat.Letter, Required = false, HelpText = "The page size of the generated PDF. Default to letter. Possible values: A0 | A1 | A2 | A3 | A4 | A5 | A6 | B5 | Letter | Legal | Ledger | P11x17")]
        public PageFormat PageSize
        {
            get;
            set;
        }

        [Option('f', "fontfamily", Required = true, HelpText = "The font family of the text in the generated PDF. Possible values depends on the installed fonts")]
        public string FontName
        {
            get;
            set;
        }

        [Option('s', "fontsize", Required = true, HelpText = "The font size of the text in the generated PDF. ")]
        public double FontSize
        {
            get;
            set;
        }

        /// <summary>
        /// The getter returns an empty string; only the parsed _color is kept.
        /// </summary>
        [Option('c', "fontcolor", Required = false, Default = "#000000", HelpText = "The font color of the text in the generated PDF in hex format. Usage: -c #FF0000")]
        public string FontColor
        {
            get => string.Empty;
            set
            {
                try
                {
                    _color = Helper.StringToColor(value);
                }
                catch
                {
                    // A failure only gives a warning, so parsing carries on with the colour
                    // already held.
                    Helper.WriteWarningToConsole($"Invalid color \"{value}\". Example: #FFADEC. Black color will be used instead");
                }
            }
        }

        /// <summary>
        /// Null by default, and passed on unchanged to TextToPdfOption.
        /// </summary>
        [Option('e', "encoding", Required = false, Default = null, HelpText = "The encoding of the text. Can be useful if the automatic encoding detection failed.")]
        public string Encoding
        {
            get;
            set;
        }

        [Option("embed", Required = false, Default = false, HelpText = "Whether to embed font into the PDF.")]
        public bool EmbedFont
        {
            get;
            set;
        }

        public override TextConverter Actor
        {
            get
            {
                // The page size comes from the enum member name given with -p, and is Letter when
                // the option is absent.
                base.Actor.Option = new TextToPdfOption()
                {
                    PageFormat = PageSize,
                    FontColor = _color,
                    FontName = FontName,
                    FontSize = (float)new Unit(FontSize),
                    Encoding = Encoding,
                    EmbedFont = EmbedFont,
                    // The converter is shared by all items.
                    CanBeParallel = false
                };
                return base.Actor;
            }
        }

        public override FileFormat SourceFormat => FileFormat.PlainTextFiles;
    }
}
