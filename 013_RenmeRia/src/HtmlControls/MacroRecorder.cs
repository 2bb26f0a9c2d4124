/*
 * Wraps a KeyboardRecorder text area together with its controls: a checkbox that turns delay
 * recording on or off, a clear button, an optional button that raises AdvancedClickEvent, and two
 * hint labels. Load, Create, Save and IsValid all pass straight through to the text area, so the
 * recorder holds no macro data of its own. Changes reported by the text area are raised again as
 * OnChange and hide both hints. Focus and edit-state changes decide which hint, if any, is shown.
 */
using IxreRia;
using IxreRia.Actions;
using System;

namespace RenmeRia.HtmlControls
{
    /// <summary>
    /// Editor of simple list of keyboard actions (one press or release action list) - not advanced.
    /// Main components :
    /// 1) recordDelays - flag to record delays
    /// 2) textArea - generic macro recorder , mouse, keyboard .... recorder
    /// </summary>
    public class MacroRecorder : Control, IEditor<ActionListCollection>
    {
        private Checkbox recordDelays;
        private KeyboardRecorder textArea;
        private Button clear;
        private Button advanced;
        private Label clickHereRecordingMsg;
        private Label startTypingMsg;
        private Label labelAutoGenKeypresses2;
        private Label labelAutoGenRecordDelays2;
        private Label labelAutoGenDescription2;
        private Label labelAutoGenDescriptionText;

        public MacroRecorder(MonoMac.WebKit.DomElement bound) : base(bound)
		{
        }
        public event EventHandler AdvancedClickEvent;
        public event EventHandler OnChange;

        public void SetIsDefault(bool isDefault)
        {
            // Passes the flag to the text area, whose IsDefault state, together with its edit and
            // focus state, decides whether hints appear.
            textArea.SetIsDefault(isDefault);
        }

        private void HandleAdvancedClick(object sender, ControlEventHandlerArgs e)
        {
            if (AdvancedClickEvent != null)
            {
                AdvancedClickEvent(this, EventArgs.Empty);
            }
        }

        public void HandleRecordDelaysCheckedChanged(object sender, EventArgs e)
        {
            // The text area follows the checkbox state on every toggle.
            textArea.SetRecordDelays(recordDelays.IsChecked);
        }

        public void SetClickHereRecordingMsgVisible(bool visible)
        {
            // Does nothing when the label has not been bound.
            if (clickHereRecordingMsg == null)
            {
                return;
            }
            clickHereRecordingMsg.IsVisible = visible;
        }

        public void SetStartTypingMsgVisible(bool visible)
        {
            if (startTypingMsg == null)
            {
                return;
            }
            startTypingMsg.IsVisible = visible;
        }

        public void HandleHelpTextStateChange(object sender, EventArgs e)
        {
            // Both hints are hidden first, so at most one is visible when this returns.
            SetClickHereRecordingMsgVisible (false);
            SetStartTypingMsgVisible(false);
            // Hints show only for an untouched default recorder: the start-typing hint when the
            // field has focus, the click-here hint otherwise. Once the recorder has been edited,
            // neither hint appears.
            if (textArea.IsDefault && (!textArea.IsEdited))
            {
                if (textArea.FieldIsFocused)
                {
                    SetStartTypingMsgVisible (true);
                }
                else
                {
                    SetClickHereRecordingMsgVisible(true);
                }
            }
        }

        /// <summary>
        /// Fire events for HandleRecordChange and cleaup msgs
        /// </summary>
        public void FireEventChange()
        {
            // Subscribers hear of the change before the hints are hidden.
            if (OnChange != null)
            {
                OnChange(this, EventArgs.Empty);
            }
            SetClickHereRecordingMsgVisible(false);
            SetStartTypingMsgVisible(false);
        }

        public void HandleRecordChange(object sender, EventArgs e)
        {
            FireEventChange();
            SetClickHereRecordingMsgVisible (false);
            SetStartTypingMsgVisible(false);
        }

        protected override void Bind(MonoMac.WebKit.DomDocument document)
        {
            base.Bind(document);
            recordDelays = this.AddRequiredField<Checkbox>(document, bound, "Checkbox", "recordDelays");
            textArea = this.AddRequiredField<KeyboardRecorder>(document, bound, "KeyboardRecorder", "textArea");
            clear = this.AddRequiredField<Button>(document, bound, "Button", "clear");
            clickHereRecordingMsg = this.AddRequiredField<Label>(document, bound, "Label", "clickHereRecordingMsg");
            startTypingMsg = this.AddRequiredField<Label>(document, bound, "Label", "startTypingMsg");
            this.AddRequiredField<Label>(document, bound, "Label", "labelAutoGenRecordDelays2");
            labelAutoGenDescription2 = this.TryAddOptionalField<Label>(document, bound, "Label", "labelAutoGenDescription2");
            labelAutoGenKeypresses2 = this.TryAddOptionalField<Label>(document, bound, "Label", "labelAutoGenKeypresses2");
            labelAutoGenDescriptionText = this.TryAddOptionalField<Label>(document, bound, "Label", "labelAutoGenDescriptionText");

            advanced = this.TryAddOptionalField<Button>(document, bound, "Button", "advanced");
            // The advanced button is optional; without it, AdvancedClickEvent is never raised from
            // here.
            if (advanced != null)
            {
                advanced.Click += this.HandleAdvancedClick;
            }
            // Clearing is handled by the text area directly.
            clear.Click += textArea.HandleClearClick;
            recordDelays.OnCheckedChanged += HandleRecordDelaysCheckedChanged;
            // The checkbox starts from the text area's current delay setting.
            recordDelays.IsChecked = textArea.Delays;
            textArea.OnHelpTextStateChange += this.HandleHelpTextStateChange;
            // Every text area change is passed on through HandleRecordChange and raised as
            // OnChange.
            textArea.OnChange += this.HandleRecordChange;

            HandlePostBind(document);
        }

        public void Load(ActionListCollection item)
        {
            textArea.Load(item);
        }

        public ActionListCollection Create()
        {
            return textArea.Create();
        }

        public ActionListCollection Save()
        {
            return textArea.Save();
        }

        public bool IsValid()
        {
            return textArea.IsValid();
        }
    }
}
