/*
 * A clickable list rendered as DOM elements, with each row built by the nested ListItem type. The
 * ShowListItems overloads convert strings or objects into display names, clear the current rows
 * and pass everything to AddListItems. AddListItems wraps each row in a new div, binds it, and
 * subscribes the box's OnClick to the row's Click event. A row click runs ListItem.OnClick, then
 * ListBox.OnClick, which restyles the selection and forwards the event to the box's own Click
 * subscribers. The shared state is the _items list, the selected row and the two CSS class names.
 */
using System;
using System.Collections.Generic;
using Localization;
using MonoMac.WebKit;

// ReSharper disable once CheckNamespace
namespace RenmeRia.HtmlControls
{
    public class ListBox : Control
    {
        #region events

        /// <summary>
        /// Subscribers to the box-level Click. They are only raised from OnClick, after the clicked
        /// row has been selected.
        /// </summary>
        private EventHandler<ListItemEventArgs> _OnClick;

        /// <summary>
        /// Carries the row that was clicked, so handlers can read its Index, Item or text.
        /// </summary>
        public class ListItemEventArgs : EventArgs
        {
            private readonly ListItem _item;

            public ListItemEventArgs(ListItem item)
            {
                _item = item;
            }

            public ListItem Item
            {
                get { return _item; }
            }
        }

        /// <summary>
        /// One row of the list: it holds the display text, the value the caller passed in, and the
        /// row's position in the list.
        /// </summary>
        public class ListItem : TranslatableControl
        {
            /// <summary>
            /// DOM-side listener wrapping OnClick; Bind attaches it to the row's divider.
            /// </summary>
            protected DomEventRedirect _click;

            /// <summary>
            /// The row's position in _items at the moment it was added.
            /// </summary>
            protected int _index;
            protected string _string;
            protected string _originalString;
            /// <summary>
            /// Set only when the text parsed as "guid=text".
            /// </summary>
            protected Guid? _tid;
            private object _item;


            /// <summary>
            /// TryParseTID runs before the listener is built, so _string and _originalString are
            /// set before Bind reads _string.
            /// </summary>
            public ListItem(DomElement bound, string str, object item, int index)
                : base(bound)
            {
                _index = index;
                _item = item;
                TryParseTID(str);
                _click = new DomEventRedirect(OnClick);
            }

            private DomText textNode;

            private EventHandler<ListItemEventArgs> _OnClick;

            /// <summary>
            /// Lock-free add: the new delegate chain is built from a snapshot, and the exchange is
            /// retried if another thread replaced _OnClick in between. The remove accessor below
            /// repeats this pattern.
            /// </summary>
            public event EventHandler<ListItemEventArgs> Click
            {
                add
                {
                    EventHandler<ListItemEventArgs> origEvent;
                    EventHandler<ListItemEventArgs> compared;
                    do
                    {
                        origEvent = _OnClick;
                        compared = (EventHandler<ListItemEventArgs>)Delegate.Combine(origEvent, value);
                    } while (origEvent != System.Threading.Interlocked.CompareExchange(ref _OnClick, compared, origEvent));
                }
                remove
                {
                    EventHandler<ListItemEventArgs> origEvent;
                    EventHandler<ListItemEventArgs> compared;
                    do
                    {
                        origEvent = _OnClick;
                        compared = (EventHandler<ListItemEventArgs>)Delegate.Remove(origEvent, value);
                    } while (origEvent != System.Threading.Interlocked.CompareExchange(ref _OnClick, compared, origEvent));
                }
            }

            public int Index
            {
                get
                {
                    return _index;
                }
            }

            /// <summary>
            /// Wraps the DOM click in ListItemEventArgs that point at this row, rather than passing
            /// on the raw DOM event args.
            /// </summary>
            private void OnClick(object sender, EventArgs e)
            {
                if (_OnClick != null)
                {
                    _OnClick(sender, new ListItemEventArgs(this));
                }
            }

            public string OriginalString
            {
                get { return _originalString; }
            }

            public string StringValue
            {
                get { return _string; }
            }

            public object Item
            {
                get
                {
                    return _item;
                }
            }

