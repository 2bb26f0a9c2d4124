/*
 * Edits the equalizer, illumination and preset settings of D3HS headset profiles through controls
 * bound from the panel's HTML. Bind attaches the controls and then calls HandlePostBind, which
 * subscribes to control events and to the device and profile events of EventController. When a
 * matching device or profile becomes current, LoadProfileSettings pushes its D3HeadsetSettings
 * into the controls through Load. Any user edit goes through SetEditedState, which rebuilds a
 * settings object with Save and hands it to EventController. Equalizer sliders hold inverted
 * values, so Load and Save both pass them through Revert, and the two stay in step.
 */
using BoneSoft.CSS;
using DriverCommunication;
using D3HeadsetPlugin.D3;
using MonoMac.Foundation;
using MonoMac.WebKit;
using IxreRia;
using RenmeRia.HtmlControls;
using Utilities;
using System.Collections.Generic;

namespace RenmeRia.Controllers.index
{
	/// <summary>
	/// Class for the D3H settings.
	/// </summary>
	public class D3HSettings : CustomPanel, IEditor<D3HeadsetSettings>, IEventsUser
	{
		/// <summary>
		/// While true, control changes raised by Load's own assignments do not mark the profile as
		/// edited; Load sets it before filling the controls and clears it afterward.
		/// </summary>
		bool _IgnoreSettingsStateChange = false;

		/// <summary>
		/// Holds the settings object taken from the current profile's Settings, assigned only in
		/// LoadProfileSettings.
		/// </summary>
		private D3HeadsetSettings _CurrentSettings;

		//HTML Components
		#pragma warning disable 649
		private Label eqLabel;
		private Label labelAutoGen12dB3l;
		private Label labelAutoGen0dB2l;
		private Label labelAutoGen12dB4l;
		private VScrollComponent eq1;
		private VScrollComponent eq2;
		private VScrollComponent eq3;
		private VScrollComponent eq4;
		private VScrollComponent eq5;
		private Label labelAutoGen12dB3r;
		private Label labelAutoGen0dB2r;
		private Label labelAutoGen12dB4r;
		private Label labelEQPresets;
		private DropDownButtonCMB eqPresets;
		private Label labelIllumination;
		private Label labelAutoGenINTENSITY2;
		private DropDownButtonCMB intensity;
		private Label labelAutoGenILLUMINATION2;
		private DropDownButtonCMB effect;
		private Label labelMaintenance;
		private Button defaultButton;
		#pragma warning restore
		
		//EventHandler
		public event System.EventHandler OnChange;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenmeRia.Controllers.index.D3HSettings"/> class.
		/// </summary>
		/// <param name="bound">Bound.</param>
		public D3HSettings(DomElement bound) : base(bound)
		{
		}
		
		/// <summary>
		/// Bind calls this only after every control field is assigned, because it subscribes to
		/// their events. The global subscriptions last until UnregisterEvents is called.
		/// </summary>
		protected override void HandlePostBind(DomDocument document)
		{
			EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
			EventController.Instance.ProfileChanged += HandleEventControllerInstanceProfileChanged;

			//maintenance 
			defaultButton.IsEnabled = true;
			defaultButton.Click += new System.EventHandler<ControlEventHandlerArgs>(OnClickRestoreDefault);
			
			intensity.OnChange += HandleChanges;
			effect.OnChange += HandleChanges;
			
			eq1.OnChange += HandleChanges;
			eq2.OnChange += HandleChanges;
			eq3.OnChange += HandleChanges;
			eq4.OnChange += HandleChanges;
			eq5.OnChange += HandleChanges;
			// The preset drop-down has its own handler because choosing a preset rewrites all five
			// sliders instead of marking the preset as custom.
			eqPresets.OnChange += HandleEqPresetsOnChange;
		}

		/// <summary>
		/// Applies the mixer values of the chosen preset index from 0 to 5; any other index leaves
		/// the sliders unchanged. In both cases the profile is then marked as edited.
		/// </summary>
		private void HandleEqPresetsOnChange(object sender, ControlEventHandlerArgs e)
		{
			var presetIndex = ((DropDownButtonCMB) e.Ctl).Value;
			switch (presetIndex)
			{
				case 0://FLAT
					PresetMixer(50, 50, 50, 50, 50);
					break;
				case 1://BASS
					PresetMixer(42, 50, 57, 67, 74);
					break;
				case 2: //MID CUT
					PresetMixer(67, 57, 50, 57, 54);
					break;
				case 3://MID BOOST
					PresetMixer(60, 54, 50, 54, 60);
					break;
				case 4://SSE classic
					PresetMixer(33, 0, 84, 78, 78);
					break;
				case 5://CS:GO;
					PresetMixer(63, 70, 40, 60, 75);
					break;
			}
			
			SetEditedState();
		}

