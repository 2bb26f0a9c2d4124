/*
 * Keeps two views of one ActionListCollection in step: a simple recorder and a press/release list
 * editor. A change raised by either view is copied into the other through Transfer, and then this
 * control raises its own OnChange. The changing flag silences that outward event while Load fills
 * both views, so loading a macro is not reported as an edit. Save reads the macro from the
 * recorder and, before returning it, adds a release for each press that has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenmeRia.HtmlControls;
using IxreRia;
using IxreRia.Actions;

namespace RenmeRia.Controllers.advanced
{
    /// <summary>
    /// Editor of list of actions
    /// Contains:
    /// 1) recorder - editor of keyboard list actions list (one action list - no specified Release or Assign from  ActionListCollection)
    /// 2) editor - editor of list action list (Release and Assign)
    /// </summary>
    public class AdvancedMacroEditor : CustomPanel, IEditor<ActionListCollection>
    {
        private Label labelAutoGenKeypresses2;
        private MacroRecorder recorder;
        private MacroListPREditor editor;
        private Label labelAutoGenDescription2;
        private Label labelAutoGenDescriptionText;

        /// <summary>
        /// True - if we editing from fromTransfer to toTransfer 
        /// </summary>
        private bool changing = false;

        public AdvancedMacroEditor(MonoMac.WebKit.DomElement bound) : base(bound)
        {
        }
        public event EventHandler OnChange;

        protected override void Bind(MonoMac.WebKit.DomDocument document)
        {
            base.Bind(document);
            labelAutoGenKeypresses2 = this.TryAddOptionalField<Label>(document, bound, "Label", "labelAutoGenKeypresses2");
            recorder = this.AddRequiredField<MacroRecorder>(document, bound, "MacroRecorder", "recorder");
            editor = this.AddRequiredField<MacroListPREditor>(document, bound, "MacroListPREditor", "editor");
            labelAutoGenDescription2 = this.TryAddOptionalField<Label>(document, bound, "Label", "labelAutoGenDescription2");
            labelAutoGenDescriptionText = this.TryAddOptionalField<Label>(document, bound, "Label", "labelAutoGenDescriptionText");
            HandlePostBind(document);
        }

        protected override void HandlePostBind(MonoMac.WebKit.DomDocument document)
        {
            // Add handlers on OnChange from MacroRecorder adn MacroListPREditor controls
            recorder.OnChange += HandleOnChangeRecorder;
            editor.OnChange += HandleOnChangeEditor;
        }

        /// <summary>
        /// Returns without raising OnChange while Load is running, so only changes made after
        /// loading reach subscribers.
        /// </summary>
        public void FireOnChange()
        {
            if (changing)
            {
                return;
            }

            if (OnChange != null)
            {
                OnChange(this,EventArgs.Empty);
            }
        }

        /// <summary>
        /// Copy action list from one editor to another
        /// </summary>
        /// <param name="fromTr">Transfer From</param>
        /// <param name="toTr">Transfer To</param>
        public void Transfer(IEditor<ActionListCollection> fromTr, IEditor<ActionListCollection> toTr)
        {
            // The snapshot from the source goes straight into the target's Load; whether the
            // target keeps or copies it is up to that editor.
            ActionListCollection t = fromTr.Save();
            toTr.Load(t);
        }


        public void HandleOnChangeRecorder(object sender, EventArgs e)
        {
            // Recorder edits reach the list editor first, so both views show the new macro before
            // subscribers hear of the change.
            Transfer(recorder, editor);
            FireOnChange();
        }

        public void HandleOnChangeEditor(object sender, EventArgs e)
        {
            Transfer(editor, recorder);
            FireOnChange();
        }

        public void Load(ActionListCollection item)
        {
            // Queued to run later on the main thread, after the synchronous load below has
            // finished; it sets the recorder's default state on and then off again.
            this.bound.BeginInvokeOnMainThread(() => {
                this.recorder.SetIsDefault(true);
                this.recorder.SetIsDefault(false);
            });
            // Set before the recorder load and the copy to the list editor, and cleared after
            // them, so any FireOnChange reached in between returns early.
            this.changing = true;
            recorder.Load(item);
            Transfer(recorder, editor);
            this.changing = false;
        }

        public ActionListCollection Create()
        {
            return recorder.Create();
        }

        public ActionListCollection Save()
        {
            // The recorder's collection is the result; the combined list below only serves as
            // input to FillReleaseKeys, which adds the missing releases into ret itself.
            var ret = recorder.Save();
            var all = new ActionList(ret.press);
            all.AddRange(ret.release);
            // Releases go into the release list when it has entries, otherwise into the press
            // list. E.g. press [A down, B down] and release [A up]: B down has no partner, so a B
            // up is appended to the release list.
            FillReleaseKeys(all, ret.release.Count <= 0 ? ret.press : ret.release);
            return ret;
        }

        /// <summary>
        /// Fill Release list if in listToPut wasn't Release List
        /// </summary>
        private void FillReleaseKeys(ActionList listToTake, ActionList listToPut)
        {
            // Pairs each press with the first remaining release of the same key, and both leave
            // the working lists. i then steps back, so the element shifted into slot i is checked
            // next. Whatever stays in pressList has no release, and whatever stays in releaseList
            // has no press.
            var pressList = new List<KeyboardAction>(listToTake.Where(x => x is KeyboardAction && ((KeyboardAction)x).PressKey).Cast<KeyboardAction>());
            var releaseList = new List<KeyboardAction>(listToTake.Where(x => x is KeyboardAction && !((KeyboardAction)x).PressKey).Cast<KeyboardAction>());
            for (int i = 0; i < pressList.Count; i++)
            {
                for (int j = 0; j < releaseList.Count; j++)
                {
                    if (IsCounterAction(pressList[i], releaseList[j]))
                    {
                        pressList.RemoveAt(i);
                        releaseList.RemoveAt(j);
                        i--;
                        break;
                    }
                }
            }

            foreach (var ka in pressList)
            {
                // A copy of the press, flipped to a release, so the press entry itself is left
                // unchanged.
                var tmp =(KeyboardAction)ka.Clone();
                tmp.PressKey = false;
                listToPut.Add(tmp);
            }

            foreach (var ka in releaseList)
            {
                // Releases that found no press are taken out of the target list.
                listToPut.Remove(ka);
            }
        }

        /// <summary>
        /// Two keyboard actions are counterparts when their HID id and page match and exactly one
        /// of them is a press; an action that is not a KeyboardAction never matches.
        /// </summary>
        private bool IsCounterAction(KeyboardAction action, ActionAbstract counterAction)
        {
            bool ret = false;
            if (counterAction is KeyboardAction)
            {
                var ka = counterAction as KeyboardAction;
                if ((ka.HidId == action.HidId) && (ka.HidPage == action.HidPage) && (ka.PressKey != action.PressKey))
                {
                    ret = true;
                }
            }
            return ret;
        }

        public bool IsValid()
        {
            // Both views must pass. The recorder is checked first, and a failure there skips the
            // list editor check.
            if (!recorder.IsValid())
            {
                return false;
            }
            if (!editor.IsValid())
            {
                return false;
            }
            return true;
        }
    }
}
