/*
 * Carries the two passwords for decryption and, on each read of Actor, packs them into a new
 * Decryption option on the base actor with parallel running turned off.
 */
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    internal class DecryptOptions : CommonOptions<PdfDecryptor>
    {
        [Option("password", Required = false, DefaultValue = "", HelpText = "The password for the source pdf file, if set to empty string, it is assumed that the source pdf file has no open password, only owner password. An owner password must always be specified.")]
        public string Password
        {
            get;
            set;
        }

        [Option("ownerpassword", Required = true, DefaultValue = "", HelpText = "The owner password for the source pdf file")]
        public string OwnerPassword
        {
            get;
            set;
        }

        public override PdfDecryptor Actor
        {
            get
            {
                // The option is rebuilt on every read, so a password changed after parsing appears
                // in the next actor returned.
                base.Actor.Option = new Decryption
                {
                    Password = Password,
                    OwnerPassword = OwnerPassword,
                    CanBeParallel = false
                };
                return base.Actor;
            }
        }
    }
}