		/// <summary>
		/// Takes the five mixer values in stored form and writes them inverted to eq1..eq5. For
		/// example, BASS passes 42, which the first slider receives as "58".
		/// </summary>
		private void PresetMixer(int p1, int p2, int p3, int p4, int p5)
		{
			eq1.Value = Revert(p1).ToString();
			eq2.Value = Revert(p2).ToString();
			eq3.Value = Revert(p3).ToString();
			eq4.Value = Revert(p4).ToString();
			eq5.Value = Revert(p5).ToString();
		}

		/// <summary>
		/// Shared handler for slider, intensity and effect changes, and also called directly after
		/// restoring defaults.
		/// </summary>
		private void HandleChanges(object sender, ControlEventHandlerArgs e)
		{
			SetEditedState();
			
			if(e.Ctl is ScrollBar)
			{
				// Index 6 matches no case in HandleEqPresetsOnChange, so selecting it leaves the
				// slider values alone. This assignment is not guarded by
				// _IgnoreSettingsStateChange.
				eqPresets.Value = 6; //custom
			}
		}

		/// <summary>
		/// Does nothing while Load is filling the controls. Otherwise it flags the edit, enables
		/// save and cancel, and publishes a fresh snapshot.
		/// </summary>
		private void SetEditedState()
		{
			if (_IgnoreSettingsStateChange) return;
			EventController.Instance.EditedSettings = true;
			EventController.Instance.SetEnableSaveCancelState(true);
			// Save reads every control again, so ProfileSettings always reflects the full current
			// state and not only the control that changed.
			EventController.Instance.ProfileSettings = Save();
		}
		
		private void HandleEventControllerInstanceProfileChanged(object sender, ProfileChangedEventArgs e)
		{
			if (e.Item == null) return;
			// Profiles for other device kinds are ignored, so this panel never overwrites their
			// settings.
			if (DriverCommunication.BusDriverWrapper.DeviceIsD3HS(new DriverCommunication.DeviceHID(e.Item.Profile.Device.PhysicalID)))
			{
				IxreRia.BLManager.Entities.MasterProfile profile = e.Item;
				LoadProfileSettings(profile);
			}
		}
		
		private void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
		{
			IxreRia.BLManager.Entities.DeviceInfoStruct device = e.Item;

			// Returns when no device is selected (empty ID) or when the device is not a D3HS.
			// Otherwise it loads the profile EventController currently holds.
			if (device.ID == System.Guid.Empty || !DriverCommunication.BusDriverWrapper.DeviceIsD3HS(new DeviceHID(e.Item.PhysicalID)))
				return;
			else
			{
				IxreRia.BLManager.Entities.MasterProfile profile = EventController.Instance.Profile;
				LoadProfileSettings(profile);
			}
		}

		/// <summary>
		/// When the settings are missing or of another type, it replaces them on the profile itself
		/// before loading, so the profile and the cached _CurrentSettings refer to the same object.
		/// </summary>
		private void LoadProfileSettings(IxreRia.BLManager.Entities.MasterProfile profile)
		{
			if (profile == null) return;
			if (profile.Profile.Settings == null || !(profile.Profile.Settings is D3HeadsetSettings))
			{
				profile.Profile.Settings = CreateDefault();

			}
			_CurrentSettings = (D3HeadsetSettings)profile.Profile.Settings;
			Load(_CurrentSettings);
		}


		/// <summary>
		/// Loads defaults into the controls and then calls HandleChanges. Load clears the edited
		/// state, so this call is what marks the defaults as an unsaved edit and publishes them.
		/// </summary>
		private void OnClickRestoreDefault(object sender, System.EventArgs ea)
		{
			Load(new D3HeadsetSettings(true));
			HandleChanges(this, new ControlEventHandlerArgs(this));
		}

		#region IEditor implementation

		/// <summary>
		/// Load the specified settings.
		/// </summary>
		/// <param name="settings">Settings.</param>
		public void Load(D3HeadsetSettings settings)
		{
			// A null argument loads defaults instead of failing.
			if (settings == null) settings = new D3HeadsetSettings(true);
			
			_IgnoreSettingsStateChange = true;
			EventController.Instance.SetEnableSaveCancelState(false);
			EventController.Instance.EditedSettings = false;
			
			effect.Value = settings.Pulsation;
			intensity.Value = settings.Intensity;
			
			// Expects settings.Mixer to hold entries for indices 0 to 4, one per slider.
			for (int i = 0; i < 5; i++)
			{
				VScrollComponent tempSlider = GetSliderByNr(i);
				tempSlider.Value = Revert(settings.Mixer[i]).ToString();
			}
			// Assigned after the sliders because HandleChanges sets the preset to 6 on ScrollBar
			// changes even during Load. Any such value is overwritten here with the stored preset.
			eqPresets.Value = settings.Preset;

			_IgnoreSettingsStateChange = false;
		}

