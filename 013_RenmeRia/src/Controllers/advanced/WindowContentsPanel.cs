/*
 * Binds the advanced editor dialog's body: an AdvancedMacroEditor plus ok and cancel buttons found
 * under the bound element. Each editor change re-raises OnChange and enables ok only while the
 * editor reports valid content. A button click records OK or Cancel from the button's name, then
 * raises DialogBtnClickEvent. GetResult returns that choice, and Load, Create, Save and IsValid
 * pass straight to the editor.
 */
using MonoMac.WebKit;
using IxreRia;
using IxreRia.Actions;
using RenmeRia.HtmlControls;
using System;

namespace RenmeRia.Controllers.advanced
{
    public class WindowContentsPanel : CustomPanel, IEditor<ActionListCollection>
    {
        public event EventHandler<ControlEventHandlerArgs> DialogBtnClickEvent;
        public event EventHandler OnChange;
        /// <summary>
        /// Refreshed on each editor change; it gates the ok button and whether choosing OK
        /// re-enables the save/cancel state.
        /// </summary>
        bool _ValidForSave = false;
        public WindowContentsPanel(DomElement bound) : base(bound)
        {

        }

        private IxreRia.WPFMessageBoxResult result;
        private AdvancedMacroEditor advancedMacroEditor;
        private Button ok;
        private Button cancel;

        private void SetResult(string name)
        {
            // Case-insensitive on the clicked control's name, so "OK" and "ok" both map to OK; any
            // other name throws.
            switch (name.ToLower())
            {
                case "ok":
                    result = WPFMessageBoxResult.OK;

                    if (_ValidForSave)
                        EventController.Instance.SetEnableSaveCancelState(true);
                    break;

                case "cancel":
                    result = WPFMessageBoxResult.Cancel;
                    break;
                default:
                    throw new Exception("Unrecognised result".Translate());
            }
        }

        public IxreRia.WPFMessageBoxResult GetResult()
        {
            return result;
        }

        private void HandleDialogBtnClick(object sender, ControlEventHandlerArgs e)
        {
            // Stored before listeners run, so a handler calling GetResult sees the new choice.
            SetResult(e.Ctl.Name);
            if (DialogBtnClickEvent != null)
            {
                DialogBtnClickEvent.Invoke(bound, e);
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            this.ok.Click += HandleDialogBtnClick;
            this.cancel.Click += HandleDialogBtnClick;
            advancedMacroEditor.OnChange += HandleEditorChange;
        }
        private void FireOnChange()
        {
            if (OnChange != null)
            {
                OnChange.Invoke(this, EventArgs.Empty);
            }
        }

        private void HandleEditorChange(object sender, EventArgs ea)
        {
            FireOnChange();

            _ValidForSave = advancedMacroEditor.IsValid();
            ok.IsEnabled = _ValidForSave;
        }

        public void Load(ActionListCollection item)
        {
            advancedMacroEditor.Load(item);
        }

        public ActionListCollection Create()
        {
            return advancedMacroEditor.Create();
        }

        public ActionListCollection Save()
        {
            return advancedMacroEditor.Save();
        }

        public bool IsValid()
        {
            return advancedMacroEditor.IsValid();
        }
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // All three fields must be bound before HandlePostBind subscribes to their events.
            this.advancedMacroEditor = AddRequiredField<AdvancedMacroEditor>(document,  bound, "AdvancedMacroEditor", "advancedMacroEditor");
            this.ok = AddRequiredField<Button>(document,  bound, "Button", "ok");
            this.cancel = AddRequiredField<Button>(document,  bound, "Button", "cancel");

            HandlePostBind(document);
        }
    }
}
