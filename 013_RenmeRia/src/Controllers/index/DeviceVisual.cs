/*
 * Shows the hotspot map of a mouse or FREE device panel. It binds a DeviceImg2 child and re-raises
 * that child's four hotspot mouse events to its own subscribers. It rebuilds the hotspots whenever
 * the global device, profile, in-game mode, skin, FREE tab or joystick type changes. Every rebuild
 * goes through UpdateMapAreas, which clears the image and re-adds the profile's mappings, filtered
 * by the current hotspot layer type, only when the device type, game mode and profile allow it.
 * The last marked hotspot id is remembered so a tab switch can mark it again, and it is forgotten
 * when the macro editor closes.
 */
using System;
using RenmeRia.HtmlControls;
using System.Collections.Generic;
using IxreRia;
using IxreRia.BLManager.Entities;
using System.Drawing;
using MonoMac.WebKit;
using System.Linq;
using Utilities;
using IxreRia.Devices;
using MonoMac.AppKit;
using DriverCommunication;

namespace RenmeRia.Controllers.index
{
	/// <summary>
	/// Panel that owns the DeviceImg2 hotspot image and keeps its hotspots in step with the global
	/// EventController state.
	/// </summary>
	public class DeviceVisual : CustomPanel , IEventsUser
	{
		private Color _HotspotMouseOverOutlineColor;
		private Color _HotspotClickedOutlineColor;
		/// <summary>
		/// Id last passed to MarkHotSpot; Guid.Empty means nothing is marked.
		/// </summary>
		private Guid _LastMarkedHotspot;
		/// <summary>
		/// Chooses which hotspot types pass the filter in GetMappingsFilteredByHotspotType; starts
		/// as Base and is changed by the FREE tab and joystick handlers.
		/// </summary>
		private HotspotLayerType _hotspotLayerType;
		/// <summary>
		/// Null until Bind assigns it, so nothing may touch it before Bind has run.
		/// </summary>
		private DeviceImg2 deviceImage2;

		public DeviceVisual(DomElement bound) : base(bound)
		{
		}

		#region Events
		/// <summary>
		/// These four events re-raise the DeviceImg2 events with the original sender and arguments,
		/// so subscribers see the image, not this panel, as sender.
		/// </summary>
		public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseOver;
		public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseOut;
		public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseDown;
		public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseUp;
		#endregion // Events


		/// <summary>
		/// Runs at the end of Bind, after deviceImage2 is assigned; attaching the image handlers
		/// any earlier would dereference null.
		/// </summary>
		protected override void HandlePostBind(DomDocument document)
		{
			SkinsController.AfterSkinChanged += HandleSkinsControllerAfterSkinChanged;

			// set up global event handlers
			EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
			EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
		    EventController.Instance.InGameModeChanged += HandleInGameModeChanged;
		    EventController.Instance.OnFREETabChanged += HandleOnFREETabChanged;
            EventController.Instance.OnLJoystickIndexChanged += HandleOnLJoystickIndexChanged;
            EventController.Instance.OnRJoystickIndexChanged += HandleOnRJoystickIndexChanged;
            EventController.Instance.OnCloseMacroEditor += HandleOnCloseMacroEditor;

			deviceImage2.OnHotSpotMouseOver += HandleDeviceImage2OnHotSpotMouseOver;
			deviceImage2.OnHotSpotMouseOut += HandleDeviceImage2OnHotSpotMouseOut;
			deviceImage2.OnHotSpotMouseDown += HandleDeviceImage2OnHotSpotMouseDown;
			deviceImage2.OnHotSpotMouseUp += HandleDeviceImage2OnHotSpotMouseUp;

            _hotspotLayerType = HotspotLayerType.Base;
		}

