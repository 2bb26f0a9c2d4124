/*
 * Switches a macro editing panel between three modes and forwards its inner events. EditDelay
 * loads a delay action into the delay editor and shows it with the delete button. EditOther shows
 * only the delete button, and EditNone hides both. The delay editor's visibility is the only mode
 * state, so Save and IsValid read it to decide what is being edited. Bind must run before any
 * other call, since it fills both child controls and then wires their events.
 */
using System;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using IxreRia.Actions;

namespace RenmeRia.Controllers.advanced
{
    public class MacroContentsEditor : Control
    {
        #region Variables
        #region UI Controls

        Button delete;
        MacroEditorDelay delayMacro;

        #endregion

        #endregion

        #region Constructor

        public MacroContentsEditor(DomElement bound) : base (bound)
        {
        }

        #endregion

        #region Methods

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            delete = AddRequiredField<Button>(document, Bound, "Button", "delete");
            delayMacro = AddRequiredField<MacroEditorDelay>(document, Bound, "MacroEditorDelay", "delayMacro");

            HandlePostBind(document);
        }

        public ActionAbstract Save()
        {
            // Only the delay mode can produce an action; in the other two modes this throws.
            if (delayMacro.IsVisible)
                return delayMacro.Save();
            throw new Exception("Nothing is edited");
        }

        public void EditDelay(DelayAction action)
        {
            delayMacro.Load(action);

            delayMacro.IsVisible = true;
            delete.IsVisible = true;
        }

        public void EditOther(ActionAbstract action)
        {
            delayMacro.IsVisible = false;
            delete.IsVisible = true;
        }

        public void EditNone()
        {
            delayMacro.IsVisible = false;
            delete.IsVisible = false;
        }
        
        public event EventHandler OnChange;

        public event EventHandler OnDelete;

        public bool IsValid()
        {
            // Outside delay mode there is nothing to check, so the panel counts as valid.
            if (!delayMacro.IsVisible)
                return true;
            return delayMacro.IsValid();
        }

        void HandleDeleteClick(object sender, EventArgs e)
        {
            if (OnDelete != null)
                OnDelete(this, EventArgs.Empty);
        }

        void HandleMacroChangeClick(object sender, EventArgs e)
        {
            if (OnChange != null)
                OnChange(this, EventArgs.Empty);
        }

        protected override void HandlePostBind(DomDocument document)
        {
            delete.Click += HandleDeleteClick;
            delayMacro.OnChange += HandleMacroChangeClick;
        }

        #endregion
    }
}
