/*
 * Shows one labelled HTML button per Mapping and turns their clicks, presses and releases into
 * events that carry that Mapping. Bind adds the required action label and then subscribes to
 * EventController hotspot events; UnregisterEvents removes those subscriptions. Marking and
 * highlighting work by swapping each button's CSS class. _LastMarkedButton and
 * _LastHightlightedButton remember which buttons must be restored. AddButtonItem needs the
 * document stored during Bind.
 */
using System;
using System.Collections.Generic;
using MonoMac.WebKit;
using MonoMac.Foundation;
using RenmeRia.HtmlControls;
using Localization;
using System.Runtime.InteropServices;
using IxreRia.BLManager.Entities;
using Utilities;

namespace RenmeRia.Controllers.index
{
	public class ButtonsList : CustomPanel, IEventsUser
	{
		/// <summary>
		/// Groups a button, its Mapping and the label shown beside it, so handlers can get from a
		/// button's Id back to its mapping.
		/// </summary>
		public class ButtonsListItem
		{
			/// <summary>
			/// AddButtonItem and Mappings trim the button text to this limit.
			/// </summary>
			public const int MaxTextLength = 13;
			private Mapping _Mapping;
			private HtmlControls.Button _Button;
			private HtmlControls.Label _Label;

			public ButtonsListItem(HtmlControls.Button button, Mapping mapping, HtmlControls.Label label)
			{
				this._Button = button;
				this._Mapping = mapping;
				this._Label = label;
			}

			public Mapping Mapping
			{
				get { return _Mapping; }
			}

			public HtmlControls.Button Button
			{
				get { return _Button; }
			}

			public HtmlControls.Label Label
			{
				get { return _Label; }
			}
		}

		/// <summary>
		/// Carries the Mapping of the button that raised the event.
		/// </summary>
		public class ButtonsListEventArgs : EventArgs
		{
			private Mapping _Item;

			public ButtonsListEventArgs(Mapping mapping)
			{
				this._Item = mapping;
			}

			public Mapping Item
			{
				get { return _Item; }
			}
		}

		private List<ButtonsListItem> _Buttons = new List<ButtonsListItem>();
		private DomDocument _Document;
		private Button _LastMarkedButton = null;
		private Button _LastHightlightedButton = null;
		private Label actionLabel;

		public ButtonsList(DomElement bound) : base(bound)
		{
		}
		public event EventHandler<ButtonsListEventArgs> OnButtonClick;
		public event EventHandler<ButtonsListEventArgs> OnButtonDown;
		public event EventHandler<ButtonsListEventArgs> OnButtonUp;

		/// <summary>
		/// Returns the item whose button Id matches, or null when none does.
		/// </summary>
		private ButtonsListItem FindButtonListItem(string buttonID)
		{
			ButtonsListItem buttonItem = _Buttons.Find(delegate(ButtonsListItem obj)
						  {
							  return obj.Button.Id == buttonID;
						  });
			ButtonsListItem item = null;
			if (buttonItem != null)
			{
				item = buttonItem;
			}
			return item;
		}

		private ButtonsListItem FindButtonListItemByMapping(Guid id)
		{
			ButtonsListItem buttonItem = _Buttons.Find(delegate(ButtonsListItem obj)
						  {
							  return obj.Mapping.ID == id;
						  });
			return buttonItem;
		}

		/// <summary>
		/// Returns the previously marked button to the plain class, then marks the button for the
		/// given mapping. If no button matches, Guid.Empty forgets the remembered button, while any
		/// other id leaves it as it was.
		/// </summary>
		private void MarkButton(Guid mappingId)
		{
			ButtonsList.ButtonsListItem itemToMark = FindButtonListItemByMapping(mappingId);
			if (_LastMarkedButton != null)
			{
				_LastMarkedButton.SetAttribute("class", "button mapping-button");
			}

			if (itemToMark != null)
			{

				itemToMark.Button.SetAttribute("class", "button-marked mapping-button");
				_LastMarkedButton = itemToMark.Button;
			}
			else if (mappingId == Guid.Empty)
				_LastMarkedButton = null;
		}