		private void HandleDeviceImage2OnHotSpotMouseUp(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
		{
			// The null check skips raising when no one has subscribed, which would otherwise
			// throw.
			if (OnHotSpotMouseUp != null)
			{
				OnHotSpotMouseUp(sender, e);
			}
		}

		private void HandleDeviceImage2OnHotSpotMouseDown(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
		{
			if (OnHotSpotMouseDown != null)
			{
				OnHotSpotMouseDown(sender, e);
			}
		}

		private void HandleDeviceImage2OnHotSpotMouseOut(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
		{
			if (OnHotSpotMouseOut != null)
			{
				OnHotSpotMouseOut(sender, e);
			}
		}

		private void HandleDeviceImage2OnHotSpotMouseOver(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
		{
			if (OnHotSpotMouseOver != null)
			{
				OnHotSpotMouseOver(sender, e);
			}
		}

		private void HandleSkinsControllerAfterSkinChanged(object sender, EventArgs e)
		{
			UpdateMapAreas();
		}

		void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
		{
			// process the mouse visual even through the device may be the same
			if (e.Item == null)
			{
				// A null profile returns before the rebuild, so the hotspots of the previous
				// profile stay on screen.
				return;
			}



			UpdateMapAreas();
		}

		void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
		{
			// An empty device id leaves both the CSS class and the hotspots unchanged.
			if (e.Item.ID == Guid.Empty)
			{
				return;
			}

		    // apply the device with & background with a different css class for wow wireless & gold
            if (BusDriverWrapper.DeviceIsWoWWireless(new DeviceHID(e.Item.PhysicalID)) || BusDriverWrapper.DeviceIsWoWGold(new DeviceHID(e.Item.PhysicalID)))
            {
                // SetAttribute replaces the whole class value, so the element ends up with exactly
                // these classes.
                this.bound.SetAttribute("class", "deviceVisual deviceVisual-background");
            }
            else
            {
                this.bound.SetAttribute("class", "deviceVisual");
            }

			UpdateMapAreas();
		}

		private void HandleInGameModeChanged(object sender, EventArgs e)
		{
			UpdateMapAreas();
		}

		private void UpdateMapAreas()
		{
			// Clearing first means a rebuild never duplicates hotspots, and if CanAddMapAreas
			// fails the image is left empty.
			ClearAreas();
			TryAddMapAreas();
		}

		private void TryAddMapAreas()
		{
			if (CanAddMapAreas())
			{
				AddMapAreas();
			}
		}

		private bool CanAddMapAreas()
		{
			// Reads the current device from EventController, so the device must be set before any
			// event reaches here.
			bool isRequiredDeviceType = EventController.Instance.Device.DeviceType == DeviceType.Mouse || EventController.Instance.Device.DeviceType == DeviceType.FREE;
			bool isNotInGameMode = !EventController.Instance.IsInGameMode;
			bool hasProfile = EventController.Instance.Profile != null;
			bool shouldAdd = isRequiredDeviceType && isNotInGameMode && hasProfile;
			return shouldAdd;
		}

		private void AddMapAreas()
		{
			MasterProfile masterProfile = EventController.Instance.Profile;
			// Mirroring applies only when the profile is left-handed and also allows being
			// left-handed.
			bool isLeftHandedProfile = masterProfile.Profile.IsLeftHanded && masterProfile.Profile.IfCanBeLeftHanded; 
			IEnumerable<Mapping> bindings = GetSortedAndFilteredBaseLayerMappings(masterProfile);

			foreach (var mapping in bindings)
			{
				Mapping foundMapping = null;
				if (isLeftHandedProfile)
				{
					// Each mapping is swapped for its mirrored counterpart, keeping the original
					// when no mirror exists.
					foundMapping = masterProfile.Profile.GetMirroredMapping(mapping.ID);
					if (foundMapping == null)
					{
						foundMapping = mapping;
					}
				}
				else
				{
					foundMapping = mapping;
				}

				// Hotspots are added in the sorted, filtered order.
				deviceImage2.AddHotSpotItem(foundMapping);
			}
		}

        private IEnumerable<Mapping> GetSortedAndFilteredBaseLayerMappings(MasterProfile masterProfile)
        {
            // Sorting comes first and the filter then keeps that order.
            IEnumerable<Mapping> sortedBindings = GetSortedBaseLayerMappings(masterProfile);

            IEnumerable<Mapping> filteredBindings = GetMappingsFilteredByHotspotType(sortedBindings);

            return filteredBindings;
        }

        private IEnumerable<Mapping> GetMappingsFilteredByHotspotType(IEnumerable<Mapping> originalMappings)
        {
            // get the hotspot types that should be shown for each tab (free) or lj/rj donut type (pro)
            HotspotTypeEnum[] hotspotTypeFilter = HotspotHelper.GetHotspotTypesByHotspotLayerType(_hotspotLayerType);

            // create a clone of the mapping in a List<T>
            IEnumerable<Mapping> copyOfOriginalMappings = originalMappings.ToList().FindAll((mapping) => { return hotspotTypeFilter.Contains(mapping.Type); });

            return copyOfOriginalMappings;
        }

        private void ClearAreas()
        {
            deviceImage2.ClearList();
        }

        /// <summary>
        /// highlight a hot spot
        /// </summary>
        public void HightlightHotSpot(Guid id, bool highlight)
        {
            deviceImage2.HightlightHotSpot(id, highlight);
        }

        /// <summary>
        /// highlight a hot spot
        /// </summary>
        public void MarkHotSpot(Guid id)
        {
            // Guid.Empty means unmark: the image receives (Guid.Empty, false) and the remembered
            // id is reset.
            bool mark = id != Guid.Empty;

            if (mark)
            {
                _LastMarkedHotspot = id;
            }
            else
            {
                _LastMarkedHotspot = Guid.Empty;
            }

            deviceImage2.MarkHotSpot(id, mark);
        }

        private void HandleOnFREETabChanged(object sender, FreeTabs.FreeTabsEventArgs e)
        {
            // Changing the layer type rebuilds the hotspots.
            HotspotLayerType hotspotLayerType = GetHotspotLayerType(e.Tab);

            SetHotspotLayerType(hotspotLayerType);

            // mark again so that the last macro is shown marked
            MarkHotSpot(_LastMarkedHotspot);
        }

        private void HandleOnLJoystickIndexChanged(object sender, ComboBoxIndexChangedEventArgs e)
        {
            // The combo index is zero-based while joystick type codes start at 1, so index 0 gives
            // type 1, LeftJoystickDirectional; index 3 or higher throws. Unlike the FREE tab
            // handler, this one does not mark the last hotspot again.
            HotspotLayerType hotspotLayerType = GetLeftJoystickHotspotLayerType(e.Item + 1);

            SetHotspotLayerType(hotspotLayerType);
        }

        private void HandleOnRJoystickIndexChanged(object sender, ComboBoxIndexChangedEventArgs e)
        {
            // Same offset as the left joystick: index 2 gives type 3, RightJoystickMouse.
            HotspotLayerType hotspotLayerType = GetRightJoystickHotspotLayerType(e.Item + 1);

            SetHotspotLayerType(hotspotLayerType);
        }

        private void SetHotspotLayerType(HotspotLayerType hotspotLayerType)
        {
            _hotspotLayerType = hotspotLayerType;

            UpdateMapAreas();
        }

        private HotspotLayerType GetHotspotLayerType(FreeTabs.FreeTabsEnum tab)
        {
            // The Buttons tab always uses the Base layer, whatever the profile settings are.
            if (tab == FreeTabs.FreeTabsEnum.Buttons)
            {
                return HotspotLayerType.Base;
            }

            // The profile settings must be FREE settings; for any tab other than Buttons without
            // them, this throws.
            FREESettings freeSettings = EventController.Instance.Profile.Profile.Settings as FREESettings;

            if (freeSettings != null)
            {
                if (tab == FreeTabs.FreeTabsEnum.LJoystick)
                {
                    return GetLeftJoystickHotspotLayerType(freeSettings.LeftJoystickType);
                }
                else if (tab == FreeTabs.FreeTabsEnum.RJoystick)
                {
                    return GetRightJoystickHotspotLayerType(freeSettings.RightJoystickType);
                }
            }

            // Also reached for a tab that is neither Buttons nor one of the two joysticks.
            throw new Exception("Cannot retrieve hotspot layer type for given FREE controller tab type."
                + Environment.NewLine + "Controller tab type: " + tab);
        }

        private HotspotLayerType GetLeftJoystickHotspotLayerType(int leftJoystickType)
        {
            // Only codes 1 to 3 are mapped; any other value falls through to the exception.
            switch (leftJoystickType)
            {
                case 1:
                    return HotspotLayerType.LeftJoystickDirectional;
                case 2:
                    return HotspotLayerType.LeftJoystickRange;
                case 3:
                    return HotspotLayerType.LeftJoystickMouse;
            }

            throw new Exception("Cannot retrieve hotspot layer type for given left joystick type."
                + Environment.NewLine + "Left joystick type: " + leftJoystickType);
        }

        private HotspotLayerType GetRightJoystickHotspotLayerType(int rightJoystickType)
        {
            switch (rightJoystickType)
            {
                case 1:
                    return HotspotLayerType.RightJoystickDirectional;
                case 2:
                    return HotspotLayerType.RightJoystickRange;
                case 3:
                    return HotspotLayerType.RightJoystickMouse;
            }

            throw new Exception("Cannot retrieve hotspot layer type for given right joystick type."
                + Environment.NewLine + "Right joystick type: " + rightJoystickType);
        }

        private void HandleOnCloseMacroEditor(object sender, EventArgs e)
        {
            // when the editor is closed, remove the last marked hotspot so when a nex profile
            // or keyboard is chosen the last key does not show marked
            _LastMarkedHotspot = Guid.Empty;
        }

		/// <summary>
		/// just call all the unregisters on the objects we are bound to
		/// </summary>
		public void UnregisterEvents()
		{
			// remove global event handlers
			EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
			// The global handlers attached in HandlePostBind are removed here.
			EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
			EventController.Instance.InGameModeChanged -= HandleInGameModeChanged;
			EventController.Instance.OnFREETabChanged -= HandleOnFREETabChanged;
			EventController.Instance.OnLJoystickIndexChanged -= HandleOnLJoystickIndexChanged;
			EventController.Instance.OnRJoystickIndexChanged -= HandleOnRJoystickIndexChanged;
			EventController.Instance.OnCloseMacroEditor -= HandleOnCloseMacroEditor;
			SkinsController.AfterSkinChanged -= HandleSkinsControllerAfterSkinChanged;
		}

		protected override void Bind(DomDocument document)
		{
			// set up the box
			base.Bind(document);
			// The child is looked up by the given names and assigned before HandlePostBind, which
			// depends on it.
			deviceImage2 = AddRequiredField<DeviceImg2>(document, bound, "DeviceImg2", "deviceImage2");

			// go to post bind step
			HandlePostBind(document);
		}
	}
}
