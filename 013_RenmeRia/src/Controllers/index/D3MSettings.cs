/*
 * Edits the CPI LED, polling rate and illumination settings of D3 mouse profiles through controls
 * bound from HTML. After binding, HandlePostBind subscribes to control changes and to device and
 * profile events of EventController. When a D3 device or profile becomes current,
 * LoadProfileSettings writes its settings into the controls. User edits rebuild a settings object
 * through Save and publish it to EventController. Load and Save convert between stored values and
 * control values by shifting the two drop-down values by one.
 */
using BoneSoft.CSS;
using DriverCommunication;
using D3MousePlugin;
using MonoMac.Foundation;
using MonoMac.WebKit;
using IxreRia;
using RenmeRia.HtmlControls;
using Utilities;

namespace RenmeRia.Controllers.index
{
    public class D3MSettings : CustomPanel, IEditor<D3MousePluginSettings>, IEventsUser
    {
        /// <summary>
        /// Set only around the control assignments in Load, so that changes raised by those
        /// assignments do not mark the profile as edited.
        /// </summary>
        bool _IgnoreSettingsStateChange = false;

        private D3MousePluginSettings _CurrentSettings;

        //HTML Components
        #pragma warning disable 649
        private Label labelCpi;
        private Label labelAutoGenLEDOFF2;
        private ScrollComponent ledOff;
        private Label labelAutoGenLEDON2;
        private ScrollComponent ledOn;
        private Label labelPollingRate;
        private ScrollComponent pollingRate;
        private Label labelIllumination;
        private Label labelAutoGenINTENSITY2;
        private DropDownButtonCMB intensity;
        private Label labelAutoGenILLUMINATION2;
        private DropDownButtonCMB effect;
        #pragma warning restore

        /// <summary>
        /// Initializes a new instance of the <see cref="RenmeRia.Controllers.index.D3MSettings"/> class.
        /// </summary>
        /// <param name="bound">Bound.</param>
        public D3MSettings(DomElement bound) : base(bound)
        {
        }
        
        public event System.EventHandler OnChange;
        
        /// <summary>
        /// Subscribes to the singleton's events; UnRegisterGlobalEvents undoes exactly these two
        /// subscriptions.
        /// </summary>
        public void RegisterGlobalEvents()
        {
            EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;
            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
        }

        /// <summary>
        /// Runs from Bind after all control fields are assigned, since it attaches handlers to
        /// them.
        /// </summary>
        protected override void HandlePostBind(DomDocument document)
        {
            RegisterGlobalEvents();
            pollingRate.OnChange += HandleChanges;
            ledOff.OnChange += HandleChanges;
            ledOn.OnChange += HandleChanges;
            intensity.OnChange += HandleChanges;
            effect.OnChange += HandleChanges;
        }

        private void HandleDefaultButtonClick(object sender, ControlEventHandlerArgs e)
        {
            Load(_CurrentSettings);
        }

        /// <summary>
        /// Returns while Load is filling the controls. Otherwise it flags the edit, enables save
        /// and cancel, and publishes a snapshot built from every control.
        /// </summary>
        private void HandleChanges(object sender, ControlEventHandlerArgs e)
        {
            if (_IgnoreSettingsStateChange) return;
            EventController.Instance.EditedSettings = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            EventController.Instance.ProfileSettings = Save();
        }

        private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            IxreRia.BLManager.Entities.DeviceInfoStruct device = e.Item;

            // Ignores an empty device ID and devices that are not D3. For a match, it loads the
            // profile EventController currently holds.
            if (device.ID == System.Guid.Empty || !DriverCommunication.BusDriverWrapper.DeviceIsD3(new DeviceHID(e.Item.PhysicalID)))
                return;

            IxreRia.BLManager.Entities.MasterProfile profile = EventController.Instance.Profile;
            LoadProfileSettings(profile);
        }

        private void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
        {
            // Stops on a null profile or a non-D3 device before touching any settings.
            if (e.Item == null || !DriverCommunication.BusDriverWrapper.DeviceIsD3(new DeviceHID(e.Item.Profile.Device.PhysicalID)))
                return;

            IxreRia.BLManager.Entities.MasterProfile profile = e.Item;
            LoadProfileSettings(profile);
        }

        /// <summary>
        /// Settings that are missing or of another type are replaced with defaults on the profile
        /// itself, and that object is then cached and loaded.
        /// </summary>
        private void LoadProfileSettings(IxreRia.BLManager.Entities.MasterProfile profile)
        {
            if (profile == null) return;
            if (profile.Profile.Settings == null || !(profile.Profile.Settings is D3MousePluginSettings))
            {
                profile.Profile.Settings = CreateDefault();
            }
            _CurrentSettings = (D3MousePluginSettings)profile.Profile.Settings;
            Load(_CurrentSettings);
        }

