/*
 * Edits a delay action through one text box that holds milliseconds. Load writes the value with
 * the changing flag raised, so the input handler does not report it as a user edit. GetDelayValue
 * parses the text back, and Save and IsValid both build on it.
 */
using RenmeRia.HtmlControls;
using System;
using IxreRia;
using IxreRia.Actions;
using MonoMac.WebKit;

namespace RenmeRia.Controllers.advanced
{
    public class MacroEditorDelay : Control, IEditor<DelayAction>
    {
        #region Variables
        #region UI Controls

        Label labelAutoGenDelayms2;
        TextBox delay;

        #endregion

        /// <summary>
        /// Raised only for the duration of Load, to keep OnChange from firing.
        /// </summary>
        bool changing = false;
        #endregion

        #region Constructor

        public MacroEditorDelay(DomElement bound) : base (bound)
        {
        }

        #endregion

        #region Methods

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            labelAutoGenDelayms2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenDelayms2");
            delay = AddRequiredField<TextBox>(document, Bound, "TextBox", "delay");

            HandlePostBind(document);
        }

        public void Load(DelayAction item)
        {
            changing = true;
            delay.StringValue = item.Miliseconds.ToString();
            changing = false;
        }

        public DelayAction Create()
        {
            return new DelayAction(100);
        }

        public int GetDelayValue()
        {
            // Returns -1 for text that is not an integer, for example an empty box or "5s".
            int value = -1;
            if (int.TryParse(delay.StringValue, out value))
                return value;
            return -1;
        }

        public DelayAction Save()
        {
            return new DelayAction((uint)GetDelayValue());
        }

        public bool IsValid()
        {
            // Zero, negative and unparsable text all fail, so "0" and "abc" are both invalid.
            return GetDelayValue() > 0; 
        }
        
        public event EventHandler OnChange;

        void HandleDelayChange (object sender, EventArgs ea)
        {
            // Caps the input at four characters, so typing "12345" leaves "1234"; this runs even
            // while Load is writing.
            if (delay.StringValue.Length > 4)
                delay.StringValue = delay.StringValue.Substring(0,4);
            
            if (changing)
                return;
            if (OnChange != null)
                OnChange(this, EventArgs.Empty);
        }

        protected override void HandlePostBind(DomDocument document)
        {
            delay.OnInput += HandleDelayChange;
        }

        #endregion
    }
}
