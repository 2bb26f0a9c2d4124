/*
 * Keeps an editable list of application names as HTML rows and keeps
 * EventController.Instance.AppList in step with those rows. Each ApplicationListItem builds its
 * own row in Bind and raises its own events. AddApplicationListItem subscribes the list to those
 * events. Name edits mark the profile as edited, a delete rebuilds the remaining rows, and Browse
 * clicks are passed on unchanged. Bind must run first, because it stores the DomDocument that
 * AddApplicationListItem uses to create elements.
 */
using System;
using System.Collections.Generic;
using MonoMac.WebKit;
using MonoMac.Foundation;
using RenmeRia.HtmlControls;
using Localization;

namespace RenmeRia.Controllers.index
{
	public class ApplicationList : ListBox, IEventsUser
	{
		/// <summary>
		/// One row of the list. _string holds the name shown in the input and is updated both from
		/// code and from typing.
		/// </summary>
		public class ApplicationListItem : ListBox.ListItem
		{
			private Button _ButtonBrowse;
			private Button _ButtonDelete;
			private TextBox _TextBox;

			public ApplicationListItem(DomElement bound, string str, int index) : base(bound, str, null, index)
			{
			}

			public event EventHandler OnBrowseClicked;
			public event EventHandler OnDeleteClicked;
			public event EventHandler OnApplicationNameChanged;

			/// <summary>
			/// Sets the name without touching the input element, then raises
			/// OnApplicationNameChanged, so the owning list treats a change from code like an edit.
			/// </summary>
			public void SetStringValue(string newValue)
			{
				_string = newValue;
				if (OnApplicationNameChanged != null) OnApplicationNameChanged(this, EventArgs.Empty);
			}

			/// <summary>
			/// Builds a div holding a translated label, an input preset to the current name, a
			/// Browse button and an X button. Each control is bound and wired to its handler before
			/// the div is attached under Bound.
			/// </summary>
			protected override void Bind(DomDocument document)
			{
				DomElement divBound = document.CreateElement("div");
				DomElement lblBound = document.CreateElement("span");
				DomText lblText = document.CreateTextNode(new LString("0c316dcf-88fb-4dba-9355-3c0468feecb6", "Application").Translated);
				lblBound.AppendChild(lblText);

				DomElement tbxBound = document.CreateElement("input");
				tbxBound.SetAttribute("class", "appTextfield");
				tbxBound.SetAttribute(DataTypeString, "TextBox");
				tbxBound.SetAttribute(DataNameString, "applicationName");
				tbxBound.SetAttribute("value", _string);
				_TextBox = new TextBox(tbxBound);
				_TextBox.BindControl(document);
				_TextBox.OnInput += new EventHandler<ControlEventHandlerArgs>(Handle_TextBoxOnInput);

				DomElement btnBrowseBound = document.CreateElement("button");
				btnBrowseBound.SetAttribute("class", "appButton");
				btnBrowseBound.SetAttribute(DataTypeString, "Button");
				btnBrowseBound.SetAttribute(DataNameString, "browse");
				DomText btnBrowseText = document.CreateTextNode(new LString("65ccddf6-f7a7-47b5-8207-0331ebc72a7f", "Browse").Translated);
				btnBrowseBound.AppendChild(btnBrowseText);
				_ButtonBrowse = new Button(btnBrowseBound);
				_ButtonBrowse.BindControl(document);
				_ButtonBrowse.Click += new EventHandler<ControlEventHandlerArgs>(Handle_ButtonBrowseClick);

				DomElement btnDeleteBound = document.CreateElement("button");
				btnDeleteBound.SetAttribute("class", "appButtonClose");
				btnDeleteBound.SetAttribute(DataTypeString, "Button");
				btnDeleteBound.SetAttribute(DataNameString, "browse");
				DomText closeButtonText = document.CreateTextNode("X");
				btnDeleteBound.AppendChild(closeButtonText);
				_ButtonDelete = new Button(btnDeleteBound);
				_ButtonDelete.BindControl(document);
				_ButtonDelete.Click += new EventHandler<ControlEventHandlerArgs>(Handle_ButtonDeleteClick);

				Bound.AppendChild(divBound);
				divBound.AppendChild(lblBound);
				divBound.AppendChild(tbxBound);
				divBound.AppendChild(btnBrowseBound);
				divBound.AppendChild(btnDeleteBound);
			}

			private void Handle_TextBoxOnInput(object sender, ControlEventHandlerArgs e)
			{
				// Copies the typed text into _string before raising the event, so listeners that
				// read the item's value see the new text.
				_string = ((TextBox)e.Ctl).StringValue;
				if (OnApplicationNameChanged != null) OnApplicationNameChanged(this, EventArgs.Empty);
			}

			private void Handle_ButtonDeleteClick(object sender, ControlEventHandlerArgs e)
			{
				if (OnDeleteClicked != null) OnDeleteClicked(this, EventArgs.Empty);
			}

			private void Handle_ButtonBrowseClick(object sender, ControlEventHandlerArgs e)
			{
				if (OnBrowseClicked != null) OnBrowseClicked(this, EventArgs.Empty);
			}

