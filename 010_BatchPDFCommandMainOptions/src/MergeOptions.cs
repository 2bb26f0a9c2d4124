/*
 * Takes the name of the merged output, which is "Merged" unless given with -f or --filename. Each
 * read of Actor puts it in a new MergeOption with parallel running off and returns the base actor.
 */
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("merge", HelpText = "Merge multiple PDF documents into one")]
    public class MergeOptions : CommonOptions<PdfMerger>
    {
        [Option('f', "filename", Required = false, MetaValue = "FILENAME", Default = "Merged", HelpText = "The name of the merged file")]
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
