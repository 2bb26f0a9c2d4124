/*
 * Drives the mappings panel of the index page. It binds child controls from the DOM, subscribes to
 * events on the EventController singleton, and rebuilds the button list and device picture
 * whenever the profile, device, action list or in-game mode changes. Clicks on list buttons, free
 * buttons or device hotspots all end in MappingClicked, which pushes the chosen mapping and action
 * into EventController and opens the macro editor. Mouse down/up pairs go to the shared DragDrop
 * helper instead. Panel height is shrunk through jQuery scripts while the mapping editor is open
 * and restored when it closes. Bind must run before any handler, because it fills the control
 * fields that HandlePostBind wires up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.WebKit;
using MonoMac.Foundation;
using RenmeRia.HtmlControls;
using BoneSoft.CSS;

using IxreRia;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using DriverCommunication;
using Utilities;

namespace RenmeRia.Controllers.index
{
	/// <summary>
	/// Subscribes to the EventController singleton in HandlePostBind. The singleton's events hold
	/// references to this panel until UnregisterEvents removes them.
	/// </summary>
	public class Mappings : CustomPanel, IEventsUser
	{
		/// <summary>
		/// True while the panel's height is forced smaller for an open mapping editor. It makes the
		/// open handler shrink only once, and it tells the close and window-resize handlers that an
		/// inline height is in effect.
		/// </summary>
		private bool resized = false;

		private DeviceVisual deviceVisual;
		private LeftHandedControl leftHandedControl;
		private InGameModeControl inGameModeControl;
		private ButtonsList buttons;
		/// <summary>
		/// Bind may leave these two null when the markup lacks them, and HandlePostBind wires them
		/// only when they are present.
		/// </summary>
		private KMModeContainer kmModeContainer;
		private FreeButtonsList freeButtonsList;

		/// <summary>
		/// List items built by the last UpdateButtonsList pass. They are kept so ClearButtons can
		/// detach their mouse handlers and so their labels can be renamed when an action name
		/// changes.
		/// </summary>
		private List<ButtonsList.ButtonsListItem> _Buttons = new List<ButtonsList.ButtonsListItem>();

		public Mappings (DomElement bound) : base (bound)
		{
			
		}
		
		#region Event Handling (HandlePostBind)

		/// <summary>
		/// Rebuilds the list first, so each new button takes the enabled state for the new mode.
		/// Then it refreshes the hotspot mark and the opacity.
		/// </summary>
		public void HandleInGameModeChanged (object sender, EventArgs e)
		{
			UpdateButtonsList (EventController.Instance.Profile);
			UpdateInGameModeChange ();
		}

		/// <summary>
		/// Called at the end of Bind, once the child fields exist. Optional controls are wired only
		/// when they are present; the required ones are used directly.
		/// </summary>
		protected override void HandlePostBind (DomDocument document)
		{
			if (freeButtonsList != null)
			{
				freeButtonsList.FreeLJoystickType.OnSelectionChanged += HandleLJoystickOnSelectionChanged;
				freeButtonsList.FreeRJoystickType.OnSelectionChanged += HandleRJoystickOnSelectionChanged;

				freeButtonsList.OnClick += HandleFreeButtonsOnClick;
                freeButtonsList.OnMouseDown += HandleFreeButtonsOnMouseDown;
                freeButtonsList.OnMouseUp += HandleFreeButtonsOnMouseUp;
				freeButtonsList.OnMouseOver += HandleFreeButtonsOnMouseOver;
				freeButtonsList.OnMouseOut += HandleFreeButtonsOnMouseOut;
			}
			if(kmModeContainer != null)
			{
				kmModeContainer.OnPresetChanged += HandleOnPresetChanged;
			}
			
			EventController.Instance.OnWindowControllerSizeChanged += HandleWindowSizeChanged;
			EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
			EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
            EventController.Instance.DeviceWillChange += HandleDeviceWillChange;
			EventController.Instance.ActionListChanged += HandleEventControllerInstanceActionListChanged;
			EventController.Instance.ActionNameChanged += HandleEventControllerInstanceActionNameChanged;
			EventController.Instance.OnCloseMacroEditor += HandleEventControllerInstanceOnCloseMacroEditor;
			EventController.Instance.OnMappingEditorOpened += HandleOnMappingEditorOpened;
			EventController.Instance.OnMappingEditorClosed += HandleOnMappingEditorClosed;
			EventController.Instance.InGameModeChanged += HandleInGameModeChanged;

			buttons.OnButtonClick += HandleButtonsOnButtonClick;
            buttons.OnButtonDown += HandleButtonsOnButtonDown;
            buttons.OnButtonUp += HandleButtonsOnButtonUp;

			deviceVisual.OnHotSpotMouseOver += HandleDeviceVisualOnHotSpotMouseOver;
			deviceVisual.OnHotSpotMouseOut += HandleDeviceVisualOnHotSpotMouseOut;
			deviceVisual.OnHotSpotMouseDown += HandleDeviceVisualOnHotSpotMouseDown;
			deviceVisual.OnHotSpotMouseUp += HandleDeviceVisualOnHotSpotMouseUp;

			leftHandedControl.OnCheckedChanged += HandleIsLeftHandedOnCheckedChanged;
		}
		
		/// <summary>
		/// Acts only while the editor has shrunk the panel. The height then follows the window at
		/// 400 less than the new size, so a NewSize of 900 gives 500px. With no editor open, the
		/// stylesheet keeps control of the height.
		/// </summary>
		private void HandleWindowSizeChanged (object sender, ControllerSizeChangedEventArgs e)
		{
			if (!resized)
				return;
			
			float height = e.NewSize - 400;
			
			bound.EvaluateWebScript (String.Format ("$('#{0}').css('cssText', 'display: block; height: {1}px !important;')",
				Id, height));
			resized = true;
		}
		
		/// <summary>
		/// Reads the panel's rendered height through jQuery and subtracts 240 for the editor, so
		/// 700 becomes 460px. The new height is applied with !important so it beats stylesheet
		/// rules. If the script result doesn't parse as an int, nothing changes and resized stays
		/// false.
		/// </summary>
		private void HandleOnMappingEditorOpened (object sender, EventArgs e)
		{
			if (resized)
				return;
			
			NSObject heightObject = bound.EvaluateWebScript (String.Format ("$('#{0}').height()", Id));
			int height;
			
			if (!int.TryParse (heightObject.ToString (), out height))
				return;
			
			height -= 240; // editor height
			
			bound.EvaluateWebScript (String.Format ("$('#{0}').css('cssText', 'display: block; height: {1}px !important;')",
				Id, height));
			resized = true;
		}

		/// <summary>
		/// Clearing the inline height hands sizing back to the stylesheet. Resetting resized lets
		/// the next editor open measure the height again.
		/// </summary>
		private void HandleOnMappingEditorClosed (object sender, EventArgs e)
		{
			if (!resized)
				return;
			
			bound.EvaluateWebScript (String.Format ("$('#{0}').css('height', '')",
				Id));
			resized = false;
		}


        /// <summary>
        /// Closes the macro editor before the preset replaces the profile's mappings. Settings
        /// store joystick types from 1, while the combo boxes index from 0, so a LeftJoystickType
        /// of 2 selects index 1.
        /// </summary>
        private void HandleOnPresetChanged (object sender, ComboBoxList.ComboBoxEventArgs e)
        {
			EventController.Instance.RaiseCloseMacroEditor();
            FREEPresets.RemapByPreset(EventController.Instance.Profile.Profile, e.Index);
            EventController.Instance.EditedMapping = true;

            FREESettings freeSettings = (FREESettings)EventController.Instance.Profile.Profile.Settings;
            freeButtonsList.FreeLJoystickType.SelectByIndex(freeSettings.LeftJoystickType - 1);
            freeButtonsList.FreeRJoystickType.SelectByIndex(freeSettings.RightJoystickType - 1);
            freeButtonsList.FreeButtons.UpdateButtonsList(EventController.Instance.Profile);
            freeButtonsList.UpdateButtonsList(EventController.Instance.Profile);

            // Only the joystick tab currently shown gets an index-changed event.
            if (freeButtonsList.FreeTabs.CurrentSelectedTab == FreeTabs.FreeTabsEnum.LJoystick)
            {
                EventController.Instance.RaiseLJoystickIndexChanged(freeSettings.LeftJoystickType - 1);
            }
            else if (freeButtonsList.FreeTabs.CurrentSelectedTab == FreeTabs.FreeTabsEnum.RJoystick)
            {
                EventController.Instance.RaiseRJoystickIndexChanged(freeSettings.RightJoystickType - 1);
            }

            EventController.Instance.SetEnableSaveCancelState(true);

            EventController.Instance.RaiseFREESettingsPresetChanged(freeSettings);
        }

        /// <summary>
        /// The combo index is 0-based and the stored type is 1-based. Picking index 0 saves type 1,
        /// and then the 0-based index is broadcast.
        /// </summary>
        private void HandleRJoystickOnSelectionChanged(object sender, ComboBoxList.ComboBoxEventArgs e)
        {
            SaveFREEJoystickType(false, e.Index + 1);
            EventController.Instance.RaiseRJoystickIndexChanged(e.Index);
        } 
		 
		private void HandleLJoystickOnSelectionChanged(object sender, ComboBoxList.ComboBoxEventArgs e)
        {
            SaveFREEJoystickType(true, e.Index + 1);
            EventController.Instance.RaiseLJoystickIndexChanged(e.Index);
        } 
		
		/// <summary>
		/// Does nothing without a profile. When the profile's settings aren't FREESettings, a fresh
		/// FREESettings is created and only the chosen joystick type is set on it. The result is
		/// assigned to ProfileSettings, and the settings are flagged as edited.
		/// </summary>
		private void SaveFREEJoystickType(bool leftJoystick, int joystickType)
        {
            if (EventController.Instance.Profile != null)
            {
                FREESettings settings = EventController.Instance.Profile.Profile.Settings as FREESettings;

                if (settings == null)
                {
                    settings = new FREESettings();
                }

                if(leftJoystick)
                {
                    settings.LeftJoystickType = joystickType;
                }
                else
                {
                    settings.RightJoystickType = joystickType;
                }

                EventController.Instance.EditedSettings = true;
                EventController.Instance.SetEnableSaveCancelState(true);

                EventController.Instance.ProfileSettings = settings;
            }
        }

        /// <summary>
        /// Runs before the device switch. An empty device ID means there is no device, so the
        /// container is left as it is.
        /// </summary>
        private void HandleDeviceWillChange(object sender, DeviceChangedEventArgs e)
        {
            DeviceInfoStruct device = e.Item;

            if (device.ID == Guid.Empty)
            {
                return;
            }

            if (kmModeContainer == null)
			{
				return;
			}

			// The key/mouse mode container is shown only for the FREE controller, whose mode and
			// presets it sets, and hidden for every other device type.
			var isKeyboardMouse = e.Item.DeviceType == DeviceType.FREE;
			HtmlUtils.SetStringAttributeValueJSByID(kmModeContainer.Bound, kmModeContainer.Id, "style.display", isKeyboardMouse ? "block" : "none");
        }

		/// <summary>
		/// Ignored unless a profile exists and it allows left-handed use. The checkbox state is
		/// written to the profile, the mapping is flagged as edited, and the list is rebuilt so
		/// mirrored mappings appear.
		/// </summary>
		private void HandleIsLeftHandedOnCheckedChanged (object sender, EventArgs e)
		{
			if (EventController.Instance.Profile != null &&
				EventController.Instance.Profile.Profile.IfCanBeLeftHanded)
			{

				Checkbox heddchkbox = sender as Checkbox;
				if (heddchkbox == null)
					return;

				EventController.Instance.Profile.Profile.IsLeftHanded = heddchkbox.IsChecked; 
				EventController.Instance.EditedMapping = true;
				UpdateButtonsList (EventController.Instance.Profile);
                EventController.Instance.SetEnableSaveCancelState(true);
			}
		}
		
		private void HandleEventControllerInstanceActionListChanged (object sender, ActionChangedEventArgs e)
		{
			UpdateButtonsList (EventController.Instance.Profile);
		}

		/// <summary>
		/// Only headset lists show action names. Each list button whose mapping uses the renamed
		/// action gets the new name, cut to MaxTextLength with an ellipsis. The loop doesn't stop
		/// at the first match, so several buttons sharing one action are all renamed.
		/// </summary>
		private void HandleEventControllerInstanceActionNameChanged (object sender, ActionChangedEventArgs e)
		{
			if (EventController.Instance.Device.DeviceType != DeviceType.Headset)
				return;

			ButtonsList.ButtonsListItem listButtonItem = null;
			
			if (e.Item != null)
			{
				foreach (ButtonsList.ButtonsListItem buttonItem in _Buttons) {
                    if (buttonItem.Mapping.Action.ID == (e.Item).ID)
                    {
						listButtonItem = buttonItem;
						listButtonItem.Button.Value = ((e.Item).Name).TrimEndAndAddEllipsisIfTooLong(ButtonsList.ButtonsListItem.MaxTextLength);
					}
				}
			}
		}

        /// <summary>
        /// Starts a possible drag from a hotspot, using the mapping found by its ID. Hotspot input
        /// is ignored in in-game mode.
        /// </summary>
        private void HandleDeviceVisualOnHotSpotMouseDown(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
        {
            if (EventController.Instance.IsInGameMode)
            {
                return;
            }

            Mapping mappingKey = GetMappingByID(e.MappingID);
            EventController.Instance.DragDrop.MouseDown(GlobalUIController.Instance.GetCurrentMouseLocation(), mappingKey.Action, mappingKey);
        }

		/// <summary>
		/// Linear search over the current profile's sorted base-layer mappings. Returns null when
		/// no mapping has that ID.
		/// </summary>
		private Mapping GetMappingByID(Guid mappingID)
		{
			foreach (Mapping mapping in GetSortedBaseLayerMappings(EventController.Instance.Profile))
            {
                if (mapping.ID == mappingID)
                {
                    return mapping;
                }
            }

			return null;
		}
		
		/// <summary>
		/// When DragDrop reports no drop, the press is treated as a click. Mouse devices go through
		/// the free-buttons path and others through the list-button path; both mark the hotspot and
		/// call MappingClicked.
		/// </summary>
		private void HandleDeviceVisualOnHotSpotMouseUp (object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
        {
			if (EventController.Instance.IsInGameMode)
			{
				return;
			}

			Mapping mappingKey = GetMappingByID(e.MappingID);

            bool dropped = EventController.Instance.DragDrop.MouseUp(mappingKey.Action, mappingKey);

			if (!dropped)
			{
				if (EventController.Instance.Device.DeviceType == DeviceType.Mouse)
				{
					HandleFreeButtonsOnClick(sender, new FreeButtons.FreeButtonsEventArgs(mappingKey));
				}
				else
				{
					HandleButtonsOnButtonClick(sender, new ButtonsList.ButtonsListEventArgs(mappingKey));
				}
			}
		}
		
		private void HandleDeviceVisualOnHotSpotMouseOut (object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
		{
			if (EventController.Instance.IsInGameMode)
			{
				return;
			}
			
			// Raising Guid.Empty clears the highlight.
			EventController.Instance.RaiseHighlightedHotspot(Guid.Empty);
		}
		
		private void HandleDeviceVisualOnHotSpotMouseOver (object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
		{
			if (EventController.Instance.IsInGameMode)
			{
				return;
			}
			
			EventController.Instance.RaiseHighlightedHotspot(e.MappingID);
		}

		#endregion

		/// <summary>
		/// Clears any marked hotspot and closes the macro editor when in-game mode is on. While
		/// that mode is on, the device picture and button list are dimmed to half opacity.
		/// </summary>
		public void UpdateInGameModeChange()
		{
			deviceVisual.MarkHotSpot (Guid.Empty);
			
			if (EventController.Instance.IsInGameMode)
			{
				EventController.Instance.RaiseCloseMacroEditor();
			}
			
			inGameModeControl.IsVisible = DeviceIsWoW ();
			
			float opacity = EventController.Instance.IsInGameMode ? 0.5f : 1f;
			
			deviceVisual.Opacity = opacity;
			buttons.Opacity = opacity;
		}
		
		/// <summary>
		/// Returns false for an empty device ID before asking the driver wrapper about the device's
		/// physical ID.
		/// </summary>
		private bool DeviceIsWoW ()
		{
			DeviceInfoStruct device = EventController.Instance.Device;
			
			if (device.ID == Guid.Empty)
				return false;
			
			return BusDriverWrapper.DeviceIsWoWWireless (new DeviceHID (EventController.Instance.Device.PhysicalID));
		}
		
		private void HandleEventControllerInstanceProfileChanged (object sender, ProfileChangedEventArgs e)
		{
			if (e.Item == null)
				return;

            UpdateButtonsList(e.Item);
			UpdateInGameModeChange ();
            UpdateFREESettings();
		}
		
		/// <summary>
		/// An empty device ID is skipped. Otherwise the panel is rebuilt from the current profile
		/// in the same order as on a profile change.
		/// </summary>
		private void HandleEventControllerInstanceDeviceChanged (object sender, DeviceChangedEventArgs e)
		{
			if (e.Item.ID == Guid.Empty)
				return;

			UpdateButtonsList (EventController.Instance.Profile);
			UpdateInGameModeChange ();
            UpdateFREESettings();
        }

		/// <summary>
		/// The old list is cleared even when mp is null, so a missing profile leaves an empty list.
		/// Only headsets build list items, and mouse devices show the free-buttons list instead.
		/// Other device types keep the current visibility.
		/// </summary>
		private void UpdateButtonsList (MasterProfile mp)
		{
			buttons.ClearList();
			ClearButtons();

			bool enabled = !EventController.Instance.IsInGameMode;
			
			if (mp == null)
				return;
			
			// Left-handed only counts when the profile allows it. A stored IsLeftHanded on a
			// profile that can't be left-handed is therefore shown unchecked.
			bool leftHanded = mp.Profile.IsLeftHanded && mp.Profile.IfCanBeLeftHanded;
			leftHandedControl.IsVisible = mp.Profile.IfCanBeLeftHanded;
			leftHandedControl.setCheckbox(leftHanded);
			
			DeviceInfoStruct device = EventController.Instance.Device;

			if (device.DeviceType == DeviceType.Headset)
			{
                buttons.IsVisible = true;

                if (freeButtonsList != null)
                {
                    freeButtonsList.IsVisible = false;
                }

				foreach (Mapping realMapping in GetSortedBaseLayerMappings (mp))
				{
                    Mapping mapping = null;
                    if (leftHanded)
                    {
                        // Uses the mirrored mapping for this button when one exists, and the real
                        // one otherwise.
                        mapping = mp.Profile.GetMirroredMapping(realMapping.ID);

                        if (mapping == null)
                        {
                            mapping = realMapping;
                        }
                    }
                    else
                    {
                        mapping = realMapping;
                    }
                    
					ButtonsList.ButtonsListItem listButton = buttons.AddButtonItem(mapping);
                    listButton.Button.MouseOver += HandleBtnMouseOver;
					listButton.Button.MouseOut += HandleBtnMouseOut;

					_Buttons.Add(listButton);

					// In in-game mode, each new button is disabled.
					if (!enabled)
					{
						listButton.Button.IsEnabled = false;
					}
				}
			}
			else if ((EventController.Instance.Device.DeviceType == DeviceType.Mouse))
			{
                buttons.IsVisible = false;

                if (freeButtonsList != null)
                {
                    freeButtonsList.IsVisible = true;
                }
			}
		}

        /// <summary>
        /// Applies only to the FREE device with FREESettings. It selects the stored joystick types
        /// (1-based, hence the minus one), re-raises the current tab so listeners sync, and applies
        /// both auto-corners flags.
        /// </summary>
        private void UpdateFREESettings()
        {
            if (freeButtonsList != null)
            {
                if (EventController.Instance.Profile != null)
                {
                    if (EventController.Instance.Device.DeviceType == DeviceType.FREE)
                    {
                        FREESettings settings = EventController.Instance.Profile.Profile.Settings as FREESettings;

                        if (settings != null)
                        {
                            freeButtonsList.FreeLJoystickType.SelectByIndex(settings.LeftJoystickType - 1);
                            freeButtonsList.FreeRJoystickType.SelectByIndex(settings.RightJoystickType - 1);
                            EventController.Instance.RaiseFREETabChanged(new FreeTabs.FreeTabsEventArgs(freeButtonsList.FreeTabs.CurrentSelectedTab));

                            freeButtonsList.CheckAutoLAutoCorners(settings.LeftJoystickAutoCorners);
                            freeButtonsList.CheckAutoRAutoCorners(settings.RightJoystickAutoCorners);
                        }
                    }
                }
            }
        }
		
		/// <summary>
		/// Detaches the mouse handlers from each item before dropping it, so buttons from the old
		/// list stop highlighting hotspots.
		/// </summary>
		private void ClearButtons()
		{
			while (_Buttons.Count > 0) {
				ButtonsList.ButtonsListItem listButtonItem = _Buttons [0];
				listButtonItem.Button.MouseOut -= HandleBtnMouseOut;
				listButtonItem.Button.MouseOver -= HandleBtnMouseOver;
				
				listButtonItem = null;
				_Buttons.RemoveAt (0);
			}
			
			_Buttons = new List<ButtonsList.ButtonsListItem>();
		}
		
		/// <summary>
		/// The button's data-id attribute holds the mapping GUID, and a button without one is
		/// ignored.
		/// </summary>
		private void HandleBtnMouseOut (object sender, ControlEventHandlerArgs e)
		{
			Button button = (Button)e.Ctl;
			String dataID = button.GetAttribute (DataIdString);

			if (dataID == null)
				return;

			deviceVisual.HightlightHotSpot (new Guid(dataID), false);
		}
		
		private void HandleBtnMouseOver (object sender, ControlEventHandlerArgs e)
		{
			Button button = (Button)e.Ctl;
			String dataID = button.GetAttribute (DataIdString);

			if (dataID == null)
				return;

			deviceVisual.HightlightHotSpot (new Guid(dataID), true);
		}

        private void HandleFreeButtonsOnMouseUp(object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            // On the free-buttons list, a mouse-up only ends any drag; the click that follows opens
            // the editor for the button.
            EventController.Instance.DragDrop.MouseUp(e.Item.Action, e.Item);
		}
		
		private void HandleFreeButtonsOnMouseDown (object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            EventController.Instance.DragDrop.MouseDown(GlobalUIController.Instance.GetCurrentMouseLocation(), e.Item.Action, e.Item);
		}
		
		private void HandleButtonsOnButtonDown (object sender, ButtonsList.ButtonsListEventArgs e)
        {
			Mapping mapping = e.Item;
            EventController.Instance.DragDrop.MouseDown(GlobalUIController.Instance.GetCurrentMouseLocation(), mapping.Action, mapping);
		}

		private void HandleButtonsOnButtonUp (object sender, ButtonsList.ButtonsListEventArgs e)
        {
			Mapping mapping = e.Item;
			EventController.Instance.DragDrop.MouseUp (mapping.Action, mapping);
		}
        
		/// <summary>
		/// Sets Mapping to null first, then to the clicked mapping. A locked action is not handed
		/// to the editor itself; a clone with IsFresh set and a new ID takes its place. The
		/// list-changed event still receives the mapping's own action. Then the macro editor opens
		/// and the mapping's hotspot is marked.
		/// </summary>
		private static void MappingClicked (Mapping mapping)
		{
			EventController.Instance.Mapping = null;

            ProfileAction action = (ProfileAction)mapping.Action;
			
			EventController.Instance.Mapping = mapping;
			
			if (action.State == ActionStateEnum.Locked)
			{
                ProfileAction unlockedAction = (ProfileAction)action.Clone();
                
				unlockedAction.IsFresh = true;
				unlockedAction.State = ActionStateEnum.Locked;
				unlockedAction.ID = Guid.NewGuid();

                action = unlockedAction;
            }
			
			EventController.Instance.Action = action;
			EventController.Instance.RaiseActionListChanged(mapping.Action);

			EventController.Instance.RaiseOpenMacroEditor();
			EventController.Instance.RaiseMarkedHotspot(mapping.ID);
		}
		
		private void HandleFreeButtonsOnMouseOut (object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            deviceVisual.HightlightHotSpot(e.Item.ID, false);
        }
		
		private void HandleFreeButtonsOnMouseOver (object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            deviceVisual.HightlightHotSpot(e.Item.ID, true);
        }
        
		private void HandleFreeButtonsOnClick (object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            deviceVisual.MarkHotSpot(e.Item.ID);
            MappingClicked(e.Item);
		}
		
		private void HandleButtonsOnButtonClick (object sender, ButtonsList.ButtonsListEventArgs e)
        {
            deviceVisual.MarkHotSpot(e.Item.ID);
            MappingClicked(e.Item);
		}

		/// <summary>
		/// Closing the macro editor clears the marked hotspot.
		/// </summary>
		private void HandleEventControllerInstanceOnCloseMacroEditor (object sender, EventArgs e)
		{
			deviceVisual.MarkHotSpot (Guid.Empty);
		}
		
		/// <summary>
		/// Removes the EventController subscriptions. Handlers attached to child controls are not
		/// touched here.
		/// </summary>
		public void UnregisterEvents ()
		{
			EventController.Instance.OnWindowControllerSizeChanged -= HandleWindowSizeChanged;
			EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
			EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
			EventController.Instance.ActionListChanged -= HandleEventControllerInstanceActionListChanged;
			EventController.Instance.ActionNameChanged -= HandleEventControllerInstanceActionNameChanged;
			EventController.Instance.OnCloseMacroEditor -= HandleEventControllerInstanceOnCloseMacroEditor;
			EventController.Instance.OnMappingEditorOpened -= HandleOnMappingEditorOpened;
			EventController.Instance.OnMappingEditorClosed -= HandleOnMappingEditorClosed;
			EventController.Instance.InGameModeChanged -= HandleInGameModeChanged;
		}
		
		/// <summary>
		/// Required fields are bound first, then the optional ones that may stay null.
		/// HandlePostBind runs last because it subscribes to events on these fields.
		/// </summary>
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);

			deviceVisual = AddRequiredField<DeviceVisual> (document, bound, "DeviceVisual", "deviceVisual");
			leftHandedControl = AddRequiredField<LeftHandedControl> (document, bound, "LeftHandedControl", "leftHandedControl");
			inGameModeControl = AddRequiredField<InGameModeControl> (document, bound, "InGameModeControl", "inGameModeControl");
			buttons = AddRequiredField<ButtonsList> (document, bound, "ButtonsList", "buttons");
			kmModeContainer = TryAddOptionalField<KMModeContainer>(document, bound, "KMModeContainer", "kmModeContainer");
            freeButtonsList = TryAddOptionalField<FreeButtonsList>(document, bound, "FreeButtonsList", "freeButtonsList");

            HandlePostBind(document);
		}
		
		/// <summary>
		/// Carries a mapping for a show-editor event. Empty hides EventArgs.Empty and returns a new
		/// instance with a null mapping on each call.
		/// </summary>
		public class ShowMappingEditorEventArgs : EventArgs
		{
			private Mapping _Item;
			public ShowMappingEditorEventArgs (Mapping mapping)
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
			
			public new static ShowMappingEditorEventArgs Empty
			{
				get
				{
					return new ShowMappingEditorEventArgs(null);
				}
			}
		}
	}
}
