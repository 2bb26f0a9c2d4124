/*
 * Edits a macro as two lists, actions on press and actions on release, plus a contents editor for
 * the one action that was clicked. A click in either list clears the other list's selection and
 * opens the clicked action in the contents editor, remembering that action and the list it came
 * from. Edits made in the contents editor replace that action in its list. A delete also removes
 * the key's counterpart press or release and any delay next to it, then tidies up stray delays.
 * Load fills both lists with OnChange muted, and Save builds a new collection around the two
 * lists.
 */
using System;
using System.Collections.Generic;
using RenmeRia.HtmlControls;
using IxreRia;
using IxreRia.Actions;

namespace RenmeRia.Controllers.advanced
{
    /// <summary>
    /// Editor :
    /// - 1) for press action list
    /// - 2) press action list
    /// - 3) certain press/release action or delay adn support adding new ones
    /// 
    /// ALL actions in PressList and ReleaseList are press actions. Only keyboard actions has press mode. Each next key in PressList has Press mode true and each 
    /// next Key in ReleaseList has Press mode == false
    /// 
    /// </summary>
    public class MacroListPREditor : Control, IEditor<ActionListCollection>
    {
        private Label labelAutoGenACTIONSONPRESS2;
        private Label labelAutoGenACTIONSONRELEASE2;
        private MacroList pressList;
        private MacroList releaseList;
        private MacroContentsEditor editor;

        /// <summary>
        /// The list and the exact object being edited. Replace and Delete find the action by
        /// reference, so currentAction must always follow the object that is now in the list.
        /// </summary>
        private MacroList currentEditor;
        private ActionAbstract currentAction;

        /// <summary>
        /// True - if we editing from fromTransfer to toTransfer 
        /// </summary>
        private bool changing = false;

        public MacroListPREditor (MonoMac.WebKit.DomElement bound) : base(bound)
		{
		}
        public event EventHandler OnChange;

        protected override void Bind(MonoMac.WebKit.DomDocument document)
        {
            base.Bind(document);
            labelAutoGenACTIONSONPRESS2 = this.AddRequiredField<Label>(document, bound, "Label", "labelAutoGenACTIONSONPRESS2");
            labelAutoGenACTIONSONRELEASE2 = this.AddRequiredField<Label>(document, bound, "Label", "labelAutoGenACTIONSONRELEASE2");
            pressList = this.AddRequiredField<MacroList>(document, bound, "MacroList", "pressList");
            releaseList = this.AddRequiredField<MacroList>(document, bound, "MacroList", "releaseList");
            editor = this.AddRequiredField<MacroContentsEditor>(document, bound, "MacroContentsEditor", "editor");
            HandlePostBind(document);
        }

        protected override void HandlePostBind(MonoMac.WebKit.DomDocument document)
        {
            pressList.Click += this.HandlePressClick;
            releaseList.Click += this.HandleReleaseClick;
            editor.OnChange += this.HandleEditorChange;
            editor.OnDelete += this.HandleEditorDelete;
        }

        private void FireOnChange()
        {
            // Only this outward event is muted by changing; the handlers still update the lists.
            if (changing)
            {
                return;
            }

            if (OnChange != null)
            {
                OnChange(this,EventArgs.Empty);
            }
        }

        private void HandleEditorDelete(object sender, EventArgs ea)
        {
            // With nothing selected, the handler only clears the contents editor and reports a
            // change.
            if (currentAction != null)
            {
                // The counterpart is removed first, while currentAction is still in its list,
                // because the forward search in the press list starts at currentAction's index.
                FindAndDeleteCounterAction(currentAction);
                currentEditor.Delete(currentAction);
                // The press list loses its trailing delays only when there are no release actions,
                // while the release list always loses them.
                ClearDublicatedDelays(pressList, (releaseList.Count == 0));
                ClearDublicatedDelays(releaseList, true);
            }

            editor.EditNone();
            FireOnChange();
        }

