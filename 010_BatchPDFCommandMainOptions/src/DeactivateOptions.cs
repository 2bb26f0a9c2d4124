/*
 * Defines the deactivate verb, which takes no options; GetUsage supplies text about releasing this
 * machine's activation so another machine can be activated.
 */
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("deactivate", HelpText = "Deactivate your copy of Batch PDF Command so that you can reactivate on another machine")]
    internal class DeactivateOptions
    {
        public DeactivateOptions()
        {
            
        }

        public string GetUsage()
        {
            return "This command deactivates your copy of Batch PDF Command on this machine so that you can reactivate on another machine. Usage: bpc deactivate";
        }
    }
}