            /// <summary>
            /// A string such as "&lt;guid&gt;=Save" gives _originalString "Save" and _string set to
            /// the translation of "Save". Any string without a parsable guid before '=' is used
            /// unchanged as both values.
            /// </summary>
            public void TryParseTID(string str)
            {
                bool undone = true;
                // Guid.TryParse on pair[0] decides whether the string is treated as a translation
                // key or as plain text.
                if (str != null && str.Contains("="))
                {
                    string[] pair = str.Split('=');
                    Guid TID;
                    if (Guid.TryParse(pair[0], out TID))
                    {
                        _tid = TID;
                        _originalString = pair[1];
                        _string = Translator.TranslateForward(TID, _originalString);
                        undone = false;
                        //if object is string but translation exists object is replaced by the original string
                        if (this._item is string)
                            this._item = this._originalString;
                    }
                }
                // Falls through here when str is null, has no '=', or has a non-guid prefix.
                if (undone)
                {
                    _string = str;
                    _originalString = str;
                }
                else
                {
                    // Passes the parsed id on to the inherited TID member as well.
                    TID = _tid.Value;
                }
            }
           

            internal new DomElement Bound
            {
                get { return base.Bound; }
            }

            /// <summary>
            /// Runs only the base binding and skips building the divider, anchor and text node.
            /// </summary>
            protected void SkipThisBind(DomDocument document)
            {
                base.Bind(document);
            }

            /// <summary>
            /// Builds Bound &gt; div(clear:both) &gt; a &gt; text. The click listener is registered
            /// on the divider, with capture enabled, so a click anywhere in the divider reaches the
            /// row and not only a click on the link text.
            /// </summary>
            protected override void Bind(DomDocument document)
            {
                DomElement divider = document.CreateElement("div");
                divider.SetAttribute("style", "clear:both;");
                Bound.AppendChild(divider);

                DomElement anchor = document.CreateElement("a");
                divider.AppendChild(anchor);
                divider.AddEventListener("click", _click, true);

                textNode = document.CreateTextNode(_string);

                anchor.AppendChild(textNode);

                base.Bind(document);
            }