		/// <summary>
		/// Restores the previously highlighted button first. It goes back to the marked class if it
		/// is also the marked button (compared by Id), otherwise to the plain class. The new button
		/// is then highlighted, or the reference is cleared. For example, with btn2 marked and
		/// highlighted, highlighting btn3 returns btn2 to "button-marked mapping-button".
		/// </summary>
		private void HightlightButton(Guid mappingId)
		{
			ButtonsList.ButtonsListItem itemToMark = FindButtonListItemByMapping(mappingId);
			if (_LastHightlightedButton != null)
			{
				if (_LastMarkedButton != null && _LastHightlightedButton.Id == _LastMarkedButton.Id)
				{
					_LastHightlightedButton.SetAttribute("class", "button-marked mapping-button");
				}
				else
				{
					_LastHightlightedButton.SetAttribute("class", "button mapping-button");
				}
			}
			if (itemToMark != null)
			{
				itemToMark.Button.SetAttribute("class", "button-highlighted mapping-button");
				_LastHightlightedButton = itemToMark.Button;
			}
			else
			{
				_LastHightlightedButton = null;
			}
		}


		void HandleClickButton(object sender, ControlEventHandlerArgs e)
		{
			// The lookup runs only when there is a subscriber; the press and release handlers
			// follow the same pattern.
			if (OnButtonClick != null)
			{
				ButtonsListItem item = FindButtonListItem(e.Ctl.Id);
				OnButtonClick(sender, new ButtonsListEventArgs(item.Mapping));
			}
		}

		void HandleMouseDownButton(object sender, ControlEventHandlerArgs e)
		{
			if (OnButtonDown != null)
			{
				ButtonsListItem item = FindButtonListItem(e.Ctl.Id);
				OnButtonDown(sender, new ButtonsListEventArgs(item.Mapping));
			}
		}

		void HandleMouseUpButton(object sender, ControlEventHandlerArgs e)
		{
			if (OnButtonUp != null)
			{
				ButtonsListItem item = FindButtonListItem(e.Ctl.Id);
				OnButtonUp(sender, new ButtonsListEventArgs(item.Mapping));
			}
		}

		protected override void HandlePostBind(DomDocument document)
		{
			// Keeps the document for AddButtonItem. The three EventController subscriptions stay
			// in place until UnregisterEvents runs.
			_Document = document;
			EventController.Instance.OnCloseMacroEditor += new EventHandler(HandleEventControllerInstanceOnCloseMacroEditor);
			EventController.Instance.OnMarkedHotspot += new EventHandler<HotSpotMappingEventArgs>(HandleOnMarkedHotspot);
			EventController.Instance.OnHightlightedHotspot += new EventHandler<HotSpotMappingEventArgs>(HandleOnHightlightedHotspot);
		}

		void HandleOnHightlightedHotspot(object sender, HotSpotMappingEventArgs e)
		{
			HightlightButton(e.MappingID);
		}

		void HandleOnMarkedHotspot(object sender, HotSpotMappingEventArgs e)
		{
			MarkButton(e.MappingID);
		}

		void HandleEventControllerInstanceOnCloseMacroEditor(object sender, EventArgs e)
		{
			// Closing the macro editor sets the marked button's class to plain "button" and
			// forgets it.
			if (_LastMarkedButton != null)
			{
				_LastMarkedButton.SetAttribute("class", "button");
				_LastMarkedButton = null;
			}
		}