        private void ClearDublicatedDelays(MacroList listControl, bool deleteEnd)
        {
            // listKeys is the list held by the control, so each Delete below shrinks it and the
            // while loops end.
            ActionList listKeys = listControl.Save();
            // remove all leading delays
            while (listKeys.Count > 0 && listKeys[0] is DelayAction)
            {
                listControl.Delete(listKeys[0]);
            }
            // remove dublicated delays
            DelayAction lastDelay = null;
            List<ActionAbstract> toDelete = new List<ActionAbstract>();
            // Keeps the first delay of each run and marks the later ones; they are deleted after
            // the scan so the indices stay valid during it. E.g. [A, D1, D2, B, D3]: D2 is marked,
            // giving [A, D1, B, D3], and with deleteEnd D3 goes too, giving [A, D1, B].
            for (int i = 0; i < listKeys.Count; i++)
            {
                if (listKeys[i] is DelayAction)
                {
                    if (lastDelay == null)
                    {
                        lastDelay = (DelayAction)listKeys[i];
                    }
                    else
                    {
                        toDelete.Add(listKeys[i]);
                    }
                }
                else
                {
                    lastDelay = null;
                }
            }

            foreach (var i in toDelete)
            {
                listControl.Delete(i);
            }
            // remove all trailing delays
            if (deleteEnd)
            {
                while (listKeys.Count > 0 && listKeys[listKeys.Count - 1] is DelayAction)
                {
                    listControl.Delete(listKeys[listKeys.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Find counter (Press/Release) action. If it is delite them.(KeybardKey and DelayAction before KeyboardKey only).
        /// </summary>
        /// <param name="currentAction"></param>
        private void FindAndDeleteCounterAction(ActionAbstract currentAction)
        {
            ActionAbstract toDel = null;
            ActionAbstract toDelDelay = null;
            if (currentAction is KeyboardAction)
            {
                var ka = currentAction as KeyboardAction;
                if (ka.PressKey)
                {
                    //search in releases
                    ActionList listKeys = releaseList.Save();
                    // For a pressed key with release actions present, the first matching release
                    // is taken, along with a delay directly before it.
                    if (listKeys.Count > 0)
                    {
                        for (int i = 0; i < listKeys.Count; i++)
                        {
                            if (IsCounterAction(ka, listKeys[i]))
                            {
                                if (((i - 1) >= 0) && (listKeys[i - 1] is DelayAction))
                                {
                                    toDelDelay = listKeys[i - 1];
                                }
                                toDel = listKeys[i];
                                break;
                            }
                        }
                        if (toDel != null)
                        {
                            // Delete finds items by reference, so removing the key first does not
                            // change which delay is removed next.
                            releaseList.Delete(toDel);
                        }
                        if (toDelDelay != null)
                        {
                            releaseList.Delete(toDelDelay);
                        }
                    }

                    //search in press
                    else
                    {
                        // With no release actions, the key's release is looked for later in the
                        // press list. The search starts at the pressed key itself, which never
                        // matches because both are presses.
                        ActionList listKeysPress = pressList.Save();
                        for (int i = pressList.IndexOf(currentAction); i < listKeysPress.Count; i++)
                        {
                            ActionAbstract aa = listKeysPress[i];
                            if (IsCounterAction(ka, aa))
                            {
                                if (((i - 1) >= 0) && (listKeysPress[i - 1] is DelayAction))
                                {
                                    toDelDelay = listKeysPress[i - 1];
                                }
                                toDel = aa;
                                break;
                            }
                        }
                        if (toDel != null)
                        {
                            pressList.Delete(toDel);
                        }
                        if (toDelDelay != null)
                        {
                            pressList.Delete(toDelDelay);
                        }
                    }
                }
                else
                {
                    // For a released key, the matching press is searched backward in the press
                    // list. It starts from the key's own place there, or from the end when the key
                    // sits in the release list, and the delay right after that press is removed
                    // with it. E.g. press [A down, D, B down] and release [B up, A up]: deleting A
                    // up finds A down at 0 and the delay at 1, leaving press [B down].
                    var listKeysPress = pressList.Save();
                    int start = pressList.IndexOf(currentAction);
                    if (start == -1)
                    {
                        start = listKeysPress.Count - 1;
                    }
                    for (int i = start; i >= 0; i--)
                    {
                        ActionAbstract aa = listKeysPress[i];
                        if (IsCounterAction(ka, aa))
                        {
                            if (((i + 1) < listKeysPress.Count) && (listKeysPress[i + 1] is DelayAction))
                            {
                                toDelDelay = listKeysPress[i + 1];
                            }
                            toDel = aa;
                            break;
                        }
                    }
                    if (toDel != null)
                    {
                        pressList.Delete(toDel);
                    }
                    if (toDelDelay != null)
                    {
                        pressList.Delete(toDelDelay);
                    }
                }
            }
        }

        /// <summary>
        /// Counterparts share HID id and page and differ in press state; actions that are not
        /// keyboard actions never match.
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

        private void HandleEditorChange(object sender, EventArgs ea)
        {
            // Incomplete input in the contents editor is ignored, and the list stays as it was.
            if (!editor.IsValid())
            {
                return;
            }

            var newAction = editor.Save();
            // Replace reloads the list and selects the new action; it throws if currentAction is
            // no longer in currentEditor.
            currentEditor.Replace(currentAction, newAction);
            // Later edits and deletes look the action up by reference, so the new object must be
            // remembered.
            this.currentAction = newAction;
            FireOnChange();
        }

        public void ShowDelayActionEditor(DelayAction da, MacroList currentEditor)
        {
            // Mutes FireOnChange while the delay is put into the contents editor; ShowOtherEditor
            // does not set this flag.
            this.changing = true;
            editor.EditDelay(da);
            // The list and the action are recorded only after the contents editor has been filled.
            this.currentEditor = currentEditor;
            currentAction = da;
            this.changing = false;
        }

        public void ShowOtherEditor(ActionAbstract da, MacroList currentEditor)
        {
            editor.EditOther(da);
            this.currentEditor = currentEditor;
            currentAction = da;
        }

        private void StartEdit(ListBox.ListItemEventArgs ea, MacroList editor)
        {
            // Clicks that hit no item, or an item whose payload is not an action, are ignored.
            if (ea.Item == null)
            {
                return;
            }
            object obj = ea.Item.Item;
            if (! (obj is ActionAbstract))
            {
                return;
            }
            var action = obj as ActionAbstract;
            if (action is DelayAction)
            {
                ShowDelayActionEditor(action as DelayAction, editor);
            }
            else
            {
                ShowOtherEditor(action, editor);
            }
        }
        public void HandlePressClick(object sender, ListBox.ListItemEventArgs ea)
        {
            // Clearing the other list keeps at most one item selected across both lists.
            this.releaseList.ClearSelection();
            StartEdit(ea, this.pressList);
        }

        public void HandleReleaseClick(object sender, ListBox.ListItemEventArgs ea)
        {
            this.pressList.ClearSelection();
            StartEdit(ea, this.releaseList);
        }

        public void Load(ActionListCollection item)
        {
            // EditNone drops any action still open from the previous macro before the lists
            // change.
            changing = true;
            editor.EditNone();
            ActionList pressActionList = item.press;
            ActionList releaseActionList = item.release;
            // The lists receive the collection's own ActionList objects, so later edits here
            // change those same objects.
            this.pressList.Load(pressActionList);
            this.releaseList.Load(releaseActionList);
            changing = false;
        }

        public ActionListCollection Create()
        {
            return new ActionListCollection();
        }

        public ActionListCollection Save()
        {
            ActionListCollection ret = new ActionListCollection();
            // The lists handed over are the ones held by the two list controls.
            ret.Add(ActionListCollection.ActionListType.PressList, pressList.Save());
            ret.Add(ActionListCollection.ActionListType.ReleaseList, releaseList.Save());
            return ret;
        }

        public bool IsValid()
        {
            var actionListCollection = Save();
            // Validity is decided by ActionListCollection.CheckAllKeysReleased over the current
            // press and release lists.
            return ActionListCollection.CheckAllKeysReleased(actionListCollection.press, actionListCollection.release);
        }
    }
}
