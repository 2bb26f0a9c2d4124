/*
 * Drives a key/mouse mode toggle button and a presets combo box for FREE settings. At bind time
 * the combo is filled from FREEPresets, and selection changes are re-raised as OnPresetChanged. A
 * button click flips SSEMode in the current profile's FREESettings, sends the new value to the bus
 * driver, flags the profile as edited and sets the button's class to "on" or "off". Each step does
 * nothing when no profile is loaded or its settings are not FREESettings. Profile changes refresh
 * the button class.
 */
using System;
using System.Collections.Generic;
using MonoMac;
using MonoMac.WebKit;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using RenmeRia;
using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class KMModeContainer : CustomPanel
    {

        private Button kmModeToggleBtn;
        private Label kmModeToggleBtnLabel;
        private ComboBox cbPresets; 
        /// <summary>
        /// Kept for CreatePresetsList, which builds list elements with it.
        /// </summary>
        private DomDocument _Document;
        
        public event EventHandler<ComboBoxList.ComboBoxEventArgs> OnPresetChanged;

        public KMModeContainer(DomElement bound) : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            kmModeToggleBtn = AddRequiredField<Button>(document, bound, "Button", "kmModeToggleBtn");
            kmModeToggleBtnLabel = AddRequiredField<Label>(document, bound, "Label", "kmModeToggleBtnLabel");
            cbPresets = AddRequiredField<ComboBox>(document, bound, "ComboBox", "cbPresets");

            HandlePostBind(document);
        }

        /// <summary>
        /// Read again on every access, so it follows profile changes; null without a profile or
        /// when the settings are another type.
        /// </summary>
        private FREESettings Settings
        {
            get
            {
                return EventController.Instance.Profile == null ? null : EventController.Instance.Profile.Profile.Settings as FREESettings;
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            _Document = document;

            // Must follow the _Document assignment above, because CreatePresetsList creates
            // elements through it.
            CreatePresetsList();

            kmModeToggleBtn.Click += HandleClick;
            cbPresets.OnSelectionChanged += HandleOnSelectionChanged;

            EventController.Instance.ProfileChanged += HandleProfileChanged;

            // Sets the starting button class from the profile already loaded, if any.
            TryUpdateKmModeToggleButtonClass();
        }

        private void HandleOnSelectionChanged(object sender, ComboBoxList.ComboBoxEventArgs e)
        {
            if (OnPresetChanged != null)
                OnPresetChanged(this, e);
        }

        private void HandleProfileChanged(object sender, ProfileChangedEventArgs e)
        {
            TryUpdateKmModeToggleButtonClass();
        }

        private void HandleClick(object sender, ControlEventHandlerArgs e)
        {
            // Order matters: flip the stored flag, send it to the device, then show it on the
            // button.
            TryToggleSettingsSseMode();
            TryApplySseModeFromSettingsToFreeController();
            TryUpdateKmModeToggleButtonClass();
        }

        private void TryToggleSettingsSseMode()
        {
            if (Settings != null)
            {
                ToggleSettingsSseMode();
            }
        }

        private void ToggleSettingsSseMode()
        {
            // Changes the profile's own settings object in place.
            Settings.SSEMode = !Settings.SSEMode;
        }

        private void TryApplySseModeFromSettingsToFreeController()
        {
            if (Settings != null)
            {
                ApplySseModeToFreeDevice();
            }
        }

        private void ApplySseModeToFreeDevice()
        {
            DriverCommunication.BusDriverWrapper.BusDriverInstance.FreeSetSSEMode(Settings.SSEMode);

            EventController.Instance.EditedSettings = true;
            EventController.Instance.SetEnableSaveCancelState(true);

            EventController.Instance.ProfileSettings = Settings;
        }

        private void TryUpdateKmModeToggleButtonClass()
        {
            if (Settings != null)
            {
                UpdateKmModeToggleButtonElementClass();
            }
        }

        private void UpdateKmModeToggleButtonElementClass()
        {
            SetControlElementClassBasedOnKmMode(kmModeToggleBtn, Settings.SSEMode);
        }

        private void SetControlElementClassBasedOnKmMode(Control control, Boolean kmMode)
        {
            var elementClass = KmModeToElementClass(kmMode);
            // Sets the class through a JavaScript setAttribute call on the button's element ID,
            // for example class="on" when key/mouse mode is enabled.
            HtmlUtils.SetStringAttributeValueJSByIDViaSetAttribute(control.Bound, control.Id, "class", elementClass);
        }

        private String KmModeToElementClass(Boolean kmMode)
        {
            return kmMode ? "on" : "off";
        }

        private void CreatePresetsList()
        {
            Dictionary<int, string> presets = FREEPresets.GetPresets();

            // Each preset becomes <li><a id="key" href="#">name</a></li>, added in the
            // dictionary's enumeration order.
            foreach(int id in presets.Keys)
            {
                DomElement li = _Document.CreateElement("li");
                DomElement a = _Document.CreateElement("a");

                a.SetAttribute("id", id.ToString());
                a.SetAttribute("href", "#");

                DomText txt = _Document.CreateTextNode(presets[id]);
                a.AppendChild(txt);
                li.AppendChild(a);

                cbPresets.ListItems.Bound.AppendChild(li);
            }

            // The combo's item list is rebuilt from the DOM only after every element has been
            // appended.
            cbPresets.ListItems.PopulateListFromDom();
        }

    }
}