		public ButtonsList.ButtonsListItem AddButtonItem(Mapping mapping)
		{
			// The caption defaults to a translated "Button" and is replaced by a hotspot name when
			// the mapping belongs to a Profile.
			string buttonName = new LString("{ea5958a3-60e0-4133-84d8-e649165de07e}", "Button").Translated;
			if (mapping.Parent is IxreRia.BLManager.Entities.Profile)
			{
				//With left handed mappings we need to use the mirrored mapping to load the correct default name
				bool useMirroredMapping = EventController.Instance.Profile.Profile.IsLeftHanded
										  && EventController.Instance.Profile.Profile.IfCanBeLeftHanded;
				Mapping mirroredMapping = mapping;
				if (useMirroredMapping)
				{
					mirroredMapping = EventController.Instance.Profile.Profile.GetMirroredMapping(mapping.ID);
				}
				// When no mirrored mapping is returned, the caption comes from the original
				// mapping's hotspot.
				if (mirroredMapping == null)
				{
					mirroredMapping = mapping;
				}
				buttonName = ((IxreRia.BLManager.Entities.Profile)mirroredMapping.Parent).Device.DevicePicture.Hotspots[mirroredMapping.HotspotID].Name;
			}

			DomElement labelBound = _Document.CreateElement("div");
			labelBound.AppendChild(_Document.CreateTextNode(buttonName));
			labelBound.SetAttribute("class", "buttonLabel");
			Label label = new Label(labelBound);
			// Names use the count before the add, so the first pair becomes "ButtonLabel0" and
			// "btn0".
			label.SetTypeAndName("Label", "ButtonLabel" + _Buttons.Count);
			label.BindControl(_Document);

			DomElement bound = _Document.CreateElement("input");
			bound.SetAttribute("class", "button mapping-button");
			bound.SetAttribute("type", "button");
			// The action name is cut to MaxTextLength, and the mapping id goes into a data
			// attribute on the element.
			bound.SetAttribute("value", mapping.Action.Name.TrimEndAndAddEllipsisIfTooLong(ButtonsListItem.MaxTextLength));
			bound.SetAttribute(DataIdString, mapping.ID.ToString());
			HtmlControls.Button button = new HtmlControls.Button(bound);
			button.SetTypeAndName("Button", "btn" + _Buttons.Count);
			button.BindControl(_Document);
			ButtonsList.ButtonsListItem item = new ButtonsListItem(button, mapping, label);
			_Buttons.Add(item);
			// The local variable bound is the new input, so this.bound is needed to reach the
			// panel's own element. The label is appended first, so it appears before its button.
			this.bound.AppendChild(labelBound);
			this.bound.AppendChild(bound);
			button.Click += new EventHandler<ControlEventHandlerArgs>(HandleClickButton);
			button.MouseDown += new EventHandler<ControlEventHandlerArgs>(HandleMouseDownButton);
			button.MouseUp += new EventHandler<ControlEventHandlerArgs>(HandleMouseUpButton);
			return item;
		}

		public void ClearList()
		{
			// Always takes the first entry, so the index stays valid while the list shrinks. Each
			// pass unhooks the click handler and removes both the button element and the label
			// element.
			while (_Buttons.Count > 0)
			{
				ButtonsListItem buttonItem = _Buttons[0];
				buttonItem.Button.Click -= new EventHandler<ControlEventHandlerArgs>(HandleClickButton);
				this.bound.RemoveChild(buttonItem.Button.Bound);
				this.bound.RemoveChild(buttonItem.Label.Bound);
				_Buttons.RemoveAt(0);
				buttonItem = null;
			}
		}

		public void UnregisterEvents()
		{
			EventController.Instance.OnCloseMacroEditor -= new EventHandler(HandleEventControllerInstanceOnCloseMacroEditor);
			EventController.Instance.OnMarkedHotspot -= new EventHandler<HotSpotMappingEventArgs>(HandleOnMarkedHotspot);
			EventController.Instance.OnHightlightedHotspot -= new EventHandler<HotSpotMappingEventArgs>(HandleOnHightlightedHotspot);
		}

		protected override void Bind(DomDocument document)
		{
			// Adds the required action label, then runs the post-bind step that stores the
			// document and subscribes to EventController.
			base.Bind(document);
			actionLabel = AddRequiredField<Label>(document, bound, "Label", "actionLabel");
			HandlePostBind(document);
		}
	}
}
