/*
 * Configures the burster for the burst verb: each read of Actor attaches a new BurstOption that
 * marks the work as parallelizable, then returns the base actor.
 */
using BatchPDFCommand.Core;

namespace BatchPDFCommand.Main.Options
{
    internal class BurstOptions : CommonOptions<PdfBurster>
    {
        public override PdfBurster Actor
        {
            get
            {
                base.Actor.Option = new BurstOption
                {
                    CanBeParallel = true
                };
                return base.Actor;
            }
        }
    }
}
