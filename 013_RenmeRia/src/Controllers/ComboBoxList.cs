/*
 * Turns the element children of a bound DOM element into clickable list items and reports
 * selections as indexes. A click on an item's first child element raises that item's event with
 * its id attribute. The list maps that id to a position, raises OnSelectionChanged and slides
 * itself up through a jQuery script. SelectItemByIndex drives the same anchors from code by
 * scripting a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using Localization;
using Utilities;

namespace RenmeRia.Controllers
{
	public class ComboBoxList : Control
	{
		public ComboBoxList(DomElement bound) : base(bound)
		{
		}

		public class ComboBoxListItemEventArgs : EventArgs
		{
			private string _Item;

			public ComboBoxListItemEventArgs (string id)
			{
				_Item = id;
			}

			public string Item
			{
				get { return _Item; }
			}
		}

		/// <summary>
		/// Provides data for the event.
		/// </summary>
		public class ComboBoxEventArgs : EventArgs
		{
			private int _Index;

			public ComboBoxEventArgs (int index)
			{
				_Index = index;
			}

			public int Index
			{
				get { return _Index; }
			}
		}

		private List<ComboBoxListItem> _ListItems;
		private DomDocument _Document;
		public event EventHandler<ComboBoxEventArgs> OnSelectionChanged;

		private class ComboBoxListItem : TranslatableControl
		{
			private DomEventRedirect _DomClick;
			private string _localizedValue;
			public ComboBoxListItem (DomElement bound) : base(bound)
			{
				//anchor
				_DomClick = new DomEventRedirect(OnClick);
				// Listens in the capture phase on the item's first child element, the anchor.
				bound.FirstElementChild.AddEventListener("click", _DomClick, true);
			}

			/// <summary>
			/// Event used to let clients know about the click on an item on the list.
			/// </summary>
			public event EventHandler<ComboBoxListItemEventArgs> OnSelectionChanged;

			protected override void Bind (DomDocument document)
			{
				base.Bind(document);
			}

			private void OnClick (object sender, EventArgs e)
			{
				DomEventHandlerArgs args = e as DomEventHandlerArgs;
				if (OnSelectionChanged != null)
				{
					DomNode id = bound.Attributes["id"];
					OnSelectionChanged(this, new ComboBoxListItemEventArgs(id.Value));
				}
			}

			protected override string LocalizedValue
			{
				get
				{
					return _localizedValue;
				}
				set
				{
					// Backslashes are doubled first so that the backslashes added for quotes and
					// line breaks are not doubled again. For example, It's becomes It\'s inside
					// the single-quoted script literal. Null shows as empty text but is stored as
					// null.
					string escaped = value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
					bound.EvaluateWebScript(string.Format("$('#{0}').children().text('{1}');", Id, escaped));
					_localizedValue = value;
				}
			}
		}

		public void PopulateListFromDom()
		{
			_ListItems = new List<ComboBoxListItem>();
			// Only element children become items, so names count elements only: the third element
			// is item2 even with text nodes between. Needs _Document, which Bind sets first.
			foreach (DomNode node in bound.ChildNodes)
			{
				DomElement element = node as DomElement;
				if (element != null && element.NodeType == DomNodeType.Element)
				{
					var item = new ComboBoxListItem(element);
					item.SetTypeAndName("ComboBoxListItem", string.Format("item{0}", _ListItems.Count));
					item.BindControl(_Document);
					item.OnSelectionChanged += HandleOnSelectionChanged;
					_ListItems.Add(item);
				}
			}
		}

		void HandleOnSelectionChanged (object sender, ComboBoxListItemEventArgs e)
		{
			//Pass the new arg up the chain.
			if (OnSelectionChanged != null)
			{
				// An unmatched id gives -1 and raises nothing, but the list still slides up.
				var index = _ListItems.FindIndex(listItem => listItem.Id == e.Item);
				if (index != -1)
					OnSelectionChanged(_ListItems[index], new ComboBoxEventArgs(index));
			}
			bound.EvaluateWebScript(string.Format("$('#{0}').slideUp();", Id));
		}

		protected override void Bind (DomDocument document)
		{
			_Document = document;
			base.Bind(document);

			PopulateListFromDom();
		}

		public void SelectItemByIndex(int index)
		{
			var activeItem = _ListItems[index];
			var anchor = activeItem.Bound.FirstElementChild;
			// A fresh GUID gives the anchor a unique id, so the jQuery selector targets it alone.
			string id = System.Guid.NewGuid().ToString();
			anchor.SetAttribute("id", id);
			activeItem.Bound.EvaluateWebScript(string.Format("$('#{0}').click();", id));
		}
	}
}
