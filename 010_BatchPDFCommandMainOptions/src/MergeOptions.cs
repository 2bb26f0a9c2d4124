using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    public class MergeOptions : CommonOptions<PdfMerger>
    {
        [Option('f', "filename", Required = false, MetaValue = "FILENAME", DefaultValue = "Merged", HelpText = "The name of the merged file")]
        public string FileName
        {
            get;
            set;
        }

        public override PdfMerger Actor
        {
            get
            {
                base.Actor.Option = new MergeOption
                {
                    CanBeParallel = false,
                    FileName = FileName
                };
                return base.Actor;
            }
        }
    }
}