        #region IEditor implementation

        /// <summary>
        /// Load the specified settings.
        /// </summary>
        /// <param name="settings">Settings.</param>
        public void Load(D3MousePluginSettings settings)
        {
            // A null argument leaves the controls and EventController untouched.
            if (settings == null) return;

            // The slider ranges and table are reapplied on every load, before any value is
            // assigned.
            pollingRate.ValueTable = new int[] {125, 250, 500, 1000};

            ledOn.MinValue = 1;
            ledOn.MaxValue = 57;
            ledOn.ValueMultiplier = 100;
            ledOff.MinValue = 1;
            ledOff.MaxValue = 57;
            ledOff.ValueMultiplier = 100;

            // The ranges above are set before this flag, so only the value assignments below run
            // with change handling suppressed.
            _IgnoreSettingsStateChange = true;
            EventController.Instance.SetEnableSaveCancelState(false);
            EventController.Instance.EditedSettings = false;

            // ledOff reads CpiLed1On and ledOn reads CpiLed2Off. Save passes ledOff.Value then
            // ledOn.Value as its first two constructor arguments, so keep both mappings in step.
            ledOff.Value = (int)settings.CpiLed1On;
            ledOn.Value = (int)settings.CpiLed2Off;
            // Stored intensity and pulsation are one higher than the drop-down values. For
            // example, a stored 3 shows as 2, and Save adds the 1 back.
            intensity.Value = (int)settings.Illumnationuintensity - 1;
            effect.Value = (int)settings.IllumnationPulsation - 1;
            pollingRate.Value = (int)settings.PollingRate;
	        
            _IgnoreSettingsStateChange = false;
	        
            // Publishes the loaded object itself, so EventController holds the same instance the
            // profile holds until the next edit replaces it with a Save snapshot.
            EventController.Instance.ProfileSettings = settings;
        }

        /// <summary>
        /// Create this instance.
        /// </summary>
        public D3MousePluginSettings Create()
        {
            // Logs, then delegates to CreateDefault, which logs again.
            SystemOutput.WriteLine("Settings created d3mouse");
            return CreateDefault();
        }

        public static D3MousePluginSettings CreateDefault()
        {
            SystemOutput.WriteLine("Settings created Default");
            return new D3MousePluginSettings();
        }
        /// <summary>
        /// Save this instance.
        /// </summary>
        public D3MousePluginSettings Save()
        {
            // The uint casts take the control values as they are, and the +1 undoes the shift
            // applied in Load.
            D3MousePluginSettings tempSettings = new D3MousePluginSettings((uint)(ledOff.Value), (uint)(ledOn.Value), (uint)(pollingRate.Value), (uint)(intensity.Value + 1), (uint)(effect.Value + 1));
            SystemOutput.WriteLine("Saved settings {0}", tempSettings.ToString());
            return tempSettings;
        }

        /// <summary>
        /// Determines if the settings of the editor are valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool IsValid()
        {
            return true;
        }

        public void UnregisterEvents()
        {
            // Only the EventController subscriptions are removed here.
            UnRegisterGlobalEvents();
        }

        public void UnRegisterGlobalEvents()
        {
            EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
            EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
        }

        #endregion

        #region PanelDynamics implementation

        /// <summary>
        /// Bind the panel on the specified document.
        /// </summary>
        /// <param name="document">Document.</param>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            labelCpi = AddRequiredField<Label>(document, Bound, "Label", "labelCpi");
            labelAutoGenLEDOFF2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenLEDOFF2");
            ledOff = AddRequiredField<ScrollComponent>(document, Bound, "ScrollComponent", "ledOff");
            labelAutoGenLEDON2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenLEDON2");
            ledOn = AddRequiredField<ScrollComponent>(document, Bound, "ScrollComponent", "ledOn");
            labelPollingRate = AddRequiredField<Label>(document, Bound, "Label", "labelPollingRate");
            pollingRate = AddRequiredField<ScrollComponent>(document, Bound, "ScrollComponent", "pollingRate");
            labelIllumination = AddRequiredField<Label>(document, Bound, "Label", "labelIllumination");
            labelAutoGenINTENSITY2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenINTENSITY2");
            intensity = AddRequiredField<DropDownButtonCMB>(document, Bound, "DropDownButtonCMB", "intensity");
            labelAutoGenILLUMINATION2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenILLUMINATION2");
            effect = AddRequiredField<DropDownButtonCMB>(document, Bound, "DropDownButtonCMB", "effect");
            // Must follow the field assignments above, because HandlePostBind attaches handlers to
            // these controls.
            HandlePostBind(document);
        }

        #endregion
    }
}
