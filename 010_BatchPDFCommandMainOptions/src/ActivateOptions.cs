/*
 * Defines the activate command-line verb, whose required -k option carries the product key to
 * activate with, plus a usage string describing the command.
 */
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("activate", HelpText = "Activate your copy of Batch PDF Command")]
    internal class ActivateOptions
    {
        public ActivateOptions()
        {
            
        }

        [Option('k', "key", Required = true, HelpText = "Specified product key")]
        public string ProductKey { get; set; }

        public string GetUsage()
        {
            return "This command activates your copy of Batch PDF Command with specified product key. Usage: bpc activate -k {YOUR KEY}";
        }
    }
}
