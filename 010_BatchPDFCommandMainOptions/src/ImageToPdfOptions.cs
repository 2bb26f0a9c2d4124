using BatchPDFCommand.Core;

namespace BatchPDFCommand.Main.Options
{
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
