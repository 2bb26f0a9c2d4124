/*
 * Shows an ActionList as list items, one per action, each using the action's readable text.
 * Callers can find, replace and delete actions by object identity. Load redraws the whole list
 * unless the new list only extends what is already shown; in that case it appends just the new
 * tail. The control holds the caller's list itself, so Delete and Replace change that same list
 * object and then reload it. All instances share one static lock around Load.
 */
using System;
using RenmeRia.HtmlControls;
using IxreRia;
using IxreRia.Actions;
using System.Collections.Generic;
using Utilities;
using MonoMac.Foundation;
using MonoMac.WebKit;

namespace RenmeRia.Controllers.advanced
{
    /// <summary>
    /// ListBox witn ActionList .. ruler
    /// </summary>
    public class MacroList : ListBox, IEditor<ActionList>
    {
        /// <summary>
        /// Static, so a Load on any MacroList instance waits for a Load running on any other
        /// instance.
        /// </summary>
        private static readonly IMutexLock _mutexLock = new MutexLockLoggingDecorator(new MutexLock("MacroListMutexLock"));

        public event EventHandler OnChange;

        private DomDocument document;
        private ActionList _Items;
        /// <summary>
        /// The texts and objects of the items currently shown, kept side by side; Load compares
        /// against them to choose between appending and redrawing.
        /// </summary>
        private List<string> _LastLoaded;
        private List<object> _LastLoadedObjs;
        public MacroList (DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
        }

        public void Delete(ActionAbstract currentAction)
        {
            // Lookup is by reference, so an equal but different action is not found; an action
            // that is not found leaves the list untouched.
            int pos = this.IndexOf(currentAction);
            if (pos >= 0)
            {
                _Items.RemoveAt(pos);
                // The list is now one shorter than what was shown, so Load always takes the full
                // redraw path here.
                Load(_Items);
            }
        }

        public int Count
        {
            get 
            { 
                int ret = 0;
                // Zero until something has been loaded.
                if (_Items != null)
                {
                    ret = _Items.Count;
                }
                return ret; 
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            this.document = document;
            base.HandlePostBind(document);
        }

        public void Load(ActionList items)
        {
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
                // The given list is stored as it is; later Delete and Replace calls edit it in
                // place.
                _Items = items;
                var strs = new List<string>();
                var objs = new List<object>();
                foreach (ActionAbstract action in items)
                {
                    strs.Add(action.ToReadableString());
                    objs.Add(action);
                }
                // A shorter list cannot be a prefix extension of what is shown, so it is redrawn
                // in full.
                if ((_LastLoaded == null) || (_LastLoaded.Count > strs.Count) || (_LastLoaded.Count == 0))
                {
                    //there is no last loaded, strs are fewer or empty => full reload needed
                    _LastLoaded = strs;
                    _LastLoadedObjs = objs;
                    this.SelectedClass = "list-item-selected";
                    this.ShowListItems(document, objs, strs, "list-item macro-list-item");
                    return;
                }
                //check whether the old list items are the same, if not => full reload needed
                Boolean reload = true;
                // Items are compared by their readable text and object identity; reload here means the shown prefix is
                // unchanged. E.g. shown [A,B], new [A,B,C] appends only C.
                for (int j = 0; j < _LastLoaded.Count; j++)
                {
                    if (_LastLoaded[j] == strs[j] && object.ReferenceEquals(_LastLoadedObjs[j], objs[j]))
                    {
                        continue;
                    }
                    reload = false;
                    break;
                }
                if (reload)
                {
                    //old listitems are the same, just add the new ones
                    int index = _LastLoaded.Count;
                    _LastLoaded = strs;
                    _LastLoadedObjs = objs;
                    // Only the part past the old length is handed to AddListItems.
                    strs = strs.GetRange(index, strs.Count - index);
                    objs = objs.GetRange(index, objs.Count - index);
                    this.SelectedClass = "list-item-selected";
                    this.AddListItems(document, objs, strs, "list-item macro-list-item");
                }
                else
                {
                    //old list items are different, full reload needed
                    _LastLoaded = strs;
                    _LastLoadedObjs = objs;
                    this.SelectedClass = "list-item-selected";
                    this.ShowListItems(document, objs, strs, "list-item macro-list-item");
                }
            });
        }

        public ActionList Create()
        {
            return new ActionList();
        }

        public ActionList Save()
        {
            // Returns the held list itself rather than a copy, so a caller that then calls Delete
            // sees that same object shrink. With nothing loaded, an empty list is returned.
            return _Items == null ? new ActionList() : _Items;
        }

        public bool IsValid()
        {
            return true;
        }

        public void Replace(ActionAbstract currentAction, ActionAbstract newAction)
        {
            int pos = this.IndexOf(currentAction);
            if (pos < 0)
            {
                // Throws when the action is not in the list, unlike Delete, which ignores it.
                throw new Exception("currentAction not found");
            }
            // The new object differs by reference at pos, so the following Load redraws the whole
            // list before the new item is selected.
            _Items[pos] = newAction;
            Load(_Items);
            SelectItemByVal(newAction);
        }

        public int IndexOf(ActionAbstract action)
        {
            int ret = -1;
            if (_Items != null)
            {
                for (int i = 0; i < _Items.Count; i++)
                {
                    // Reference comparison rather than Equals, so each entry is found only by the
                    // exact object shown.
                    if (object.ReferenceEquals(_Items[i], action))
                    {
                        ret = i;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
