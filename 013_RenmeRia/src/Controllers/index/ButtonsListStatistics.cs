/*
 * Builds and maintains a list of rows, one per mapping, each holding a numbered label and a button
 * that shows the mapping's action name. AddButtonItem creates the row elements in the document
 * saved during binding and wraps them in controls. ClearList removes the rows again, and
 * UpdateColorsAndCounts restyles existing rows by position. Clicks on any row button go through
 * one handler, which looks up the row by the button's id and raises OnButtonClick with that row's
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenmeRia.HtmlControls;
using IxreRia.BLManager.Entities;
using System.Drawing;
using MonoMac.WebKit;
using Utilities;

namespace RenmeRia.Controllers.index
{
    public class ButtonsListStatistics : CustomPanel
    {
        public class ButtonsListEventArgs : EventArgs
        {
            private Mapping _Item;
            public ButtonsListEventArgs(Mapping mapping)
            {
                _Item = mapping;
            }

            public Mapping Item
            {
                get
                {
                    return _Item;
                }
            }
        }

        public class ButtonsListItem
        {
            /// <summary>
            /// Caps the whole button text, the name plus the count suffix, at 25 characters.
            /// </summary>
            public const int MaxTextLength = 25;

            Mapping mapping;
            Button button;
            CustomPanel panel;
            Label label;

            public Label Label
	        {
		        get
                {
                    return label;
                }
	        }

            public CustomPanel Panel
            {
                 get
                {
                    return panel;
                }
            }

            public ButtonsListItem(Button button, CustomPanel panel, Label label, Mapping mapping)
            {
                this.button = button;
                this.mapping = mapping;
                this.panel = panel;
                this.label = label;
            }

            public void SetCount(int count)
            {
                string name = mapping.Action.Name;
                string countSuffix = string.Format(" - {0}", count);

                // The name gets whatever the suffix leaves. For count 7 the suffix " - 7" has 4
                // characters, so the name may use 21; a count of 120 leaves 19.
                int trimLength = MaxTextLength - countSuffix.Length;
                string trimmedName = name.TrimEndAndAddEllipsisIfTooLong(trimLength);

                button.Value = trimmedName + countSuffix;
            }

            public void SetColor(Color color)
            {
                button.SetBackgroundColor(color);
            }

            public Mapping Mapping
            {
                get { return mapping; }
            }

            public Button Button
            {
                get
                {
                    return button;
                }
            }
        }

        #region Variables

        List<ButtonsListItem> _Buttons = new List<ButtonsListItem>();
        /// <summary>
        /// Set in HandlePostBind, and AddButtonItem needs it, so rows can only be added after Bind.
        /// </summary>
        DomDocument _Document;

        #region UI Controls

        Label actionLabel;

        #endregion

        #endregion

        #region Constructor

        public ButtonsListStatistics (DomElement bound) : base(bound)
        {
        }
        #endregion

        #region Events

        public event EventHandler<ButtonsListEventArgs> OnButtonClick;

        #endregion
        #region Methods

        public void UpdateColorsAndCounts(Dictionary<int, Color> colors, Dictionary<int, int> counts)
        {
            // Both maps must have the same number of entries, or ArgumentException is thrown
            // before any row changes.
            if (colors.Count != counts.Count)
                throw new ArgumentException();
            for(int i = 0; i < _Buttons.Count; i++)
            {
                var item = _Buttons[i];
                // Keys are 1-based: the first row reads key 1 and the third row reads key 3. A row
                // with no key keeps its current color or count.
                var  index =  i + 1;
                if (colors.ContainsKey(index))
                    item.SetColor(colors[index]);
                if (counts.ContainsKey(index))
                    item.SetCount(counts[index]);
            }
        }

        void HandleClickButton(object sender, ControlEventHandlerArgs e)
        {
            if (OnButtonClick != null)
            {
                //find the mapping
                var item = _Buttons.Find(obj => obj.Button.Id == e.Ctl.Id);
                Mapping mapping = null;
                if (item != null)
                    mapping = item.Mapping;

                OnButtonClick(sender, new ButtonsListEventArgs(mapping));
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            _Document = document;
        }

        public ButtonsListItem AddButtonItem(Mapping mapping)
        {
            DomElement buttonRowElement = _Document.CreateElement( "div");
            buttonRowElement.SetAttribute("class", "statistics-row");

            // The initial text has no count suffix, so the name alone may use all 25 characters.
            string buttonText = mapping.Action.Name.TrimEndAndAddEllipsisIfTooLong(ButtonsListItem.MaxTextLength);
            DomElement buttonElement = _Document.CreateElement("input");
            buttonElement.SetAttribute("class", "button");
            buttonElement.SetAttribute("type", "button");
            buttonElement.SetAttribute("value", buttonText);

            Button button = new Button(buttonElement);
            // Names use the count before this row is added, so the first row gets btn0, lbl0 and
            // panel0, and its label text is "Button 1".
            button.SetTypeAndName("Button", "btn" + _Buttons.Count);
            button.BindControl(_Document);
            button.Click += HandleClickButton;
            
            DomElement labelElement = _Document.CreateElement("div");
            labelElement.SetAttribute("class", "buttonLabel");

            // The label is appended before the button, so it comes first in the row.
            buttonRowElement.AppendChild(labelElement);
            buttonRowElement.AppendChild(buttonElement);

            Label label = new Label(labelElement);
            label.SetTypeAndName("Label", "lbl" + _Buttons.Count);
            label.BindControl(_Document);
            label.StringValue = string.Format("Button {0}", _Buttons.Count + 1);

            Bound.AppendChild(buttonRowElement);
            
            // The panel wraps the row div, which ClearList later detaches through Panel.Bound.
            CustomPanel panel = new CustomPanel(buttonRowElement);
            panel.SetTypeAndName("CustomPanel", "panel" + _Buttons.Count);
            panel.BindControl(_Document);

            ButtonsListItem item = new ButtonsListItem(button, panel, label, mapping);
            _Buttons.Add(item);

            return item;
        }

        public void ClearList()
        {
            // Takes rows from the front, detaching the click handler and the row element before
            // dropping each one from the list.
            while (_Buttons.Count > 0)
            {
                ButtonsListItem item = _Buttons[0];
                item.Button.Click -= HandleClickButton;
                Bound.RemoveChild(item.Panel.Bound);
                _Buttons.RemoveAt(0);
                item = null;
            }
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            
            actionLabel = AddRequiredField<Label>(document, Bound, "Label", "actionLabel");

            HandlePostBind(document);
        }

        #endregion
    }
}
