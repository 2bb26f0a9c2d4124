/*
 * Edits one clipboard macro, held as the single press action of an ActionListCollection. Load
 * picks that action out, or builds a blank one, and LoadInternal spreads it over the child
 * controls: two key recorders gated by checkboxes, a command text area and a delay box. Save
 * reverses this, building a fresh collection whose press list holds one new ClipboardAction taken
 * from the current control state. Child edits are funnelled through FireChange to the OnChange
 * event, and checkbox changes also flag the global EventController as edited.
 */
using System;
using System.Linq;
using IxreRia;
using MonoMac.WebKit;
using IxreRia.Actions;
using MonoMac.Foundation;
using Utilities;

namespace RenmeRia.Controllers.index
{
    public class TextMacro : HtmlControls.Control, IEditor<ActionListCollection>
    {
        /// <summary>
        /// Inclusive range that ValidateInput clamps the delay box to.
        /// </summary>
        private const int min = 0;
        private const int max = 60000;
        private HtmlControls.Label labelAutoGenText2;
        private TextArea macroText;
        private HtmlControls.KeyboardRecorder keysStart;
        private HtmlControls.KeyboardRecorder keysSend;
        private HtmlControls.TextBox delayText;
        private Checkbox cbStart;
        private HtmlControls.Label labelAutoGenStartKey2;
        private Checkbox cbSend;
        private HtmlControls.Label labelAutoGenSendKey2;
        private HtmlControls.Label labelAutoGenKeyDelayms2;
        private HtmlControls.Label labelAutoGenDescription2;
        private HtmlControls.Label labelAutoGenDescText2;
        private HtmlControls.Button clear;
        public TextMacro(DomElement bound)
            : base(bound)
        {
        }

        public event EventHandler OnChange;

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            labelAutoGenText2 = AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenText2");
            macroText = AddRequiredField<TextArea>(document, bound, "TextArea", "macroText");
            keysStart = AddRequiredField<HtmlControls.KeyboardRecorder>(document, bound, "KeyboardRecorder", "keysStart");
            keysSend = AddRequiredField<HtmlControls.KeyboardRecorder>(document, bound, "KeyboardRecorder", "keysSend");
            delayText = AddRequiredField<HtmlControls.TextBox>(document, bound, "TextBox", "delayText");
            cbStart = AddRequiredField<Checkbox>(document, bound, "Checkbox", "cbStart");
            labelAutoGenStartKey2 = AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenStartKey2");
            cbSend = AddRequiredField<Checkbox>(document, bound, "Checkbox", "cbSend");
            labelAutoGenSendKey2 = AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenSendKey2");
            labelAutoGenKeyDelayms2 = AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenKeyDelayms2");
            labelAutoGenDescription2 = AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenDescription2");
            labelAutoGenDescText2 = AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenDescText2");
            clear = AddRequiredField<HtmlControls.Button>(document, bound, "Button", "clear");
            // Runs after every child field is assigned, since the handlers it attaches dereference
            // them.
            HandlePostBind(document);
        }

        public void FireChange()
        {
            if (OnChange != null)
                OnChange(this, EventArgs.Empty);
        }
        public void HandleChange(Object sender, EventArgs e)
        {
            FireChange();
        }
        /// <summary>
        /// A checkbox toggle marks actions as edited, enables Save/Cancel, and turns each recorder
        /// on or off to match its box before notifying listeners.
        /// </summary>
        public void HandleCheckedChanged(Object sender, EventArgs e)
        {
            EventController.Instance.EditedActions = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            UpdateEnabledRecording();
            FireChange();
        }
        /// <summary>
        /// Last accepted delay; ValidateInput falls back to it when the box does not parse, and
        /// LoadInternal resets it.
        /// </summary>
        private int lastVal = 0;
        /// <summary>
        /// Load(null) resets the editor to a blank action: empty recordings, both boxes checked and
        /// empty command text.
        /// </summary>
        protected void HandleClearClick(Object sender, EventArgs e)
        {
            Load(null);
        }
        /// <summary>
        /// Set while ValidateInput rewrites the delay box, so a nested input event raised by that
        /// write returns at once instead of recursing.
        /// </summary>
        bool _SkipUpdate = false;
        public void ValidateInput(Object sender, ControlEventHandlerArgs e)
        {
            if (_SkipUpdate)
                return;
            _SkipUpdate = true;
            // Worked cases with lastVal 250: "abc" keeps 250, "70000" becomes 60000 and "-5"
            // becomes 0; the box is then rewritten with the result.
            int val = lastVal;
            int newVal = 0;
            if (int.TryParse(delayText.StringValue, out newVal))
            {
                val = newVal;
            }
            val = Math.Min(max, val);
            val = Math.Max(min, val);
            lastVal = val;
            delayText.StringValue = val.ToString();
            FireChange();
            _SkipUpdate = false;
        }
        protected override void HandlePostBind(DomDocument document)
        {
            keysStart.OnChange += new EventHandler(HandleChange);
            keysSend.OnChange += new EventHandler(HandleChange);
            macroText.OnInput += new EventHandler(HandleChange);
            delayText.OnInput += new EventHandler<ControlEventHandlerArgs>(ValidateInput);
            cbStart.OnCheckedChanged += new EventHandler(HandleCheckedChanged);
            cbSend.OnCheckedChanged += new EventHandler(HandleCheckedChanged);
            clear.Click += new EventHandler<ControlEventHandlerArgs>(HandleClearClick);
        }

