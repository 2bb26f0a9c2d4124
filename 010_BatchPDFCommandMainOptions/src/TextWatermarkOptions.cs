/*
 * Builds a text watermark from the parsed text, font and colours. The colour setters parse hex
 * text at parse time. GetFontColor and GetBackColor put the base class's _opacity into the alpha
 * channel. Each read of Actor builds an iTextSharp font and a Text element and sets that element
 * as the Element of the base actor's option.
 */
using BatchPDFCommand.Core;
using CommandLine;
using System.Drawing;

namespace BatchPDFCommand.Main.Options
{
    [Verb("textmark", HelpText = "Add text watermark to PDF documents")]
    internal class TextWatermarkOptions : WatermarkOptions<TextWatermarker>
    {
        /// <summary>
        /// Null means either no back colour was given or the one given failed to parse.
        /// </summary>
        private Color? _backColor;
        private Color _fontColor = Color.Black;

        [Option('t', "text", Required = true, HelpText = "The watermark text")]
        public string Text
        {
            get;
            set;
        }

        [Option('f', "fontfamily", Required = true, HelpText = "The font family of the watermark text. Possible values depends on the installed fonts")]
        public string FontName
        {
            get;
            set;
        }

        [Option('s', "fontsize", Required = true, HelpText = "The font size of the watermark text. ")]
        public float FontSize
        {
            get;
            set;
        }

        [Option('c', "fontcolor", Required = false, Default = "#000000", HelpText = "The font color of the watermark text. Usage: -c #FF0000")]
        public string FontColor
        {
            get => string.Empty;
            set
            {
                try
                {
                    _fontColor = Helper.StringToColor(value);
                }
                catch
                {
                    Helper.WriteWarningToConsole($"Invalid font color \"{value}\". Example: #FFADEC. Black color will be used instead");
                }
            }
        }

        private Color GetFontColor()
        {
            // Alpha is the opacity fraction times 255, so an opacity of 0.4 gives an alpha of 102
            // while the RGB values of the font colour are kept.
            return Color.FromArgb(checked((int)(_opacity * 255)), _fontColor);
        }

        private iTextSharp.text.BaseColor GetBackColor()
        {
            // Without a back colour, white is returned, and UseBackColor is then false in the
            // Actor getter.
            if (!_backColor.HasValue)
                return iTextSharp.text.BaseColor.White;
            var realColor = Color.FromArgb(checked((int)(_opacity * 255)), _backColor.Value);
            return new iTextSharp.text.BaseColor(realColor);
        }

        [Option('b', "backcolor", Required = false, HelpText = "The back color of the watermark text. Usage: -b #FF0000")]
        public string BackColor
        {
            get => string.Empty;
            set
            {
                try
                {
                    _backColor = Helper.StringToColor(value);
                }
                catch
                {
                    // A bad value only gives a warning and leaves _backColor as it was, which is
                    // null unless it was set before.
                    Helper.WriteWarningToConsole($"Invalid back color \"{value}\". Example: #FFADEC. Background will be transparent");
                }
            }
        }

        public override TextWatermarker Actor
        {
            get
            {
                // The font style passed to GetFont is whatever Helper reports as available for the
                // family, cast to int.
                var font = SharpHelper.GetFont(FontName, true, FontSize,
                new iTextSharp.text.BaseColor(GetFontColor()), (int)Helper.GetAvailableFontStyle(FontName));
                var text = new Text
                {
                    MarkText = Text.TrimEnd(),
                    Font = font,
                    UseBackColor = _backColor.HasValue,
                    BackColor = GetBackColor()
                };
                var actor = base.Actor;
                actor.Option.Element = text;
                return actor;
            }
        }
    }
}
