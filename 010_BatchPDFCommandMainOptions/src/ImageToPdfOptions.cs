/*
 * Configures image conversion: declares images as the source format, and each read of Actor
 * attaches a plain BaseOption that allows parallel running, then returns the base actor.
 */
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("image", HelpText = "Convert common image formats to PDF documents")]
    internal class ImageToPdfOptions : CommonOptions<ImageConverter>
    {
        public override FileFormat SourceFormat => FileFormat.Images;

        public override ImageConverter Actor
        {
            get
            {
                base.Actor.Option = new BaseOption
                {
                    CanBeParallel = true
                };
                return base.Actor;
            }
        }
    }
}