			/// <summary>
			/// Detaches the handlers and drops the controls. Removing a freshly created delegate
			/// works because delegates compare equal by target and method. The fields are only set
			/// by Bind.
			/// </summary>
			public void Clear()
			{
				_ButtonBrowse.Click -= new EventHandler<ControlEventHandlerArgs>(Handle_ButtonBrowseClick);
				_ButtonDelete.Click -= new EventHandler<ControlEventHandlerArgs>(Handle_ButtonDeleteClick);
				_TextBox.OnInput -= new EventHandler<ControlEventHandlerArgs>(Handle_TextBoxOnInput);
				_ButtonBrowse = null;
				_ButtonDelete = null;
				_TextBox = null;
			}
		}

		private DomDocument _Document;

		public ApplicationList(DomElement bound)
			: base(bound)
		{
		}

		public event EventHandler OnBrowseClicked;

		/// <summary>
		/// Stores the document for later row creation and starts from an empty list, which also
		/// resets AppList.
		/// </summary>
		protected override void HandlePostBind(DomDocument document)
		{
			base.HandlePostBind(document);
			_Document = document;
			ClearList();
		}

		/// <summary>
		/// Adds the trimmed name to AppList even when it is blank, then creates a row whose index
		/// is the current count. For example, adding "  Mail " to two rows stores "Mail" as item
		/// index 2.
		/// </summary>
		public void AddApplicationListItem(string name)
		{
			EventController.Instance.AppList.Add(name.Trim());
			DomElement itemBound = _Document.CreateElement("div");
			ApplicationListItem item = new ApplicationListItem(itemBound, name.Trim(), _items.Count);
			item.SetTypeAndName("ListItem", MakeUniqueChildName<ListItem>("ListItem"));
			item.OnBrowseClicked += new EventHandler(HandleItemOnBrowseClicked);
			item.OnDeleteClicked += new EventHandler(HandleItemOnDeleteClicked);
			item.OnApplicationNameChanged += new EventHandler(HandleItemOnApplicationNameChanged);
			item.BindControl(_Document);
			_items.Add(item);
			Bound.AppendChild(itemBound);
		}

		private void HandleItemOnApplicationNameChanged(object sender, EventArgs e)
		{
			EventController.Instance.EditedProperties = true;
			EventController.Instance.SetEnableSaveCancelState(true);
			// Recomputes AppList from all rows after any edit.
			GetApplicationList();
		}

		private void HandleItemOnDeleteClicked(object sender, EventArgs e)
		{
			ApplicationListItem item = (ApplicationListItem)sender;
			DeleteListItem(item);
		}

		public void DeleteListItem(ApplicationListItem item)
		{
			// currentItems keeps the old rows, because ClearList assigns a new list to _items
			// rather than emptying this one.
			List<ListBox.ListItem> currentItems = _items; // save current items to work with them
			bool editedProfile = true;
			//  if multiple items remove specific one
			if (currentItems.Count > 1)
			{
				EventController.Instance.AppList = new List<string>(); // Delete controller's applist to fill it with new entries
				ClearList();
				foreach (ApplicationListItem savedItem in currentItems)
				{
					if (savedItem != item) AddApplicationListItem(savedItem.StringValue.Trim());
				}
			}
			// if only one item remove entry manually, if one is already empty nothing is changed
			else
			{
				// The profile counts as edited only if AppList held exactly one non-empty name, so
				// deleting the sole empty row changes nothing.
				editedProfile = (EventController.Instance.AppList.Count == 1) && (!string.IsNullOrEmpty(EventController.Instance.AppList[0]));
				ClearList();
				// One empty row is left for input. The blank entry this adds to AppList is then
				// removed, so AppList ends empty.
				AddApplicationListItem(string.Empty);
				EventController.Instance.AppList.Clear();
			}
			// only enable save and cancel buttons if content change occurred
			if (editedProfile)
			{
				EventController.Instance.EditedProperties = true;
				EventController.Instance.SetEnableSaveCancelState(true);
			}
		}

		public void ChangeListItem(int index, string newValue)
		{
			// Indexes at or past the end are ignored. A valid change goes through SetStringValue
			// and so marks the profile edited.
			if (index >= _items.Count)
			{
				return;
			}
			((ApplicationListItem)_items[index]).SetStringValue(newValue);
		}

		private void HandleItemOnBrowseClicked(object sender, EventArgs e)
		{
			if (OnBrowseClicked != null)
			{
				OnBrowseClicked(sender, e);
			}
		}

		/// <summary>
		/// Collects trimmed, non-blank names in row order and makes them the new AppList. For rows
		/// " a ", "" and "b" the result is ["a", "b"].
		/// </summary>
		public List<string> GetApplicationList()
		{
			List<string> items = new List<string>();
			foreach (ApplicationListItem listItem in _items)
			{
				if (listItem.StringValue.Trim() != string.Empty)
				{
					items.Add(listItem.StringValue.Trim());
				}
			}
			EventController.Instance.AppList = items;
			return items;
		}

		public void ClearList()
		{
			// Resets AppList, then unhooks each row and removes its element before replacing
			// _items.
			EventController.Instance.AppList = new List<String>();
			foreach (ApplicationListItem item in _items)
			{
				item.Clear();
				Bound.RemoveChild(item.Bound);
			}
			_items = new List<ListItem>();
		}

		public ApplicationListItem GetLastListItem()
		{
			// Adds an empty row when there are none, so the last-index lookup always finds an
			// item.
			if (_items.Count == 0)
			{
				AddApplicationListItem(String.Empty);
			}
			return ((ApplicationListItem)_items[_items.Count - 1]);
		}

		public void UnregisterEvents()
		{

		}

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);
			// Runs the post-bind step right after the base bind, so _Document is set before any
			// row is added.
			HandlePostBind(document);
		}
	}
}
