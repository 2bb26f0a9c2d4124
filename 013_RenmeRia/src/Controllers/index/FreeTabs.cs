using System;
using System.Collections.Generic;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    /// <summary>
    /// Tab strip whose element children map in document order to FreeTabsEnum values: first is
    /// Buttons, then LJoystick, then RJoystick.
    /// </summary>
    public class FreeTabs : CustomPanel
    {
        /// <summary>
        /// Interface class for informing the clients about changes in the tabs.
        /// </summary>
        public class FreeTabsEventArgs : EventArgs
        {
            private FreeTabsEnum _Tab;

            /// <summary>
            /// Default constructor to create a new FreeTabs event
            /// </summary>
            public FreeTabsEventArgs(FreeTabsEnum tab)
            {
                _Tab = tab;
            }

            public FreeTabsEnum Tab
            {
                get { return _Tab; }
            }
        }

        /// <summary>
        /// Tab index enumeration class for easier class handling instead of using magic numbers. When more tabs are added, the enum should
        /// be increased by the new tab
        /// </summary>
        public enum FreeTabsEnum
        {
            Buttons,
            LJoystick,
            RJoystick
        }

        /// <summary>
        /// Inner class for convenient getting the current selected free tab. 
        /// Calls an event to inform the parent about changes.
        /// </summary>
        class FreeTabsItem : Control
        {
            DomEventRedirect _DomClick;
            FreeTabsEnum _Tab;

            public event EventHandler OnSelectionChanged;

            public FreeTabsItem(DomElement bound, FreeTabsEnum tab) : base(bound)
            {
                _Tab = tab;
                _DomClick = new DomEventRedirect(OnClick);
                // The listener is attached in the constructor, so each item reacts to clicks even
                // before it is bound.
                bound.AddEventListener("click", _DomClick, true);
            }

            public FreeTabsEnum Tab { get { return _Tab; } }

            protected override void Bind(MonoMac.WebKit.DomDocument document)
            {
                base.Bind(document);
                // Writes the control's Id onto the element so script can find it by id.
                bound.SetAttribute("id", Id);
            }

            void OnClick(object sender, EventArgs e)
            {
                if (OnSelectionChanged != null)
                    OnSelectionChanged(this, EventArgs.Empty);
            }
        }

        private Label labelButtons;
        private Label labelLJoystick;
        private Label labelRJoystick;

        /// <summary>
        /// Starts as Buttons and only changes on a click; it is not read from the page.
        /// </summary>
        FreeTabsEnum _CurrentSelectedTab = FreeTabsEnum.Buttons;

        List<FreeTabsItem> _ListItems;

        public event EventHandler<FreeTabsEventArgs> OnTabChange;

        public FreeTabs(DomElement bound) : base(bound)
        {}

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            labelButtons = AddRequiredField<Label>(document, bound, "Label", "labelButtons");
            labelLJoystick = AddRequiredField<Label>(document, bound, "Label", "labelLJoystick");
            labelRJoystick = AddRequiredField<Label>(document, bound, "Label", "labelRJoystick");
            HandlePostBind(document);
        }

        // the current selected tab as enum
        public FreeTabsEnum CurrentSelectedTab { get { return _CurrentSelectedTab; } }

        // Post-Bind
        protected override void HandlePostBind(DomDocument document)
        {
            _ListItems = new List<FreeTabsItem>();
            // Text and comment nodes are skipped, so only element children count towards the tab
            // index.
            foreach (DomNode node in bound.ChildNodes)
            {
                DomElement element = node as DomElement;
                if (element == null) continue;
                if (element.NodeType != DomNodeType.Element)
                {
                    continue;
                }
                // Index comes from the count of items added so far, so a fourth element child gets
                // the out-of-range value 3 rather than an error.
                FreeTabsEnum tabEnum = GetTabEnumByInt(_ListItems.Count);

                FreeTabsItem item = new FreeTabsItem(element, tabEnum);
                item.SetTypeAndName("FreeTabsItem", String.Format("Item{0}", _ListItems.Count));
                item.BindControl(document);
                item.OnSelectionChanged += HandleOnSelectionChanged;
                _ListItems.Add(item);
            }
        }

        /// <summary>
        /// Converts an int into the corresponding enum value
        /// </summary>
        /// <param name="count">The int value that is to convert into the enum</param>
        /// <returns>the enum for the given int</returns>
        FreeTabsEnum GetTabEnumByInt(int count)
        {
            // Enum.ToObject does not check that the value is defined; callers get whatever int was
            // passed.
            FreeTabsEnum ret = (FreeTabsEnum)Enum.ToObject(typeof(FreeTabsEnum), count);
            return ret;
        }

        /// <summary>
        /// Adjusts the property for current tab selected and informs clients about tab changes.
        /// </summary>
        void HandleOnSelectionChanged(object sender, EventArgs e)
        {
            FreeTabsItem item = sender as FreeTabsItem;
            if (item == null)
                return;
            // Updated before raising OnTabChange so handlers that read CurrentSelectedTab see the
            // new tab.
            _CurrentSelectedTab = item.Tab;
            if (OnTabChange != null)
                OnTabChange(this, new FreeTabsEventArgs(item.Tab));
        }
    }
}
