/*
 * Shows one labelled button for each button-type mapping of the current profile's base layer,
 * inside a ul appended to the bound element. Bind runs the base binding and then HandlePostBind,
 * which creates the list and subscribes to the shared EventController, so device, profile and
 * action-list changes rebuild the buttons. Button clicks and pointer events are mapped back to
 * their Mapping and re-raised. A static last-clicked button carries the active class, while
 * hotspot highlights move a hover class between buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreRia.BLManager.Entities;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using Utilities;
using Entities = IxreRia.BLManager.Entities;
using BLModule = IxreRia.BLManager;

namespace RenmeRia.Controllers.index
{
	public class FreeButtons : CustomPanel
	{
		public class FreeButtonsEventArgs : EventArgs
		{
			private Mapping _Item;

			public FreeButtonsEventArgs (Mapping mapping)
			{
				_Item = mapping;
			}

			public Mapping Item
			{
				get { return _Item; }
			}
		}

		private DomDocument _Document;
		private List<ListItem> _List;
		private DomElement _ul;

		/// <summary>
		/// Static, so every FreeButtons instance shares one clicked button; setting it anywhere
		/// clears the previous button's class.
		/// </summary>
		private static Button _LastButtonClicked;

		public FreeButtons (DomElement bound) : base(bound)
		{

		}

		public event EventHandler<FreeButtonsEventArgs> OnClick;
		public event EventHandler<FreeButtonsEventArgs> OnMouseDown;
		public event EventHandler<FreeButtonsEventArgs> OnMouseUp;
		public event EventHandler<FreeButtonsEventArgs> OnMouseOver;
		public event EventHandler<FreeButtonsEventArgs> OnMouseOut;

		protected override void HandlePostBind (DomDocument document)
		{
			_Document = document;
			_List = new List<ListItem>();

			_ul = document.CreateElement("ul");
			_ul.SetAttribute("class", "freeButtonsList");
			bound.AppendChild(_ul);

			// These subscriptions go to a singleton and are added again on every HandlePostBind
			// call.
			EventController.Instance.DeviceChanged += HandleDeviceChanged;
			EventController.Instance.ProfileChanged += HandleProfileChanged;
			EventController.Instance.ActionNameChanged += HandleActionNameChanged;
			EventController.Instance.OnCloseMacroEditor += HandleOnCloseMacroEditor;
			EventController.Instance.OnHightlightedHotspot += HandleOnHightlightedHotspot;
			EventController.Instance.OnMarkedHotspot += HandleOnMarkedHotspot;
			EventController.Instance.ActionListChanged += HandleActionListChanged;
		}

		/// <summary>
		/// Rebuilds only when a profile and a non-empty device exist, the device is ISS, and the
		/// changed action backs one of the shown buttons.
		/// </summary>
		void HandleActionListChanged (object sender, ActionChangedEventArgs e)
		{
			if (EventController.Instance.Profile == null)
				return;
			if (EventController.Instance.Device.ID == Guid.Empty)
				return;
			if (EventController.Instance.Device.DeviceType != DeviceType.ISS || e.Item == null)
				return;

			var listItem = _List.Find(button => button.Mapping.Action.ID == e.Item.ID);
			if (listItem != null)
				UpdateButtonsList(EventController.Instance.Profile);
		}

		void HandleOnMarkedHotspot(object sender, HotSpotMappingEventArgs e)
		{
			MarkButton(e.MappingID);
		}

		void HandleOnHightlightedHotspot (object sender, HotSpotMappingEventArgs e)
		{
			HightlightButton(e.MappingID);
		}

		void HandleOnCloseMacroEditor (object sender, EventArgs e)
		{
			LastButtonClicked = null;
		}

		void HandleActionNameChanged (object sender, ActionChangedEventArgs e)
		{
			// Renames every button bound to the action, using the full name without the
			// 13-character trimming that ListItem applies.
			if (EventController.Instance.Device.DeviceType != DeviceType.ISS)
				return;

			var items = _List.FindAll(listItem => listItem.Mapping.Action.ID == e.Item.ID);
			foreach (var item in items)
			{
				item.Button.Value = e.Item.Name;
			}
		}

		void HandleProfileChanged (object sender, ProfileChangedEventArgs e)
		{
			// A null profile leaves the current buttons in place.
			if (e.Item == null)
				return;

			LastButtonClicked = null;
			UpdateButtonsList(e.Item);
		}

		void HandleDeviceChanged (object sender, DeviceChangedEventArgs e)
		{
			var device = e.Item;
			// An empty device id is ignored, leaving both the list and the clicked mark as they
			// are.
			if (device.ID == Guid.Empty)
				return;

			LastButtonClicked = null;
			UpdateButtonsList(EventController.Instance.Profile);
		}

		public void UpdateButtonsList (MasterProfile mp)
		{
			// Clearing first means a null profile ends with an empty list.
			ClearList();
			if (mp == null)
				return;

			var baseProfileMappings = GetSortedBaseLayerMappings(mp);

			// When the profile is left-handed and allows it, each button mapping is swapped for
			// its mirrored mapping, falling back to the original when GetMirroredMapping gives
			// null.
			bool handednessSwitched = mp.Profile.IsLeftHanded && mp.Profile.IfCanBeLeftHanded;
			foreach (var mapping in baseProfileMappings)
			{
				// Only Button hotspots get an entry; other mapping types are skipped.
				if (mapping.Type == HotspotTypeEnum.Button)
				{
					Mapping mapped = null;
					if (handednessSwitched)
					{
						mapped = mp.Profile.GetMirroredMapping(mapping.ID);
						if (mapped == null)
						{
							mapped = mapping;
						}
					}
					else
					{
						mapped = mapping;
					}
					var item = new ListItem(_Document, mapped);
					// Each new button routes its events to this instance's handlers, which map
					// them back to the item's Mapping.
					item.Button.Click += HandleClick;
					item.Button.MouseDown += HandleMouseDown;
					item.Button.MouseUp += HandleMouseUp;
					item.Button.MouseOver += HandleMouseOver;
					item.Button.MouseOut += HandleMouseOut;
					_List.Add(item);
					_ul.AppendChild(item.li);
				}

			}
		}

		void HandleMouseOut (object sender, ControlEventHandlerArgs e)
		{
			var button = e.Ctl as Button;
			if (button == null)
				return;
			if (OnMouseOut == null)
				return;
			var listItem = FindListItemByButtonId(button.Id);
			if (listItem != null)
				OnMouseOut(this, new FreeButtonsEventArgs(listItem.Mapping));
		}

		void HandleMouseOver (object sender, ControlEventHandlerArgs e)
		{
			var button = e.Ctl as Button;
			if (button == null)
				return;
			if (OnMouseOver == null)
				return;

			// The button is looked up by its Id in the current list to recover its Mapping;
			// subscribers receive this FreeButtons as the sender.
			var listItem = FindListItemByButtonId(button.Id);

			OnMouseOver(this, new FreeButtonsEventArgs(listItem.Mapping));
		}

		void HandleMouseDown (object sender, ControlEventHandlerArgs e)
		{
			var button = e.Ctl as Button;
			if (button == null)
				return;

			if (OnMouseDown == null)
				return;

			var listItem = FindListItemByButtonId(button.Id);
			OnMouseDown(this, new FreeButtonsEventArgs(listItem.Mapping));
		}

		void HandleMouseUp (object sender, ControlEventHandlerArgs e)
		{
			var button = e.Ctl as Button;
			if (button == null)
				return;

			if (OnMouseUp == null)
				return;

			var listItem = FindListItemByButtonId(button.Id);
			OnMouseUp(this, new FreeButtonsEventArgs(listItem.Mapping));
		}

		/// <summary>
		/// Setting removes the class attribute from the previous button and gives the new one the
		/// active class, while null only clears. Setting the same button again removes and re-adds
		/// active.
		/// </summary>
		public static Button LastButtonClicked
		{
			get { return _LastButtonClicked; }
			set
			{
				if (_LastButtonClicked != null)
					_LastButtonClicked.Bound.RemoveAttribute("class");

				_LastButtonClicked = value;
				if (_LastButtonClicked != null)
					_LastButtonClicked.Bound.SetAttribute("class", "active");
			}
		}

		void HandleClick (object sender, ControlEventHandlerArgs e)
		{
			var button = e.Ctl as Button;
			if (button == null)
				return;

			// The button is marked before the subscriber check, so the active class moves even
			// when there is no OnClick handler.
			LastButtonClicked = button;
			if (OnClick == null)
				return;
			var listItem = FindListItemByButtonId(button.Id);
			OnClick(this, new FreeButtonsEventArgs(listItem.Mapping));
		}

		private ListItem FindListItemByButtonId (string buttonId)
		{
			var listItem = _List.Find(item => item.Button.Id.Equals(buttonId));
			return listItem;
		}

		public ListItem FindItemByMappingId (Guid id)
		{
			// Null when no shown item carries that mapping.
			return _List.FirstOrDefault(x => x.Mapping.ID == id);
		}

		void MarkButton (Guid mappingId)
		{
			// A known mapping marks its button, and Guid.Empty clears the mark. Any other unknown
			// id leaves the current mark unchanged.
			var listItem = FindItemByMappingId(mappingId);
			if (listItem != null)
				LastButtonClicked = listItem.Button;
			else
				if (mappingId == Guid.Empty)
					LastButtonClicked = null;
		}

		/// <summary>
		/// Instance field, unlike the static clicked button; holds the button that currently
		/// carries hover.
		/// </summary>
		private Button _LastHightlightedButton = null;

		void HightlightButton (Guid mappingId)
		{
			var listItem = FindItemByMappingId(mappingId);
			// Restores the previous hover target first: back to active if it is the clicked
			// button, otherwise empty. For example, with A clicked, hovering B then C sets B empty
			// and C to hover. Moving to an unknown id then empties C and forgets it.
			if (_LastHightlightedButton != null)
			{
				if (LastButtonClicked != null && _LastHightlightedButton.Id == LastButtonClicked.Id)
				{
					_LastHightlightedButton.SetAttribute("class", "active");
				} else
				{
					_LastHightlightedButton.SetAttribute("class", "");
				}
			}
			if (listItem != null)
			{
				listItem.Button.SetAttribute("class", "hover");
				_LastHightlightedButton = listItem.Button;
			} else
			{
				_LastHightlightedButton = null;
			}
		}

		private void ClearList ()
		{
			// Always removes the first item, detaching its button and label from the li and the li
			// from the ul, until the list is empty.
			while (_List.Count > 0)
			{
				var listItem = _List[0];

				listItem.li.RemoveChild(listItem.Button.Bound);
				listItem.li.RemoveChild(listItem.Label.Bound);
				_ul.RemoveChild(listItem.li);

				_List.RemoveAt(0);
				listItem = null;
			}
		}

		public class ListItem
		{
			private Label _Label;
			private Button _Button;
			private DomElement _li;

			private Mapping _Mapping;

			public ListItem(DomDocument document, Mapping mapping)
			{
				_Mapping = mapping;
				// The label defaults to a localized Button string and is replaced by the hotspot
				// name only when the mapping's parent is a Profile.
				string name = new Localization.LString("{ea5958a3-60e0-4133-84d8-e649165de07e}", "Button").Translated;
				if (mapping.Parent is Profile)
				{
					Profile p = (Profile)mapping.Parent;
					name = p.Device.DevicePicture.Hotspots[mapping.HotspotID].Name;
				}
				string value = mapping.Action.Name.TrimEndAndAddEllipsisIfTooLong(13);

				_li = document.CreateElement("li");

				DomElement label = document.CreateElement("label");
				_li.AppendChild(label);
				DomText text = document.CreateTextNode(name);
				label.AppendChild(text);

				DomElement input = document.CreateElement("input");
				input.SetAttribute("type", "button");
				input.SetAttribute("value", value);
				_li.AppendChild(input);

				_Label = new Label(label);
				// Fresh GUID names keep the controls of different items from sharing a name.
				_Label.SetTypeAndName("Label", Guid.NewGuid().ToString());
				_Label.BindControl(document);
				_Button = new Button(input);
				_Button.SetTypeAndName("Button", Guid.NewGuid().ToString());
				_Button.BindControl(document);
			}

			public DomElement li
			{
				get
				{
					return _li;
				}
			}

			public Label Label
			{
				get
				{
					return _Label;
				}
			}

			public Button Button
			{
				get
				{
					return _Button;
				}
			}

			public Mapping Mapping
			{
				get
				{
					return _Mapping;
				}
			}
		}

		protected override void Bind (DomDocument document)
		{
			base.Bind(document);

			// HandlePostBind runs after the base binding, so each Bind creates the ul and
			// subscribes to the events.
			HandlePostBind(document);
		}
	}
}
