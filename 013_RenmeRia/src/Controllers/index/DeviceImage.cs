/*
 * Shows a picture of the current device and swaps between that device's picture indices as global
 * events report device, profile, joystick combo box and tab changes. Post-bind wiring subscribes
 * five handlers to the EventController singleton. All of them end in UpdateDeviceImage, which
 * fetches cached image data by device ID and index and writes the width, height and source. The
 * last height is kept in a static field so that other code can flip y coordinates.
 * UnregisterEvents detaches the same five handlers.
 */
using System;
using MonoMac.WebKit;
using System.Windows;
using IxreRia.BLManager.Entities;
using IxreRia;
using IxreRia.Devices;
using Localization;
using MonoMac.Foundation;

namespace RenmeRia.Controllers.index
{
    public class DeviceImage : HtmlControls.Image, IEventsUser
    {
        #region Local data
        /// <summary>
        /// Static, so every instance shares it and the most recent update from any instance wins;
        /// it stays 0 until an image has been loaded.
        /// </summary>
        private static int _ImgHeight;
        #endregion

        #region Constructors

        public DeviceImage(DomElement bound)
            : base(bound)
        {
            
        }

        #endregion

        #region Public Properties

        public static int ImgHeight
        {
            get
            {
                return _ImgHeight;
            }
        }

        #endregion

        #region Protected Events and Methods

        protected override void HandlePostBind(DomDocument document)
        {
            EventController.Instance.ProfileChanged += new EventHandler<ProfileChangedEventArgs>(HandleEventControllerInstanceProfileChanged);
            EventController.Instance.DeviceChanged += new EventHandler<DeviceChangedEventArgs>(HandleEventControllerInstanceDeviceChanged);
            EventController.Instance.OnLJoystickIndexChanged += new EventHandler<ComboBoxIndexChangedEventArgs>(HandleOnLJoystickIndexChanged);
            EventController.Instance.OnRJoystickIndexChanged += new EventHandler<ComboBoxIndexChangedEventArgs>(HandleOnRJoystickIndexChanged);
            EventController.Instance.OnFREETabChanged += new EventHandler<FreeTabs.FreeTabsEventArgs>(HandleOnFREETabChanged);
        }

        #endregion

        #region Private methods

        void HandleOnFREETabChanged(object sender, FreeTabs.FreeTabsEventArgs e)
        {
            // Picture index by tab: Buttons uses 0, LJoystick uses LeftJoystickType, and RJoystick
            // uses RightJoystickType + 3. Any other tab, or settings that are not FREESettings,
            // leaves the image unchanged.
            switch (e.Tab)
            {
                case FreeTabs.FreeTabsEnum.Buttons:
                    UpdateDeviceImage(EventController.Instance.Device);
                    break;
                case FreeTabs.FreeTabsEnum.LJoystick:
                    FREESettings DeviceFreeSettings = EventController.Instance.Profile.Profile.Settings as FREESettings;
                    if (DeviceFreeSettings != null)
                    {
                        UpdateDeviceImage(EventController.Instance.Device, DeviceFreeSettings.LeftJoystickType);
                    }
                    break;
                case FreeTabs.FreeTabsEnum.RJoystick:
                    FREESettings FreeSettings = EventController.Instance.Profile.Profile.Settings as FREESettings;
                    if (FreeSettings != null)
                    {
                        // For example, RightJoystickType 1 selects picture index 4.
                        UpdateDeviceImage(EventController.Instance.Device, FreeSettings.RightJoystickType + 3);
                    }
                    break;
            }
        }

        private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            // An event carrying an empty device ID is ignored; UpdateDeviceImage repeats the same
            // check for its other callers.
            if (e.Item.ID == Guid.Empty)
            {
                return;
            }

            UpdateDeviceImage(e.Item);
        }

        private void HandleEventControllerInstanceProfileChanged(object s, ProfileChangedEventArgs e)
        {
            // A null profile is ignored; any other profile resets the current device to picture
            // index 0.
            if (e.Item == null)
            {
                return;
            }

            UpdateDeviceImage(EventController.Instance.Device);
        }

        private void UpdateDeviceImage(DeviceInfoStruct deviceInfo)
        {
           UpdateDeviceImage(deviceInfo, 0);
        }

        private void UpdateDeviceImage(DeviceInfoStruct deviceInfo, int picIndex)
        {
            // An empty device ID leaves the image and ImgHeight unchanged.
            if (deviceInfo.ID == Guid.Empty)
            {
                return;
            }
            DeviceImg.ImageData deviceInfoWithPicPath = DeviceImg.GetAndCacheImageData(deviceInfo.ID, picIndex);
            Width = deviceInfoWithPicPath.Size.Width;
            Height = deviceInfoWithPicPath.Size.Height;
            // Records the height that was requested, whereas the Height getter reads the rendered
            // clientHeight through script.
            _ImgHeight = deviceInfoWithPicPath.Size.Height;
            Src = deviceInfoWithPicPath.Path;
        }

        void HandleOnRJoystickIndexChanged(object sender, ComboBoxIndexChangedEventArgs e)
        {
            // Right joystick combo item 0 maps to picture index 4, item 1 to 5, and so on.
            var newIndex = e.Item + 4;
            UpdateDeviceImage(EventController.Instance.Device, newIndex); 
        }

        void HandleOnLJoystickIndexChanged(object sender, ComboBoxIndexChangedEventArgs e)
        {
            // Left joystick combo item 0 maps to picture index 1.
            int newIndex = e.Item + 1;
            UpdateDeviceImage(EventController.Instance.Device, newIndex);
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegate equality compares the target
        /// and the method, so each call detaches the handler that HandlePostBind added.
        /// </summary>
        public void UnregisterEvents()
        {
            EventController.Instance.ProfileChanged -= new EventHandler<ProfileChangedEventArgs>(HandleEventControllerInstanceProfileChanged);
            EventController.Instance.DeviceChanged -= new EventHandler<DeviceChangedEventArgs>(HandleEventControllerInstanceDeviceChanged);
            EventController.Instance.OnLJoystickIndexChanged -= new EventHandler<ComboBoxIndexChangedEventArgs>(HandleOnLJoystickIndexChanged);
            EventController.Instance.OnRJoystickIndexChanged -= new EventHandler<ComboBoxIndexChangedEventArgs>(HandleOnRJoystickIndexChanged);
            EventController.Instance.OnFREETabChanged -= new EventHandler<FreeTabs.FreeTabsEventArgs>(HandleOnFREETabChanged);
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // Subscriptions are made once per Bind; binding again without calling UnregisterEvents
            // would subscribe every handler a second time.
            HandlePostBind(document);
        }
        #endregion


    }
}