            /// <summary>
            /// The setter needs textNode, which Bind creates, so it must run only after the row has
            /// been bound.
            /// </summary>
            protected override string LocalizedValue
            {
                get { return _string; }
                set
                {
                    _string = value;
                    textNode.ReplaceWholeText(_string);
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Rows in display order. ClearList replaces this list with a new one rather than emptying
        /// it.
        /// </summary>
        protected List<ListItem> _items = new List<ListItem>();
        private string selectedClass = "";
        private string regularClass = "";
        /// <summary>
        /// The current selection. ClearList resets it to null, and ClearSelection does the same
        /// when both class names are set.
        /// </summary>
        private ListItem selected;

        #endregion

        #region Constructor

        public ListBox(DomElement bound)
            : base(bound)
        {
        }

        #endregion

        #region interface

        public event EventHandler<ListItemEventArgs> Click
        {
            add
            {
                EventHandler<ListItemEventArgs> origEvent;
                EventHandler<ListItemEventArgs> compared;
                do
                {
                    origEvent = _OnClick;
                    compared = (EventHandler<ListItemEventArgs>)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref _OnClick, compared, origEvent));
            }
            remove
            {
                EventHandler<ListItemEventArgs> origEvent;
                EventHandler<ListItemEventArgs> compared;
                do
                {
                    origEvent = _OnClick;
                    compared = (EventHandler<ListItemEventArgs>)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref _OnClick, compared, origEvent));
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the index is outside _items.
        /// </summary>
        public object GetValByIndex(int index)
        {
            return _items[index].Item;
        }

        public ListItem Selected
        {
            get
            {
                return selected;
            }
        }
        public string SelectedClass
        {
            get { return selectedClass; }
            set { selectedClass = value; }
        }

        public string RegularClass
        {
            get { return regularClass; }
            set { regularClass = value; }
        }

        /// <summary>
        /// Compares val with each row's Item using Equals. A string item whose text was translated
        /// holds its original text, so val must match that text. When no row matches, the first row
        /// is selected; an empty list leaves the selection unchanged.
        /// </summary>
        public void SelectItemByVal(object val)
        {
            ListItem selectWhat = _items.Find(listItem => listItem.Item.Equals(val));
            if (selectWhat == null && _items.Count > 0)
            {
                selectWhat = _items[0];
            }
            if (selectWhat != null)
            {
                SelectItem(selectWhat);
            }
        }
        /// <summary>
        /// Does nothing at all unless both class names are non-blank: the selection field is not
        /// updated and no row is restyled. Otherwise every row is reset to regularClass before the
        /// chosen row gets selectedClass, which leaves only one row marked.
        /// </summary>
        private void SelectItem(ListItem selectWhat)
        {

            if (string.IsNullOrWhiteSpace(selectedClass))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(regularClass))
            {
                return;
            }

            foreach (ListItem item in _items)
            {
                item.Bound.SetAttribute("class", regularClass);
            }
            selected = selectWhat;
            // A null argument clears the selection and leaves every row styled with regularClass.
            if (selectWhat == null) return;
            selectWhat.Bound.SetAttribute("class", selectedClass);

        }

        public void ClearSelection()
        {
            SelectItem(null);
        }


        /// <summary>
        /// The selection is updated only when at least one Click subscriber exists on the box. With
        /// none attached, a click changes neither the styling nor Selected.
        /// </summary>
        protected void OnClick(object sender, ListItemEventArgs e)
        {
            if (_OnClick != null)
            {
                var selitem = e.Item;

                SelectItem(selitem);

                _OnClick(sender, e);
            }
        }


        #region Adding elements

        protected List<object> ConvertToObj(List<string> strings)
        {
            return strings.ConvertAll(item => (object)item);
        }

        public void ShowListItems(DomDocument document, List<string> strings, string styleClass)
        {
            List<object> objects = ConvertToObj(strings);
            ShowListItems(document, objects, styleClass);
        }

        public void ShowListItems(DomDocument document, List<string> strings)
        {
            ShowListItems(document, strings, string.Empty);
        }

        public void ShowListItems(DomDocument document, List<object> objects)
        {

            ShowListItems(document, objects, string.Empty);


        }

        /// <summary>
        /// Replaces the whole list. styleClass also becomes regularClass, so a call that passes an
        /// empty class leaves selection highlighting switched off (see SelectItem).
        /// </summary>
        public void ShowListItems(DomDocument document, List<object> objects, List<string> names, string styleClass)
        {
            ClearList();

            if (objects.Count != names.Count)
                throw new Exception("Invalid names count");

            regularClass = styleClass;

            AddListItems(document, objects, names, styleClass);
        }

        /// <summary>
        /// Appends rows without clearing the list. The index of each new row continues from
        /// _items.Count: with 3 rows present, adding 2 more gives them indexes 3 and 4. The loop
        /// runs over names, and objects is indexed in step with it.
        /// </summary>
        public void AddListItems(DomDocument document, List<object> objects, List<string> names, string styleClass)
        {
            for (int i = 0; i < names.Count; i++)
            {
                object obj = objects[i];
                string str = names[i];

                DomElement domElement = document.CreateElement("div");

                ListItem li = new ListItem(domElement, str, obj, _items.Count);

                // MakeUniqueChildName gives each row a distinct control name.
                li.SetTypeAndName("ListItem", this.MakeUniqueChildName<ListItem>("ListItem"));
                if (styleClass != string.Empty)
                {
                    li.Bound.SetAttribute("class", styleClass);
                }
                // The row is bound before its div is attached to Bound and before OnClick is
                // subscribed.
                li.BindControl(document);
                Bound.AppendChild(domElement);
                li.Click += OnClick;
                _items.Add(li);
            }
        }

        /// <summary>
        /// Each row's display name is obj.ToString(), so every object in the list must be non-null.
        /// </summary>
        public void ShowListItems(DomDocument document, List<object> objects, string styleClass)
        {
            List<string> names = objects.ConvertAll(
                delegate(object obj)
                {
                    return obj.ToString();
                }
            );
            ShowListItems(document, objects, names, styleClass);
        }

        #endregion

        /// <summary>
        /// The rows unsubscribe first, so that discarded rows stop calling into this box.
        /// </summary>
        public void ClearList()
        {
                foreach (ListItem listItem in _items)
                    listItem.Click -= OnClick;

            RemoveAllChildNodes(Bound);

            _items = new List<ListItem>();
            selected = null;
        }

        /// <summary>
        /// Removes nodes depth-first. A first child with children is emptied recursively before it
        /// is removed in a later pass. For div &gt; a &gt; text, the text node goes first, then the
        /// a, then the div.
        /// </summary>
        protected void RemoveAllChildNodes(DomNode elem)
        {
            while (elem.ChildNodes.Count > 0)
            {
                if (elem.FirstChild.ChildNodes.Count > 0)
                {
                    RemoveAllChildNodes(elem.FirstChild);
                }
                else
                {
                    elem.RemoveChild(elem.FirstChild);
                }
            }
        }

        /// <summary>
        /// The combined text of every row, read from the bound element's InnerText.
        /// </summary>
        public string StringValue
        {
            get
            {
                return bound.InnerText;
            }
        }

        #endregion

        #region Binding

        /// <summary>
        /// Rows are built by ShowListItems and AddListItems, not at bind time.
        /// </summary>
        protected override void Bind(DomDocument document)
        {

        }
        #endregion
    }
}
