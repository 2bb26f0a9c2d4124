/*
 * Loads the watermark image when --image is parsed and keeps the scale as a fraction. Each read of
 * Actor resizes the loaded image if the scale is not 1. It then makes the image transparent using
 * the opacity held in the base class and sets it as the Element of the base actor's option.
 */
using System;
using BatchPDFCommand.Core;
using CommandLine;
using System.Drawing;
using System.IO;

namespace BatchPDFCommand.Main.Options
{
    [Verb("imagemark", HelpText = "Add image watermark to PDF documents")]
    internal class ImageWatermarkOptions : WatermarkOptions<ImageWatermarker>
    {
        private Image _image;
        private float _scale;

        [Option("image", Required = true, MetaValue = "IMAGE FILE", HelpText = "The image file")]
        public string Image
        {
            // The getter returns an empty string; the parsed value survives only as the image
            // loaded into _image.
            get
            {
                return string.Empty;
            }
            set
            {
                // The file must exist and have an image extension before it is loaded, and any
                // error while loading becomes "Invalid image".
                if (File.Exists(value))
                {
                    if (FileFormat.Images.IsOneOf(value))
                    {
                        try
                        {
                            _image = Helper.ImageFromFile(value);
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

        [Option("scale", Required = false, Default = 100, HelpText = "The scale of the image in percentage. Example: --scale 120")]
        public float Scale
        {
            get
            {
                return _scale * 100;
            }
            set
            {
                // Zero or negative input gives a warning and falls back to a factor of 1.
                // Otherwise the percentage is divided by 100, so 120 gives 1.2.
                if (value <= 0)
                {
                    Helper.WriteWarningToConsole("Invalid scale, 100 will be used");
                    _scale = 1;
                }
                else
                    _scale = value / 100;
            }
        }

        public override ImageWatermarker Actor
        {
            get
            {
                // With a factor of 1.5, a 200 by 100 image becomes 300 by 150. The checked casts
                // throw OverflowException if a product goes beyond the int range.
                if (Math.Abs(_scale - 1) > 1e-10)
                {
                    int width = checked((int)(_image.Width * _scale));
                    int height = checked((int)(_image.Height * _scale));
                    _image = _image.ResizeImage(width, height, false);
                }
                var actor = base.Actor;
                actor.Option.Element = _image.Transparentify(_opacity);
                return actor;
            }
        }
    }
}
