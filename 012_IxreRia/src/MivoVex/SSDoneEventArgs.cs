/*
 * Carries the DialogResult that a finished dialog or step ended with, fixed at construction, to
 * handlers of a completion event.
 */
using System;
using System.Windows.Forms;

namespace IxreRia.MivoVex
{
    public class SSDoneEventArgs : System.EventArgs
    {
        private readonly DialogResult dialogResult;
        public SSDoneEventArgs(DialogResult dialogResult)
        {
            this.dialogResult = dialogResult;
        }

        public DialogResult DialogResult
        {
            get { return dialogResult; }
        }
    }
}
