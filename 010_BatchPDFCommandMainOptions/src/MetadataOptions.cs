/*
 * Collects six document-information fields for the metadata verb. Each field defaults to an empty
 * string when it is not given. Each read of Actor copies them into a new PdfMetadata option marked
 * as parallelizable and returns the base actor.
 */
using BatchPDFCommand.Core;
using BatchPDFCommand.Core.Actors;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    [Verb("metadata", HelpText = "Add metadata to PDF documents")]
    internal class MetadataOptions : CommonOptions<PdfMetadataAdder>
    {
        /// <summary>
        /// The six string options map one-to-one by name onto PdfMetadata properties in the Actor
        /// getter.
        /// </summary>
        [Option("author", Required = false, Default = "", HelpText = "Specify the author")]
        public string Author
        {
            get;
            set;
        }

        [Option("title", Required = false, Default = "", HelpText = "Specify the title")]
        public string Title
        {
            get;
            set;
        }

        [Option("subject", Required = false, Default = "", HelpText = "Specify the subject")]
        public string Subject
        {
            get;
            set;
        }

        [Option("keywords", Required = false, Default = "", HelpText = "Specify the keywords")]
        public string Keywords
        {
            get;
            set;
        }

        [Option("creator", Required = false, Default = "", HelpText = "Specify the creator")]
        public string Creator
        {
            get;
            set;
        }

        [Option("producer", Required = false, Default = "", HelpText = "Specify the producer")]
        public string Producer
        {
            get;
            set;
        }

        public override PdfMetadataAdder  Actor
        {
            get
            {
                // A field left off the command line arrives as an empty string rather than null,
                // because each option has a Default of "".
                base.Actor.Option = new PdfMetadata
                {
                    Author = Author,
                    Title = Title,
                    Subject = Subject,
                    Keywords = Keywords,
                    Creator = Creator,
                    Producer = Producer,
                    CanBeParallel = true
                };
                return base.Actor;
            }
        }
    }
}
