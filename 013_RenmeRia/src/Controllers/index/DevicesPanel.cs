/*
 * Shows the connected devices as a selectable list and keeps it in step with EventController's
 * current device. Bind stores the document and subscribes to device and device-list events. A
 * device-list change picks a device to select and assigns it to EventController. A device change
 * rebuilds the list through UpdateDevicesList, which creates one DevicesListItem per device, marks
 * the current one, and wires its click. Clicking an item makes its device current. Both rebuilding
 * and selection read the same filter, which hides LED mice unless one particular skin is active.
 */
using System;
using System.Collections.Generic;
using BoneSoft.CSS;
using DriverCommunication;
using MonoMac.CoreGraphics;
using MonoMac.Foundation;
using MonoMac.WebKit;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.Utils;
using Utilities;
using System.Linq;
using RenmeRia.Controllers.index;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class DevicesPanel : ListBox, IEventsUser
    {
        /// <summary>
        /// Set in HandlePostBind; UpdateDevicesList needs it to create elements, so the list can
        /// only be rebuilt after Bind.
        /// </summary>
        private DomDocument _Document;

        public DevicesPanel(DomElement bound)
            : base(bound)
        {
        }

        #region IEventsUser implementation

        protected override void HandlePostBind(DomDocument document)
        {
            _Document = document;
            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
            EventController.Instance.DeviceListChanged += HandleEventControllerInstanceDeviceListChanged;
        }
        
        public class DevicesListItem : ListBox.ListItem
        {
	        /// <summary>
	        /// Device names longer than this many characters are cut and end with an ellipsis.
	        /// </summary>
	        public const int MaxTextLength = 18;
            private IxreRia.BLManager.Entities.DeviceInfoStruct _DeviceInfo;
	        /// <summary>
	        /// Kept so a rebind can unregister the previous indicator's events before a new one
	        /// replaces it.
	        /// </summary>
	        private BatteryIndicator _IndicatorClass;
            
            public DevicesListItem(DomElement bound, IxreRia.BLManager.Entities.DeviceInfoStruct deviceInfo, int index)
                : base(bound, deviceInfo.Name, deviceInfo, index)
            {
                _DeviceInfo = deviceInfo;
            }

            public IxreRia.BLManager.Entities.DeviceInfoStruct DeviceItem
            {
                get { return _DeviceInfo; }
            }
                       
            /// <summary>
            /// Builds a container div holding an optional battery indicator and a paragraph with
            /// the name. The click listener is registered on the container in the DOM capture
            /// phase.
            /// </summary>
            protected override void Bind(DomDocument document)
            {
                DomElement deviceContainer = document.CreateElement("div");
                deviceContainer.SetAttribute("class", "item-container-device");
                Bound.AppendChild(deviceContainer);

                // Only WoW wireless devices get a battery indicator.
                if (BusDriverWrapper.DeviceIsWoWWireless(new DeviceHID(_DeviceInfo.PhysicalID)))
                {
	                DomElement batteryIndicatorDiv = document.CreateElement("div");
	                batteryIndicatorDiv.SetAttribute("class", "battery-indicator");

	                if (_IndicatorClass != null)
	                {
		                _IndicatorClass.UnregisterEvents();
	                }
	                _IndicatorClass = new BatteryIndicator(batteryIndicatorDiv);
	                _IndicatorClass.SetTypeAndName("CustomPanel.BatteryIndicator", MakeUniqueChildName<BatteryIndicator>("BatteryIndicator"));
	                deviceContainer.AppendChild(batteryIndicatorDiv);
	                _IndicatorClass.BindControl(document);
                }

                DomElement p = document.CreateElement("p");
                deviceContainer.AppendChild(p);
                deviceContainer.AddEventListener("click", _click, true);
                
	            DomText textNode = document.CreateTextNode(_string.TrimEndAndAddEllipsisIfTooLong(MaxTextLength));
                p.AppendChild(textNode);

                SkipThisBind(document);
            }
        }
        
        public class DevicesListItemEventArgs : ListBox.ListItemEventArgs
        {
            public DevicesListItemEventArgs(DevicesListItem item)
                : base(item)
            {
            }

            new public DevicesListItem Item
            {
                get { return (DevicesListItem)base.Item; }
            }
        }

        /// <summary>
        /// Copies BLManager.ConnectedDevices into a new list, so filtering never changes the
        /// original collection. Devices of type LEDMouse are kept only when the current skin is
        /// "SSE Skin"; all other types are always kept.
        /// </summary>
        private static List<IxreRia.BLManager.Entities.DeviceInfoStruct> GetConnectedDevicesBySkin()
        {
			//original set returned
			List<IxreRia.BLManager.Entities.DeviceInfoStruct> newDevicesSet = new List<IxreRia.BLManager.Entities.DeviceInfoStruct>(BLManager.ConnectedDevices);

			//pixel is know only to regular skins
			newDevicesSet = newDevicesSet.FindAll(dev => (dev.DeviceType == IxreRia.BLManager.Entities.DeviceType.LEDMouse && SkinsController.CurrentSkin == "SSE Skin") || (dev.DeviceType != IxreRia.BLManager.Entities.DeviceType.LEDMouse));
			
			return newDevicesSet;
        }

        private void HandleEventControllerInstanceDeviceListChanged(object sender, EventArgs e)
        {
			// With no matching devices it only rebuilds the list and leaves the current device as
			// it is.
			List<IxreRia.BLManager.Entities.DeviceInfoStruct> filteredDevices = GetConnectedDevicesBySkin();
            if (filteredDevices.Count > 0)
            {
	            IxreRia.BLManager.Entities.DeviceInfoStruct selectedDevice = new IxreRia.BLManager.Entities.DeviceInfoStruct();
                // With no current device, it tries the device remembered in
                // UserSettings.LastSelectedDevice.
                if (EventController.Instance.Device.ID.Equals(System.Guid.Empty))
                {
	                Guid deviceID = UserSettings.LastSelectedDevice;
	                selectedDevice = filteredDevices.Find(deviceInfo => deviceInfo.ID == deviceID);
                }
                else
                {
	                // If the current device is still connected, it stays selected. If it
	                // disappeared, selectedDevice keeps its empty ID, and the fallback below
	                // applies.
	                bool currentDevicePresent = filteredDevices.Exists(deviceInfo => deviceInfo.ID == EventController.Instance.Device.ID);
	                if (currentDevicePresent)
	                {
		                selectedDevice = EventController.Instance.Device;
		                // The list is rebuilt here and when the filtered list is empty; other paths rely on setting
		                // Device so that DeviceChanged triggers the rebuild.
		                UpdateDevicesList();
	                }
                }
                //if no device is found then select the 1st item in the list
                if (selectedDevice.ID.Equals(System.Guid.Empty))
                {
		                // Example: current device A is unplugged and the list is [B, C]; the
		                // selection falls to B.
		                selectedDevice = filteredDevices[0];
                }
                // Assigned even when it is unchanged.
                EventController.Instance.Device = selectedDevice;
            }
            else
            {
                UpdateDevicesList();
            }
        }

        /// <summary>
        /// Every device change rebuilds the whole list so the highlighted entry matches the new
        /// current device.
        /// </summary>
        private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            UpdateDevicesList();
        }

        private void OnClickEventHandler(object sender, ListBox.ListItemEventArgs e)
        {
            DevicesListItem di1 = null;
            // Finds the item of the previously current device so its highlight can be cleared.
            di1 = (DevicesListItem)_items.Find(obj => EventController.Instance.Device.ID == ((DevicesListItem)obj).DeviceItem.ID);
            if (di1 != null)
            {
                di1.Bound.SetAttribute("class", "");
            }
            DevicesListItem di2 = (DevicesListItem)e.Item;
            di2.Bound.SetAttribute("class", "selected-device");
            // Sets the new current device before asking EventController to close the macro editor.
            EventController.Instance.Device = di2.DeviceItem;
            EventController.Instance.RaiseCloseMacroEditor();
        }

        /// <summary>
        /// Clears the list and recreates it from the filtered devices. Each item's index is the
        /// item count at the time it is created, so indices run 0, 1, 2 in list order.
        /// </summary>
        public void UpdateDevicesList()
        {
            ClearList();
	        List<IxreRia.BLManager.Entities.DeviceInfoStruct> filteredDevices = GetConnectedDevicesBySkin();
	        foreach (IxreRia.BLManager.Entities.DeviceInfoStruct deviceInfoStruct in filteredDevices)
            {
                IxreRia.BLManager.Entities.DeviceInfoStruct tempDeviceInfo = deviceInfoStruct;
                DomElement div = _Document.CreateElement("div");
                DevicesListItem di = new DevicesListItem(div, tempDeviceInfo, _items.Count);
                di.SetTypeAndName("ListItem", this.MakeUniqueChildName<ListItem>("ListItem"));
                // Stores the device ID on the element under DataIdString.
                di.Bound.SetAttribute(DataIdString, tempDeviceInfo.ID.ToString());
                if (tempDeviceInfo.ID == EventController.Instance.Device.ID)
                {
                    di.Bound.SetAttribute("class", "selected-device");
                }
                else
                {
                    di.Bound.SetAttribute("class", "item-device");
                }
                // The div is appended to the panel before BindControl builds the item's contents
                // into it.
                Bound.AppendChild(div);
                di.BindControl(_Document);
                _items.Add(di);
                di.Click += OnClickEventHandler;
            }
        }
        
        /// <summary>
        /// Removes the two EventController subscriptions made in HandlePostBind.
        /// </summary>
        public void UnregisterEvents()
        {
            EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
            EventController.Instance.DeviceListChanged -= HandleEventControllerInstanceDeviceListChanged;
        }

        #endregion

        /// <summary>
        /// base.Bind runs first, then HandlePostBind stores the document and subscribes to events.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
        }
    }
}
