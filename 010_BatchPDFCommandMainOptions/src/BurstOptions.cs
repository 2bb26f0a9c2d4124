/*
 * Declares the burst verb, binding a page step option to a PdfBurster and attaching a BurstOption
 * built from that step whenever the actor is read.
 */
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("burst", HelpText = "Burst PDF files into pages. ")]
    internal class BurstOptions : CommonOptions<PdfBurster>
    {
        private int _step;

        public BurstOptions()
        {
            
        }

        [Option('s', "step", Default = 1, Required = false, HelpText = "Specify the step (page count) of each burst. Default to 1 page (burst every page)")]
        public int Step
        {
            get { return _step; }
            set
            {
                // Zero or negative steps fall back to 1, so -s 0 and -s -3 both burst every page.
                if (value <= 0)
                {
                    value = 1;
                }

                _step = value;
            }
        }

        public override PdfBurster Actor
        {
            get
            {
                base.Actor.Option = new BurstOption
                {
                    Step = Step
                };
                return base.Actor;
            }
        }
    }
}
