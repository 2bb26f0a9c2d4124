/*
 * Edits the mouse plugin settings of a WoW Gold device through four controls: sliders for CPI and
 * polling rate, and drop-downs for intensity and effect. On a profile or device change for such a
 * device, it loads the profile's settings, creating defaults when they are missing or of another
 * type, and converts each stored code to a control position. Any later user change converts the
 * positions back through Save, hands the result to EventController and enables save and cancel.
 * While loading, a flag makes the handler ignore the change events raised by filling the controls.
 */
using System;
using DriverCommunication;
using MonoMac.WebKit;
using IxreRia;
using IxreRia.BLManager.Entities;
using RenmeRia.HtmlControls;
using Utilities;
using WoWGoldPlugin;

namespace RenmeRia.Controllers.index
{
    public class WoWGESettings : CustomPanel, IEventsUser, IEditor<MousePluginSettings>
    {
        #region Fields

        /// <summary>
        /// The settings object last loaded from a profile; as MousePluginSettings is used with as,
        /// this is the same instance the profile holds.
        /// </summary>
        private MousePluginSettings _CurrentSettings;

        private Label labelCpi;
        private ScrollComponent cpi;
        private Label labelAutoGenPollingRate2;
        private ScrollComponent pollingRate;
        private Label labelIllumination;
        private Label labelAutoGenINTENSITY2;
        private DropDownButtonCMB intensity;
        private Label labelAutoGenILLUMINATION2;
        private DropDownButtonCMB effect;
        /// <summary>
        /// True only while Load writes control values, so the OnChange events those writes raise
        /// don't mark the profile as edited.
        /// </summary>
        private bool _IgnoreSettingsStateChange = false;

        #endregion Fields

        public WoWGESettings(DomElement bound)
            : base(bound)
        {
        }

        #region Events

        public event EventHandler OnChange;

        #endregion Events

        protected override void HandlePostBind(DomDocument document)
        {
            EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;

            // Subscribed after Bind has filled these fields. All four controls share one handler,
            // which rebuilds the whole settings object.
            cpi.OnChange += HandleSettingsChanges;
            intensity.OnChange += HandleSettingsChanges;
            effect.OnChange += HandleSettingsChanges;
            pollingRate.OnChange += HandleSettingsChanges;
        }

        private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            DeviceInfoStruct info = e.Item;

            if (info.ID == Guid.Empty)
                return;

            // The load is skipped for other device types, so only WoW Gold devices are edited
            // here.
            if (!BusDriverWrapper.DeviceIsWoWGold(new DeviceHID(e.Item.PhysicalID)))
                return;

            // A device change reloads the controller's current profile, which may be null; in that
            // case LoadProfileSettings does nothing.
            MasterProfile masterProfile = EventController.Instance.Profile;
            LoadProfileSettings(masterProfile);
        }

        private void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
        {
            if (e.Item == null)
                return;

            if (!BusDriverWrapper.DeviceIsWoWGold(new DeviceHID(e.Item.Profile.Device.PhysicalID)))
                return;

            MasterProfile masterProfile = e.Item;
            LoadProfileSettings(masterProfile);
        }

        private void LoadProfileSettings(MasterProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            // A missing or other-typed settings object is replaced with defaults on the profile
            // itself, so the profile changes before anything is saved.
            if (profile.Profile.Settings == null || !(profile.Profile.Settings is MousePluginSettings))
            {
                profile.Profile.Settings = CreateDefault();
            }

            _CurrentSettings = profile.Profile.Settings as MousePluginSettings;

            Load(_CurrentSettings);
        }

        private void HandleSettingsChanges(object sender, ControlEventHandlerArgs e)
        {
            if (_IgnoreSettingsStateChange)
                return;

            EventController.Instance.EditedSettings = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            // Each change sends a complete new settings object built from all four controls, not
            // just the one that changed.
            EventController.Instance.ProfileSettings = Save();
        }

        public void Load(MousePluginSettings settings)
        {
            if (settings == null)
                return;

            // Control positions index these tables: position 0 is 400 CPI or 125 Hz, and position
            // 3 is 3200 CPI or 1000 Hz.
            cpi.ValueTable = new int[] { 400, 800, 1600, 3200 };
            pollingRate.ValueTable = new int[] { 125, 250, 500, 1000 };

            _IgnoreSettingsStateChange = true;
            // Save and cancel are disabled and the edited flag is cleared, because freshly loaded
            // values match the profile.
            EventController.Instance.SetEnableSaveCancelState(false);
            EventController.Instance.EditedSettings = false;

            cpi.Value = SettingsCpiToCpiScrollBarValue(settings.CPI);
            effect.Value = SettingsLedPulsationToEffectScrollBarValue(settings.LedPulsation);
            intensity.Value = SettingsLedIntensityToIntensityScrollBarValue(settings.LedIntensity);
            pollingRate.Value = SettingsPollingRateToPollingRateScrollBarValue(settings.PollingRate);

            _IgnoreSettingsStateChange = false;
                                                                                                                 
            // This runs after the flag is cleared; the loaded object itself, not a new one from
            // Save, becomes ProfileSettings.
            EventController.Instance.ProfileSettings = settings;
        }

