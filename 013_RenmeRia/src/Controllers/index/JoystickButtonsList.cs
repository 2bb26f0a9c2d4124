/*
 * Shows, for a FREE-type device, a list of buttons built from the current profile's base-layer
 * mappings, and rebuilds it when the device, profile or action list changes. HandlePostBind
 * subscribes to the shared EventController and reads the comma-separated data-filter attribute.
 * UpdateButtonsList then clears the list and adds a ListItem for each mapping whose Type name is
 * in the filter. It appends each item to the bound element and wires its pointer events. Those
 * events are re-raised with the item's Mapping. When the filter names AutoCorners, a checkbox row
 * is added; while it is checked, every button is disabled and shows "Auto". Marking and
 * highlighting share state through FreeButtons.LastButtonClicked and _LastHightlightedButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using Localization;
using Utilities;

namespace RenmeRia.Controllers.index
{
	public class JoystickButtonsList : CustomPanel
	{
		/// <summary>
		/// These five events carry the Mapping of the ListItem whose button raised the DOM event,
		/// found by the button's element id.
		/// </summary>
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnClick;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseDown;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseUp;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseOver;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseOut;
		/// <summary>
		/// Raised after the auto-corners checkbox toggles, once every button has already been
		/// updated.
		/// </summary>
		public event EventHandler OnAutoCornersChanged;

		private DomDocument _Document;
		/// <summary>
		/// Items are kept in the order they were appended to the bound element, which is the order
		/// from GetSortedBaseLayerMappings.
		/// </summary>
		private List<FreeButtons.ListItem> _List = new List<FreeButtons.ListItem>();
		/// <summary>
		/// Matched against Mapping.Type names and the special entries LeftJoystickUpperLeft,
		/// RightJoystickUpperLeft and AutoCorners.
		/// </summary>
		private List<string> _Filter;

		/// <summary>
		/// Non-null only while the auto-corners row exists; ClearList uses it to decide whether to
		/// remove that row and _Checkbox.
		/// </summary>
		private DomElement _ListItemElement;
		private Checkbox _Checkbox;

		/// <summary>
		/// Button that currently carries the "hover" class, so its class can be restored on the
		/// next highlight.
		/// </summary>
		private HtmlControls.Button _LastHightlightedButton;

		public JoystickButtonsList(DomElement bound) : base(bound) { }

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);
			// _Document and _Filter are only set here, so UpdateButtonsList must not run before
			// Bind.
			HandlePostBind(document);
		}

		public Checkbox AutoCornersCheckBox
		{
			get { return _Checkbox; }
		}

		protected override void HandlePostBind(DomDocument document)
		{
			_Document = document;
			EventController.Instance.DeviceChanged += HandleDeviceChanged;
			EventController.Instance.ProfileChanged += HandleProfileChanged;
			EventController.Instance.ActionNameChanged += HandleActionNameChanged;
			EventController.Instance.ActionListChanged += HandleActionListChanged;
			EventController.Instance.OnCloseMacroEditor += HandleOnCloseMacroEditor;
			EventController.Instance.OnHightlightedHotspot += HandleOnHightlightedHotspot;
			EventController.Instance.OnMarkedHotspot += HandleOnMarkedHotspot;
			var filter = bound.GetAttribute("data-filter");
			// Empty pieces are dropped but entries are not trimmed, so "A,,B" gives A and B while
			// "A, B" gives A and " B".
			string[] filterSplit = filter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			_Filter = new List<string>(filterSplit);
		}

		void HandleActionListChanged(object sender, ActionChangedEventArgs e)
		{
			// The profile passed on is the controller's current one, not anything taken from the
			// event arguments.
			if(EventController.Instance.Profile != null
				&& EventController.Instance.Device.ID != Guid.Empty
				&& EventController.Instance.Device.DeviceType == DeviceType.FREE)
			{
				UpdateButtonsList(EventController.Instance.Profile);
			}
		}

		void HandleOnMarkedHotspot(object sender, HotSpotMappingEventArgs e)
		{
			MarkButton(e.MappingID);
		}

		void HandleOnHightlightedHotspot(object sender, HotSpotMappingEventArgs e)
		{
			HightlightButton(e.MappingID);
		}

		void HandleOnCloseMacroEditor(object sender, EventArgs e)
		{
			FreeButtons.LastButtonClicked = null;
		}

		void HandleActionNameChanged(object sender, ActionChangedEventArgs e)
		{
			if(EventController.Instance.Device.DeviceType != DeviceType.FREE)
				return;

			// Every item whose mapping uses the renamed action is updated, so one action shared by
			// several buttons renames them all.
			var faItems = _List.FindAll(faItem => faItem.Mapping.Action.ID == e.Item.ID);

			foreach(var faItem in faItems)
			{
				faItem.Button.Value = e.Item.Name;
			}
		}

		void HandleOnCheckedChanged(object sender, EventArgs e)
		{
			Checkbox cb = sender as Checkbox;
			if(cb != null)
			{
				foreach(FreeButtons.ListItem faItem in _List)
				{
					// Checked disables each button and shows "Auto"; unchecked re-enables it and
					// restores the action name cut to 13 characters.
					faItem.Button.IsEnabled = !cb.IsChecked;
					faItem.Button.Value = cb.IsChecked ? "Auto" : faItem.Mapping.Action.Name.TrimEndAndAddEllipsisIfTooLong(13);
				}

				if(OnAutoCornersChanged != null)
					OnAutoCornersChanged(sender, e);
			}
		}

		void HandleProfileChanged(object sender, ProfileChangedEventArgs e)
		{
			// A null profile leaves the list as it is; otherwise the marked button is reset even
			// when the device is not FREE.
			if(e.Item == null) return;
			FreeButtons.LastButtonClicked = null;

			if(EventController.Instance.Device.DeviceType != DeviceType.FREE)
				return;

			UpdateButtonsList(e.Item);
		}

		void HandleDeviceChanged(object sender, DeviceChangedEventArgs e)
		{
			DeviceInfoStruct deviceInfo = e.Item;
			// A device with an empty ID is ignored entirely, including the reset of the marked
			// button.
			if(deviceInfo.ID == Guid.Empty)
				return;
			
			FreeButtons.LastButtonClicked = null;

			if(e.Item.DeviceType != DeviceType.FREE)
				return;

			UpdateButtonsList(EventController.Instance.Profile);
		}

		public void UpdateButtonsList(MasterProfile masterProfile)
		{
			// Clearing comes first, so a null profile leaves an empty list.
			ClearList();

			if(masterProfile == null)
				return;

			// autoCorners stays null unless the filter names a joystick's upper-left corner. It is
			// read from the controller's current profile settings, not from masterProfile, and the
			// left joystick wins if both are listed.
			bool? autoCorners = null;
			FREESettings mySettings = EventController.Instance.Profile.Profile.Settings as FREESettings;
			if(_Filter.Contains("LeftJoystickUpperLeft"))
				autoCorners = mySettings.LeftJoystickAutoCorners;
			else if(_Filter.Contains("RightJoystickUpperLeft")) autoCorners = mySettings.RightJoystickAutoCorners;

			foreach(Mapping mappingTmp in GetSortedBaseLayerMappings(masterProfile))
			{
				// With filter "LeftJoystickUpperLeft,AutoCorners", only mappings of type
				// LeftJoystickUpperLeft become buttons, followed by the checkbox row.
				if(_Filter.Contains(mappingTmp.Type.ToString()))
				{
					Mapping mapping = mappingTmp;
					FreeButtons.ListItem li = new FreeButtons.ListItem(_Document, mapping);

					li.Button.Click += HandleClick;
					li.Button.MouseDown += HandleMouseDown;
					li.Button.MouseUp += HandleMouseUp;
					li.Button.MouseOver += HandleMouseOver;
					li.Button.MouseOut += HandleMouseOut;

					_List.Add(li);

					bound.AppendChild(li.li);

					// Without an autoCorners value, buttons keep the text and state that ListItem
					// gave them.
					if(autoCorners.HasValue)
					{
						li.Button.IsEnabled = !autoCorners.Value;
						li.Button.Value = autoCorners.Value ? "Auto": li.Mapping.Action.Name.TrimEndAndAddEllipsisIfTooLong(13);
					}
				}
			}

			if(_Filter.Contains("AutoCorners"))
			{
				DomText text = _Document.CreateTextNode(new LString("{cd1f52f6-5fbd-4d72-ae67-6b727d35f16f}", "Automatic Corners").Translated);

				DomElement checkBoxElement = CreateAutoCornersCheckBoxElement(_Document);
				_ListItemElement = CreateListElementForAutoCornersTextAndCheckbox(text, checkBoxElement);
				bound.AppendChild(_ListItemElement);
				// The checkbox starts in the state of the profile's auto-corners setting.
				_Checkbox = CreateAutoCornersCheckBox(checkBoxElement, autoCorners.Value);
			}
		}

		private DomElement CreateListElementForAutoCornersTextAndCheckbox(DomText textNode, DomElement checkBoxElement)
		{
			DomElement li = _Document.CreateElement("li");
			li.SetAttribute("class", "autoCornersListItem");
			li.AppendChild(textNode);
			li.AppendChild(checkBoxElement);
			return li;
		}

		private DomElement CreateAutoCornersCheckBoxElement(DomDocument document)
		{
			DomElement checkBoxElement = _Document.CreateElement("input");
			checkBoxElement.SetAttribute("type", "checkbox");
			checkBoxElement.SetAttribute("name", "AutoCorners");
			return checkBoxElement;
		}

		private Checkbox CreateAutoCornersCheckBox(DomElement checkBoxElement, bool useAutoCorners)
		{
			// Wraps the raw input element as a control, binds it to the document and hooks it to
			// the handler that updates every button.
			Checkbox checkBox = new Checkbox(checkBoxElement);
			checkBox.SetTypeAndName("Checkbox", "cbAutoCorners");
			checkBox.BindControl(_Document);
			checkBox.OnCheckedChanged += HandleOnCheckedChanged;
			checkBox.IsChecked = useAutoCorners;
			return checkBox;
		}

		private void HandleMouseOut(object sender, ControlEventHandlerArgs e)
		{
			RenmeRia.HtmlControls.Button btn = e.Ctl as RenmeRia.HtmlControls.Button;
			// Events from controls other than buttons are ignored.
			if(btn == null)
				return;

			if(OnMouseOut != null)
			{
				FreeButtons.ListItem li = FindItem(btn.Id);
				// An id with no matching item raises nothing.
				if(li != null)
					OnMouseOut(this, new FreeButtons.FreeButtonsEventArgs(li.Mapping));
			}
		}

		private void HandleMouseOver(object sender, ControlEventHandlerArgs e)
		{
			RenmeRia.HtmlControls.Button btn = e.Ctl as RenmeRia.HtmlControls.Button;
			if(btn == null)
				return;

			if(OnMouseOver != null)
			{
				FreeButtons.ListItem li = FindItem(btn.Id);
				OnMouseOver(this, new FreeButtons.FreeButtonsEventArgs(li.Mapping));
			}
		}

		private void HandleClick(object sender, ControlEventHandlerArgs e)
		{
			RenmeRia.HtmlControls.Button btn = e.Ctl as RenmeRia.HtmlControls.Button;
			if(btn == null)
				return;

			// The marked button is set before listeners run, so OnClick handlers already see it as
			// LastButtonClicked.
			FreeButtons.LastButtonClicked = btn;

			if(OnClick != null)
			{
				FreeButtons.ListItem li = FindItem(btn.Id);
				OnClick(this, new FreeButtons.FreeButtonsEventArgs(li.Mapping));
			}
		}

		private void HandleMouseDown(object sender, ControlEventHandlerArgs e)
		{
			RenmeRia.HtmlControls.Button btn = e.Ctl as RenmeRia.HtmlControls.Button;
			if(btn == null)
				return;

			if(OnMouseDown != null)
			{
				FreeButtons.ListItem li = FindItem(btn.Id);
				OnMouseDown(this, new FreeButtons.FreeButtonsEventArgs(li.Mapping));
			}
		}

		private void HandleMouseUp(object sender, ControlEventHandlerArgs e)
		{
			RenmeRia.HtmlControls.Button btn = e.Ctl as RenmeRia.HtmlControls.Button;
			if(btn == null)
				return;

			if(OnMouseUp != null)
			{
				FreeButtons.ListItem li = FindItem(btn.Id);
				OnMouseUp(this, new FreeButtons.FreeButtonsEventArgs(li.Mapping));
			}
		}

		private FreeButtons.ListItem FindItem(string buttonId)
		{
			FreeButtons.ListItem item = _List.Find(delegate(FreeButtons.ListItem fItem)
			{
				return fItem.Button.Id.Equals(buttonId);
			});
			return item;
		}

		public FreeButtons.ListItem FindItemByMappingId(Guid id)
		{
			// Returns null when no item in this list has that mapping ID.
			return _List.FirstOrDefault(x => x.Mapping.ID == id);
		}

		void MarkButton(Guid mappingId)
		{
			FreeButtons.ListItem item = FindItemByMappingId(mappingId);
			// A mapping ID not found here leaves LastButtonClicked unchanged; only Guid.Empty
			// clears it.
			if(item != null)
			{
				FreeButtons.LastButtonClicked = item.Button;
			}
			else if(mappingId == Guid.Empty)
			{
				FreeButtons.LastButtonClicked = null;
			}
		}

		void HightlightButton(Guid mappingId)
		{
			FreeButtons.ListItem item = FindItemByMappingId(mappingId);
			
			// The previous highlight is restored first. If A is marked and B was hovered,
			// highlighting C sets B's class to "" and C's to "hover"; re-highlighting A gives it
			// "hover", then moving away returns it to "active".
			if(_LastHightlightedButton != null)
			{
				if(FreeButtons.LastButtonClicked != null && _LastHightlightedButton.Id == FreeButtons.LastButtonClicked.Id)
				{
					_LastHightlightedButton.SetAttribute("class", "active");
				}
				else
				{
					_LastHightlightedButton.SetAttribute("class", "");
				}
			}

			if(item != null)
			{
				// Setting class replaces the whole class attribute rather than adding to it.
				item.Button.SetAttribute("class", "hover");
				_LastHightlightedButton = item.Button;
			}
			else
			{
				_LastHightlightedButton = null;
			}
		}

		private void ClearList()
		{
			while(_List.Count > 0)
			{
				FreeButtons.ListItem li = _List[0];
				// Button and label are detached from their li before the li itself is removed from
				// the bound element.
				li.li.RemoveChild(li.Button.Bound);
				li.li.RemoveChild(li.Label.Bound);
				bound.RemoveChild(li.li);
				_List.RemoveAt(0);
				li = null;
			}

			if(_ListItemElement != null)
			{
				_ListItemElement.RemoveChild(_Checkbox.Bound);
				bound.RemoveChild(_ListItemElement);

				// References are dropped so the next build creates a new row and checkbox.
				_Checkbox = null;
				_ListItemElement = null;
			}
		}
	}
}
