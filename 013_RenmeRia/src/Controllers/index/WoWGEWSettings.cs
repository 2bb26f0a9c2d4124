namespace RenmeRia.Controllers.index
{
    using System;
    using System.Linq;

    using MonoMac.Foundation;
    using MonoMac.WebKit;

    using IxreRia;
    using IxreRia.BLManager.Entities;
    using DriverCommunication;
    using RenmeRia.HtmlControls;
    using Utilities;
    using WoWWirelessPlugin;

    /// <summary>
    /// Settings controller for the WoWGE
    /// </summary>
    public class WoWGEWSettings : CustomPanel, IEditor<MousePluginSettings>
    {
        Label labelCpi;
        Label labelAutoGenLEDOFF2;
        ScrollComponent cpi1;
        Label labelAutoGenLEDON2;
        ScrollComponent cpi2;
        Label labelAutoGenPollingRate2;
        ScrollComponent pollingRate;
        Label labelIllumination;
        Label labelAutoGenINTENSITY2;
        DropDownButtonCMB intensity;
        Label labelAutoGenILLUMINATION2;
        DropDownButtonCMB effect;
        Label labelLiftDistance;
        Label liftDistanceLabel;
        DropDownButtonCMB liftDistance;
        Label labelMaintenance;
        Button resetDeviceButton;

        // A reference to the current settings
        MousePluginSettings _CurrentSettings;

        bool _IgnoreSettingsStateChange = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="WoWGEWSettings"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public WoWGEWSettings(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// Raised when a control value has changed and is applied to the device.
        /// </summary>
        public event EventHandler OnChange;

        /// <summary>
        /// Called when the control is bound to the DOM.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            // Each lookup names the DOM id the page must provide, so renaming an element in the
            // HTML means renaming it here too.
            labelCpi = AddRequiredField<Label>(document, bound, "Label", "labelCpi");
            labelAutoGenLEDOFF2 = AddRequiredField<Label>(document, bound, "Label", "labelAutoGenLEDOFF2");
            cpi1 = AddRequiredField<ScrollComponent>(document, bound, "ScrollComponent", "cpi1");
            labelAutoGenLEDON2 = AddRequiredField<Label>(document, bound, "Label", "labelAutoGenLEDON2");
            cpi2 = AddRequiredField<ScrollComponent>(document, bound, "ScrollComponent", "cpi2");
            labelAutoGenPollingRate2 = AddRequiredField<Label>(document, bound, "Label", "labelAutoGenPollingRate2");
            pollingRate = AddRequiredField<ScrollComponent>(document, bound, "ScrollComponent", "pollingRate");
            labelIllumination = AddRequiredField<Label>(document, bound, "Label", "labelIllumination");
            labelAutoGenINTENSITY2 = AddRequiredField<Label>(document, bound, "Label", "labelAutoGenINTENSITY2");
            intensity = AddRequiredField<DropDownButtonCMB>(document, bound, "DropDownButtonCMB", "intensity");
            labelAutoGenILLUMINATION2 = AddRequiredField<Label>(
                document, bound, "Label", "labelAutoGenILLUMINATION2");
            effect = AddRequiredField<DropDownButtonCMB>(document, bound, "DropDownButtonCMB", "effect");
            labelLiftDistance = AddRequiredField<Label>(document, bound, "Label", "labelLiftDistance");
            liftDistanceLabel = AddRequiredField<Label>(document, bound, "Label", "liftDistanceLabel");
            liftDistance = AddRequiredField<DropDownButtonCMB>(document, bound, "DropDownButtonCMB", "liftDistance");
            labelMaintenance = AddRequiredField<Label>(document, bound, "Label", "labelMaintenance");
            resetDeviceButton = AddRequiredField<Button>(document, bound, "Button", "resetDeviceButton");

            // Fields are assigned before post-bind because HandlePostBind subscribes to events on
            // them and would fail on unassigned fields.
            HandlePostBind(document);
        }

        /// <summary>
        /// Called after the control's fields have been bound.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void HandlePostBind(DomDocument document)
        {
            EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;

            // Every editable control funnels into one handler, so any change marks the profile
            // edited and rebuilds the settings from all controls.
            this.cpi1.OnChange += this.HandleSettingsChanges;
            this.cpi2.OnChange += this.HandleSettingsChanges;
            this.intensity.OnChange += this.HandleSettingsChanges;
            this.effect.OnChange += this.HandleSettingsChanges;
            this.pollingRate.OnChange += this.HandleSettingsChanges;
            this.liftDistance.OnChange += this.HandleSettingsChanges;

            this.resetDeviceButton.Click += this.HandleDefaultButtonClick;
        }

        /// <summary>
        /// Create the settings with default values when the settings were reset.
        /// </summary>
        /// <param name="sender">
        /// The sender of this request.
        /// </param>
        /// <param name="e">
        /// Empty event args.
        /// </param>
        private void HandleDefaultButtonClick(object sender, EventArgs e)
        {
            // Load suppresses change handling and disables save/cancel, so the explicit call below
            // is what marks the reset defaults as an unsaved edit.
            Load(CreateDefault());

            HandleSettingsChanges(this, null);
        }

        /// <summary>
        /// Handle the event raised by the <see cref="EventController"/> when the profile changes.
        /// If the new selected device is a wowGE we should reload its settings; otherwise, ignore.
        /// </summary>
        /// <param name="sender">
        /// The sender of this request.
        /// </param>
        /// <param name="e">
        /// The profile for the selected device.
        /// </param>
        void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
        {
            // A profile change with no item leaves the panel showing the previous settings.
            if (e.Item == null)
            {
                return;
            }

            // Only wireless devices are reloaded here; profiles of other devices leave this panel
            // untouched.
            if (BusDriverWrapper.DeviceIsWoWWireless(new DeviceHID(e.Item.Profile.Device.PhysicalID)))
            {
                var profile = e.Item;
                LoadProfileSettings(profile);
            }
        }

        /// <summary>
        /// Handle the event raised by the <see cref="EventController" /> when the device changes.
        /// If the new selected device is a wowGE we should reload its settings; otherwise, ignore.
        /// </summary>
        /// <param name="sender">
        /// The sender of this request.
        /// </param>
        /// <param name="e">
        /// The device for the selected device.
        /// </param>
        private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            // Do nothing if we're not ready yet
            if (e.Item.ID == Guid.Empty)
            {
                return;
            }

            // Do nothing if device doesn't have a physical ID
            if (e.Item.PhysicalID == null)
            {
                return;
            }

            // Do nothing if device is not wowge
            if (!BusDriverWrapper.DeviceIsWoWWireless(new DeviceHID(e.Item.PhysicalID)))
            {
                return;
            }

            // The device event carries no profile, so the controller's current profile is used;
            // LoadProfileSettings ignores it when null.
            var profile = EventController.Instance.Profile;
            LoadProfileSettings(profile);
        }

        /// <summary>
        /// Loads the settings from the profile of the selected device; default settings are created when the
        /// profile holds none.
        /// </summary>
        /// <param name="profile">
        /// The loaded <see cref="MasterProfile"/> of the selected device.
        /// </param>
        private void LoadProfileSettings(MasterProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            // A missing or foreign settings object is replaced in the profile itself, so the
            // profile holds the defaults afterwards.
            if (profile.Profile.Settings == null || !(profile.Profile.Settings is MousePluginSettings))
            {
                profile.Profile.Settings = CreateDefault();
            }

            _CurrentSettings = (MousePluginSettings)profile.Profile.Settings;

            Load(_CurrentSettings);
        }

        /// <summary>
        /// Fire the save/cancel event when the settings one one of the components have changed.
        /// </summary>
        /// <param name="sender">
        /// The sender of this request.
        /// </param>
        /// <param name="e">
        /// The parameters of the control event
        /// </param>
        void HandleSettingsChanges(object sender, ControlEventHandlerArgs e)
        {
            // Set while Load assigns control values, so filling the controls does not count as a
            // user edit.
            if (_IgnoreSettingsStateChange)
            {
                return;
            }

            EventController.Instance.EditedSettings = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            // The published settings are a fresh object built from the controls, not the instance
            // that was loaded.
            EventController.Instance.ProfileSettings = Save();
        }

        /// <summary>
        /// Loads the specified settings.
        /// </summary>
        /// <param name="settings">
        /// A reference to the settings that should be loaded.
        /// </param>
        public void Load(MousePluginSettings settings)
        {
            if (settings == null)
            {
                settings = CreateDefault();
            }

            // Must be set before any control value is assigned below and cleared after the last
            // one; a throw in between leaves edits ignored.
            _IgnoreSettingsStateChange = true;

            // set min/max values for cpi1 and cpi2
            cpi1.MinValue = 1;
            // Stored CPI is a step count from 1 to 82; the multiplier shows it scaled, so step 16
            // displays as 1600.
            cpi1.MaxValue = 82;
            cpi1.ValueMultiplier = 100;

            cpi2.MinValue = 1;
            cpi2.MaxValue = 82;
            cpi2.ValueMultiplier = 100;

            // Index order of this table is the scrollbar position, so positions 0 to 3 map to 125,
            // 250, 500 and 1000.
            this.pollingRate.ValueTable = new[] { 125, 250, 500, 1000 };

            // Set the save/cancel state to disabled and reset the edited setting flag.
            EventController.Instance.SetEnableSaveCancelState(false);
            EventController.Instance.EditedSettings = false;

            // Load the polling rate
            int i = ConvertPollingRateToScrollbarValue(settings.PollingRate);
            pollingRate.Value = i;

            // Load the cpi1, check if within range
            i = (int)settings.CPI1;
            // Out-of-range stored values fall back to step 16 instead of failing, so a corrupted
            // profile still loads.
            if (i < 1 || i > 82)
            {
                // invalid, set default
                i = 16;
            }

            // Load the cpi2, check if within range
            cpi1.Value = i;
            i = (int)settings.CPI2;
            if (i < 1 || i > 82)
            {
                // invalid, set default
                i = 16;
            }

            cpi2.Value = i;

            // Load the LED intensity
            i = (int)settings.LedIntensity - 1;
            // Stored intensity is 1-based while the drop-down is 0-based; stored 4 becomes index
            // 3, and Save adds the 1 back.
            if (i < 0 || i > 3)
            {
                // invalid, set default
                i = 3;
            }

            intensity.Value = i;

            // Load the LED effects
            i = (int)settings.LedPulsation - 1;
            // Same 1-based to 0-based shift as intensity; invalid values fall back to index 1,
            // which is stored 2.
            if (i < 0 || i > 3)
            {
                // invalid, set default
                i = 1;
            }

            effect.Value = i;

            // Load the lift distance, check if within range
            i = (int)settings.LiftDistance - 1;
            // Lift distance allows five stored values, 1 to 5, mapped to indices 0 to 4; invalid
            // falls back to index 2.
            if (i < 0 || i > 4)
            {
                // invalid, set default
                i = 2;
            }

            liftDistance.Value = i;

            _IgnoreSettingsStateChange = false;

            // Load into the profile
            EventController.Instance.ProfileSettings = settings;
        }

        /// <summary>
        /// Converts the polling rate to a scrollbar value.
        /// </summary>
        /// <param name="value">
        /// The value for the polling rate.
        /// </param>
        /// <returns>
        /// A converted scrollbar value with the polling rate.
        /// </returns>
        private int ConvertPollingRateToScrollbarValue(UInt32 value)
        {
            // convert the given value to the scroll bar value
            switch (value)
            {
                // Stored rate codes run opposite to scrollbar positions; this must stay the exact
                // inverse of ConvertScrollbarValueToPollingRate.
                case 1: // 1000Hz
                    return 3;
                case 2: // 500Hz
                    return 2;
                case 3: // 250Hz
                    return 1;
                case 4: // 125Hz
                    return 0;
                default: // unknown, set to 1000Hz
                    return 3;
            }
        }

        /// <summary>
        /// Converts a scrollbar value to the polling rate.
        /// </summary>
        /// <param name="value">
        /// The value for the scrollbar.
        /// </param>
        /// <returns>
        /// A valid polling rate value based on a scrollbar value.
        /// </returns>
        private UInt32 ConvertScrollbarValueToPollingRate(int value)
        {
            // convert the given scroll bar value to the polling rate
            switch (value)
            {
                // Inverse of ConvertPollingRateToScrollbarValue; any position outside 0 to 3 is
                // saved as code 1.
                case 0: // 125Hz
                    return 4;
                case 1: // 250Hz
                    return 3;
                case 2: // 500Hz
                    return 2;
                case 3: // 1000Hz
                    return 1;
                default: // unknown, set to 1000Hz
                    return 1;
            }
        }

        /// <summary>
        /// Creates a default instance of the <see cref="MousePluginSettings"/>.
        /// </summary>
        /// <returns>
        /// A default instance of the <see cref="MousePluginSettings"/>.
        /// </returns>
        public MousePluginSettings Create()
        {
            SystemOutput.WriteLine("Settings created wireless wowgemouse");
            return CreateDefault();
        }

        /// <summary>
        /// Creates a default instance of the <see cref="MousePluginSettings"/>.
        /// </summary>
        /// <returns>
        /// A default instance of the <see cref="MousePluginSettings"/>.
        /// </returns>
        public static MousePluginSettings CreateDefault()
        {
            SystemOutput.WriteLine("Settings created default wireless wowgemouse");
            return new MousePluginSettings();
        }

        /// <summary>
        /// Saves the current configuration in a settings.
        /// </summary>
        /// <returns>
        /// A reference to the saved settings.
        /// </returns>
        public MousePluginSettings Save()
        {
            // Each +1 undoes the 0-based shift applied in Load, so Load followed by Save
            // round-trips valid values.
            var settings = new MousePluginSettings((uint)(intensity.Value + 1), (uint)(effect.Value + 1), (uint)cpi1.Value, (uint)cpi2.Value,  ConvertScrollbarValueToPollingRate(pollingRate.Value), (uint)(liftDistance.Value + 1));
            SystemOutput.WriteLine("Saved settings {0}", settings.ToString());

            return settings;
        }

        /// <summary>
        /// Determines whether the settings of the control are valid.
        /// </summary>
        /// <returns>
        /// Returns true if they are valid; otherwise false.
        /// </returns>
        public bool IsValid()
        {
            // No cross-field checks; range limits are enforced only when loading.
            return true;
        }
    }
}