        /// <summary>
        /// Wraps one key list, which may be null, in a collection for a recorder's Load.
        /// </summary>
        public ActionListCollection MakeCollection(ActionList startKey)
        {
            return new ActionListCollection(startKey);
        }

        public void UpdateEnabledRecording()
        {
            keysStart.IsEnabled = cbStart.IsChecked;
            keysSend.IsEnabled = cbSend.IsChecked;

        }

        public void LoadInternal(ClipboardAction item)
        {
            keysStart.Load(MakeCollection(item.StartKey));
            keysSend.Load(MakeCollection(item.EndKey));
            delayText.StringValue = item.Delay.ToString();
            lastVal = item.Delay;
            // Both lists null is the blank state built by Load, and it gets empty lists with both
            // boxes checked. Otherwise each box is checked only when its list has entries.
            if (item.StartKey == null && item.EndKey == null)
            {
                item.StartKey = new ActionList();
                item.EndKey = new ActionList();
                cbStart.IsChecked = true;
                cbSend.IsChecked = true;
            }
            else
            {
                cbStart.IsChecked = item.StartKey.Count > 0;
                cbSend.IsChecked = item.EndKey.Count > 0;
            }
            macroText.SetValue(item.Command);
            // Must follow the checkbox updates above, so that each recorder's enabled state
            // matches its box.
            UpdateEnabledRecording();
        }
        
        public ClipboardAction ExtractClipboardAction(ActionListCollection item)
        {
            if (item == null)
                return null; // we don't know what to do.
            if (!item.Collection.ContainsKey(ActionListCollection.ActionListType.press))
                return null; // we're only interested in the press key.
            ActionList l = item.press;
            if (l == null)
                return null; // list doesn't exist.
            if (l.Count != 1)
                return null; // we only support one command per key.
            return l[0] as ClipboardAction;
        }
        /// <summary>
        /// A null collection, one without a press list, or one whose press list is not exactly one
        /// ClipboardAction all load as a blank action.
        /// </summary>
        public void Load(ActionListCollection item)
        {
            ClipboardAction action = ExtractClipboardAction(item);
            if (action == null)
            {
                action = new ClipboardAction();
                action.StartKey = null;
                action.EndKey = null; 
            }
            LoadInternal(action);
        }

        /// <summary>
        /// An unchecked box saves an empty list whatever the recorder holds; otherwise the
        /// recorder's collection is combined into one list.
        /// </summary>
        public ActionList GetStart()
        {
            if (!cbStart.IsChecked)
            {
                return new ActionList();
            }
            return (keysStart.Save().Combine());
        }

        public ActionList GetEnd()
        {
            if (!cbSend.IsChecked)
            {
                return new ActionList();
            }
            return (keysSend.Save().Combine());
        }

        /// <summary>
        /// Non-numeric, zero or negative text yields 100, so "0", which ValidateInput allows, saves
        /// as 100.
        /// </summary>
        public int GetDelay()
        {
            int delay;
            if (!int.TryParse(delayText.StringValue, out delay) || delay <= 0)
            {
                delay = 100;
            }
            return delay;
        }

        public ActionListCollection Create()
        {
            return new ActionListCollection();
        }

        /// <summary>
        /// Builds a new collection rather than editing the loaded one, and its press list holds
        /// exactly one action.
        /// </summary>
        public ActionListCollection Save()
        {
            ActionListCollection retVal = new ActionListCollection();
            ActionList pressActions = new ActionList();
            pressActions.Add(new ClipboardAction(GetStart(), GetEnd(), macroText.GetValue(), GetDelay(), false));
            retVal.Add(ActionListCollection.ActionListType.press, pressActions);
            return retVal;
        }



        /// <summary>
        /// True only for a positive integer, so an empty box or "0" counts as invalid even though
        /// GetDelay would substitute 100.
        /// </summary>
        public bool IsValid()
        {
            int testMacroDelay;
            bool result = int.TryParse(delayText.StringValue, out testMacroDelay) && (testMacroDelay > 0);
            return result;
        }
    }
}