        /// <summary>
        /// Stored CPI codes run opposite to slider positions: code 1 is position 3 (3200), and code
        /// 4 is position 0 (400). Any other code, including 0, falls back to position 2, which is
        /// 1600.
        /// </summary>
        private int SettingsCpiToCpiScrollBarValue(uint settingsCpi)
        {
            switch (settingsCpi)
            {

                case 1:
                    return 3;
                case 2:
                    return 2;
                case 3:
                    return 1;
                case 4:
                    return 0;

            }
            
            return 2;
        }

        private int SettingsLedPulsationToEffectScrollBarValue(uint ledPulsation)
        {
            // Stored values 1 to 4 become positions 0 to 3. A value of 0 gives -1, and anything
            // above 4 gives 4 or more, so either falls back to position 1. Intensity below uses
            // the same shift with fallback 3.
            return GetValueIfInRangeOrDefaultValue(0, 3, (int)ledPulsation - 1, 1);
        }

        private int SettingsLedIntensityToIntensityScrollBarValue(uint ledIntensity)
        {
            return GetValueIfInRangeOrDefaultValue(0, 3, (int)ledIntensity - 1, 3);
        }

        private int GetValueIfInRangeOrDefaultValue(int min, int max, int value, int defaultValue)
        {
            bool inRange = min <= value && value <= max;
            return inRange ? value : defaultValue;
        }

        /// <summary>
        /// It uses the same reversed coding as CPI: code 1 is position 3 (1000 Hz), and code 4 is
        /// position 0 (125 Hz). An unknown code falls back to position 3.
        /// </summary>
        private int SettingsPollingRateToPollingRateScrollBarValue(uint settingsPollingRate)
        {
            switch (settingsPollingRate)
            {

                case 1:
                    return 3;
                case 2:
                    return 2;
                case 3:
                    return 1;
                case 4:
                    return 0;

            }

            return 3;
        }

        public MousePluginSettings Create()
        {
            SystemOutput.WriteLine("Settings created wowgemouse");
            return CreateDefault();
        }

        public static MousePluginSettings CreateDefault()
        {
            SystemOutput.WriteLine("Settings created default wowgemouse");
            return new MousePluginSettings();
        }

        public MousePluginSettings Save()
        {
            // Each control position is converted back to a stored code. For positions 0 to 3 these
            // conversions invert the Load ones; for example, CPI position 1 gives code 3, which
            // Load maps back to position 1.
            MousePluginSettings theResult = new MousePluginSettings(IntensityScrollBarValueToSettingsLedIntensity(intensity.Value),
                                                                    EffectScrollBarValueToToSettingsLedPulsation(effect.Value),
                                                                    CpiScrollBarValueToSettingsCpi(cpi.Value),
                                                                    PollingRateScrollBarValueToSettingsPollingRate(pollingRate.Value));
            SystemOutput.WriteLine("Saved settings {0}", theResult.ToString());
            return theResult;
        }

        private uint IntensityScrollBarValueToSettingsLedIntensity(int intensityScrollBarValue)
        {
            return (uint)(intensityScrollBarValue + 1);
        }

        private uint EffectScrollBarValueToToSettingsLedPulsation(int effectScrollBarValue)
        {
            return (uint)(effectScrollBarValue + 1);
        }

        private uint CpiScrollBarValueToSettingsCpi(int cpiScrollBarValue)
        {
            switch (cpiScrollBarValue)
            {

                case 0:
                    return 4;
                case 1:
                    return 3;
                case 2:
                    return 2;
                case 3:
                    return 1;
                // An unknown position gives code 2, the same 1600 CPI that Load uses as its
                // fallback.
                default:
                    return 2;

            }
        }

        private uint PollingRateScrollBarValueToSettingsPollingRate(int pollingRateScrollBarValue)
        {
            switch (pollingRateScrollBarValue)
            {

                case 0:
                    return 4;
                case 1:
                    return 3;
                case 2:
                    // Position 3 and any out-of-range position give code 1, which Load turns back
                    // into position 3.
                    return 2;
                default:
                    return 1;

            }
        }

        public bool IsValid()
        {
            return true;
        }

        public void UnregisterEvents()
        {
            // Removes only the two EventController handlers added in HandlePostBind; the four
            // control handlers stay attached.
            EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
            EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // Every field is resolved before HandlePostBind subscribes to the four controls'
            // OnChange events.
            labelCpi = ControlExtensions.AddRequiredField<Label>(this, document, bound, "Label", "labelCpi");
            cpi = ControlExtensions.AddRequiredField<ScrollComponent>(this, document, bound, "ScrollComponent", "cpi");
            labelAutoGenPollingRate2 = ControlExtensions.AddRequiredField<Label>(this, document, bound, "Label", "labelAutoGenPollingRate2");
            pollingRate = ControlExtensions.AddRequiredField<ScrollComponent>(this, document, bound, "ScrollComponent", "pollingRate");
            labelIllumination = ControlExtensions.AddRequiredField<Label>(this, document, bound, "Label", "labelIllumination");
            labelAutoGenINTENSITY2 = ControlExtensions.AddRequiredField<Label>(this, document, bound, "Label", "labelAutoGenINTENSITY2");
            intensity = ControlExtensions.AddRequiredField<DropDownButtonCMB>(this, document, bound, "DropDownButtonCMB", "intensity");
            labelAutoGenILLUMINATION2 = ControlExtensions.AddRequiredField<Label>(this, document, bound, "Label", "labelAutoGenILLUMINATION2");
            effect = ControlExtensions.AddRequiredField<DropDownButtonCMB>(this, document, bound, "DropDownButtonCMB", "effect");
            HandlePostBind(document);
        }
    }
}