		/// <summary>
		/// Create a default D3H settings.
		/// </summary>
		/// <returns>The default.</returns>
		public static D3HeadsetSettings CreateDefault()
		{
			return new D3HeadsetSettings(true);
		}

		/// <summary>
		/// Create this instance.
		/// </summary>
		public D3HeadsetSettings Create()
		{
			return CreateDefault();
		}

		/// <summary>
		/// Maps between stored mixer values and slider positions; it is its own inverse. For
		/// example, 33 maps to 67 and 67 back to 33.
		/// </summary>
		private int Revert(int val)
		{
			return 100 - val;
		}

		/// <summary>
		/// Save this instance.
		/// </summary>
		public D3HeadsetSettings Save()
		{
			// Builds the mixer dictionary with keys 0 to 4 from the inverted slider values and
			// combines it with the preset, intensity and effect values.
			Dictionary<int, int> tempMixer = new Dictionary<int, int>();
			for (int i = 0; i < 5; i++)
			{
				VScrollComponent tempSlider = GetSliderByNr(i);
				// int.Parse throws if a slider's Value is not an integer string.
				tempMixer.Add(i, Revert(int.Parse(tempSlider.Value)));
			}

			D3HeadsetSettings tempSettings =
				new D3HeadsetSettings(tempMixer, eqPresets.Value, intensity.Value, effect.Value, true);

			SystemOutput.WriteLine("Saved settings {0}", tempSettings.ToString());
			return tempSettings;
		}

		/// <summary>
		/// Gets the slider by nr.
		/// </summary>
		/// <returns>The slider by nr.</returns>
		/// <param name="nr">Nr.</param>
		public VScrollComponent GetSliderByNr(int nr)
		{
			// Maps 0 to 4 onto eq1..eq5; any other number throws. Load and Save only ever pass 0
			// to 4.
			var inValue = nr;
			switch (inValue)
			{
				case 0:
					return eq1;
				case 1:
					return eq2;
				case 2:
					return eq3;
				case 3:
					return eq4;
				case 4:
					return eq5;
				default:
					throw new System.Exception("Invalid nr");
			}
		}

		/// <summary>
		/// Determines if the settings of the editor are valid.
		/// </summary>
		/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
		public bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// Removes only the EventController subscriptions. Call it before dropping the panel so the
		/// singleton stops calling into it.
		/// </summary>
		public void UnregisterEvents()
		{
			EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
			EventController.Instance.ProfileChanged -= HandleEventControllerInstanceProfileChanged;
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
			
			// Each control is looked up by type and name inside the panel's bound element.
			eqLabel = AddRequiredField<Label>(document, Bound, "Label", "eqLabel");
			labelAutoGen12dB3l = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGen12dB3l");
			labelAutoGen0dB2l = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGen0dB2l");
			labelAutoGen12dB4l = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGen12dB4l");
			eq1 = AddRequiredField<VScrollComponent>(document, Bound, "VScrollComponent", "eq1");
			eq2 = AddRequiredField<VScrollComponent>(document, Bound, "VScrollComponent", "eq2");
			eq3 = AddRequiredField<VScrollComponent>(document, Bound, "VScrollComponent", "eq3");
			eq4 = AddRequiredField<VScrollComponent>(document, Bound, "VScrollComponent", "eq4");
			eq5 = AddRequiredField<VScrollComponent>(document, Bound, "VScrollComponent", "eq5");
			labelAutoGen12dB3r = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGen12dB3r");
			labelAutoGen0dB2r = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGen0dB2r");
			labelAutoGen12dB4r = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGen12dB4r");
			labelEQPresets = AddRequiredField<Label>(document, Bound, "Label", "labelEQPresets");
			eqPresets = AddRequiredField<DropDownButtonCMB>(document, Bound, "DropDownButtonCMB", "eqPresets");
			labelIllumination = AddRequiredField<Label>(document, Bound, "Label", "labelIllumination");
			labelAutoGenINTENSITY2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenINTENSITY2");
			intensity = AddRequiredField<DropDownButtonCMB>(document, Bound, "DropDownButtonCMB", "intensity");
			labelAutoGenILLUMINATION2 = AddRequiredField<Label>(document, Bound, "Label", "labelAutoGenILLUMINATION2");
			effect = AddRequiredField<DropDownButtonCMB>(document, Bound, "DropDownButtonCMB", "effect");
			labelMaintenance = AddRequiredField<Label>(document, Bound, "Label", "labelMaintenance");
			defaultButton = AddRequiredField<Button>(document, Bound, "Button", "defaultButton");

			// Must stay last, since it subscribes to events on the fields assigned above.
			HandlePostBind(document);
		}

		#endregion
	}
}
