/*
 * Configures the two FREE joystick panels from the current profile and writes the user's edits
 * back into it. Global events from the EventController singleton (profile, device and preset
 * changes, joystick type combo changes) and joystick motion from FreeDetector drive the panel,
 * while each JoystickSettings child raises change events that SaveSettings stores.
 * UpdateFREESettings turns measure mode on only for a loaded profile on a FREE device, then
 * applies stored joystick types and values, falling back to a new FREESettings when the profile
 * holds none. Bind must run before HandlePostBind, since it creates both child panels.
 * UnregisterEvents detaches every handler HandlePostBind attached.
 */
using System;
using MonoMac;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using IxreRia.Devices;
using ISSPlugin;

namespace RenmeRia.Controllers.index
{
    public class FreeControllerSettings : CustomPanel, IEventsUser
    {
        private JoystickSettings leftJoystickSettings;
        private JoystickSettings rightJoystickSettings;

        public FreeControllerSettings(DomElement bound) : base(bound)
        {
        }

        protected override void HandlePostBind(DomDocument document)
        {
            // These handlers sit on a singleton and a static event, so they stay attached until
            // UnregisterEvents removes them.
            EventController.Instance.OnLJoystickIndexChanged += HandleOnLJoystickIndexChanged;
            EventController.Instance.OnRJoystickIndexChanged += HandleOnRJoystickIndexChanged;
            EventController.Instance.ProfileChanged += HandleProfileChanged;
            EventController.Instance.DeviceChanged += HandleDeviceChanged;
            EventController.Instance.OnFREESettingsPresetChanged += HandleOnFREESettingsPresetChanged;

            FreeDetector.FreeJoystickMoved += HandleFreeJoystickMoved;

            // These starting layouts stay until UpdateFREESettings or a combo change applies the
            // profile's joystick types.
            leftJoystickSettings.JoystickDrawing.SetIsLeft(true);
            leftJoystickSettings.ShowSpeedScrollbar(false);
            leftJoystickSettings.JoystickDrawing.Display8Direction();
            leftJoystickSettings.OnJoystickSettingsChanged += HandleOnLeftJoystickSettingsChanged;

            rightJoystickSettings.JoystickDrawing.SetIsLeft(false);
            rightJoystickSettings.JoystickDrawing.DisplayCircle(SVGDefs.GradientType.Linear);
            rightJoystickSettings.ShowSpeedScrollbar(true);
            rightJoystickSettings.OnJoystickSettingsChanged += HandleOnRightJoystickSettingsChanged;
       }

        private void HandleFreeJoystickMoved(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2)
        {
            // BeginInvokeOnMainThread queues the dot moves onto the main thread so the DOM is only
            // changed there, and returns without waiting for them.
            bound.BeginInvokeOnMainThread(delegate { 

                    try
                    {
                        //Left stick
                        leftJoystickSettings.MoveDot(MoveX1, MoveY1);
                        //Right stick
                        rightJoystickSettings.MoveDot(MoveX2, MoveY2);
                    }
                    catch(Exception e)
                    {
                        // Errors from the dot update are logged here instead of propagating on the
                        // main thread.
                        Utilities.LogWriter.LogSystem(string.Format("Failed execute joistick move event {0}", e.ToString()));
                    }
                }
                );
        }

        private void HandleOnFREESettingsPresetChanged(object sender, FREESettingsPresetEventArgs e)
        {
            UpdateFREESettings();
        }

        private void HandleDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            UpdateFREESettings();
        }

        private void HandleProfileChanged(object sender, ProfileChangedEventArgs e)
        {
            UpdateFREESettings();
        }

        private void UpdateFREESettings()
        {
            //Check for Mesure mode
            if (EventController.Instance.Profile != null &&
                EventController.Instance.Device.DeviceType == IxreRia.BLManager.Entities.DeviceType.FREE)
            {
                // Measure mode is switched on only when a profile is loaded and the current device
                // is FREE; any other case switches it off.
                FreeDetector.SetMesureMode(true);

                FREESettings settings = GetSettingsFromProfileOrCreateNew();

                // Stored joystick types are one-based while SetJoystickLayout takes a zero-based
                // index: type 3 gives index 2, the circle layout, and type 0 gives -1, which falls
                // to the default four-direction layout.
                SetJoystickLayout(rightJoystickSettings, settings.RightJoystickType - 1);
                SetJoystickLayout(leftJoystickSettings, settings.LeftJoystickType -1);
                leftJoystickSettings.SetSettingsValues((int)settings.LeftSpeedMin, (int)settings.LeftSpeedMax, settings.LeftDeadZone, settings.LeftYInvert, settings.LeftAccelerationMode);
                rightJoystickSettings.SetSettingsValues((int)settings.RightSpeedMin, (int)settings.RightSpeedMax, settings.RightDeadZone, settings.RightYInvert, settings.RightAccelerationMode);
            }
            else
            {
                FreeDetector.SetMesureMode(false);
            }
        }

        private FREESettings GetSettingsFromProfileOrCreateNew()
        {
            FREESettings settings = GetSettingsFromProfile();
            // A fresh FREESettings supplies default values when no profile is loaded or its
            // settings are another type.
            settings = settings ?? new FREESettings();
            
            return settings;
        }

        private FREESettings GetSettingsFromProfile()
        {
            // Returns null when no profile is loaded.
            if (EventController.Instance.Profile == null)
                return null;
            // The as cast yields null when the profile's settings are not FREESettings.
            return EventController.Instance.Profile.Profile.Settings as FREESettings;
        }

        private void HandleOnRightJoystickSettingsChanged(object sender, JoystickSettings.JoystickSettingsChangedEventArgs e)
        {
            SaveSettings(false, e.SpeedMin, e.SpeedMax, e.DeadZone, e.YInvert, e.Acceleration);
        }

        private void HandleOnLeftJoystickSettingsChanged(object sender, JoystickSettings.JoystickSettingsChangedEventArgs e)
        {
            SaveSettings(true, e.SpeedMin, e.SpeedMax, e.DeadZone, e.YInvert, e.Acceleration);
        }

        /// <summary>
        /// Without a loaded profile nothing is stored. The fields change on the profile's own
        /// FREESettings object when it has one; otherwise on a new object that only then gets
        /// assigned to ProfileSettings.
        /// </summary>
        private void SaveSettings(Boolean isLeft, int min, int max, int deadZone, bool yInvert, int acceleration)
        {
            if(EventController.Instance.Profile != null)
            {
                FREESettings settings = GetSettingsFromProfileOrCreateNew();

                if (isLeft)
                {
                    settings.LeftSpeedMax = max;
                    settings.LeftSpeedMin = min;
                    settings.LeftDeadZone = deadZone;
                    settings.LeftYInvert = yInvert;
                    settings.LeftAccelerationMode = acceleration;
                }
                else
                {
                    settings.RightSpeedMax = max;
                    settings.RightSpeedMin = min;
                    settings.RightDeadZone = deadZone;
                    settings.RightYInvert = yInvert;
                    settings.RightAccelerationMode = acceleration;
                }

                // Edits are flagged and Save/Cancel enabled before the settings object is handed
                // to ProfileSettings.
                EventController.Instance.EditedSettings = true;
                EventController.Instance.SetEnableSaveCancelState(true);

                EventController.Instance.ProfileSettings = settings;
            }
        }

        /// <summary>
        /// Index 0 is four directions, 1 is eight directions and 2 is a circle; only the circle
        /// shows the speed scrollbar, Y-invert and acceleration controls. Any other index is
        /// treated like 0.
        /// </summary>
        void SetJoystickLayout(JoystickSettings joystickSettings, int index)
        {
            switch (index)
            {
                case 0: //4 DIRECTIONS
                    joystickSettings.JoystickDrawing.Display4Direction();
                    joystickSettings.ShowSpeedScrollbar(false);
                    joystickSettings.ShowYInvert(false);
                    joystickSettings.ShowAccelerationType(false);
                    break;

                case 1: //8 DIRECTIONS
                    joystickSettings.JoystickDrawing.Display8Direction();
                    joystickSettings.ShowSpeedScrollbar(false);
                    joystickSettings.ShowYInvert(false);
                    joystickSettings.ShowAccelerationType(false);
                    break;

                case 2: //CIRCLE
                    // The circle drawing takes the panel's current Acceleration value.
                    joystickSettings.JoystickDrawing.DisplayCircle(joystickSettings.Acceleration);
                    joystickSettings.ShowSpeedScrollbar(true);
                    joystickSettings.ShowYInvert(true);
                    joystickSettings.ShowAccelerationType(true);
                    break;

                default:
                    joystickSettings.JoystickDrawing.Display4Direction();
                    joystickSettings.ShowSpeedScrollbar(false);
                    joystickSettings.ShowYInvert(false);
                    joystickSettings.ShowAccelerationType(false);
                    break;
            }
        }

        private void HandleOnRJoystickIndexChanged(object sender, ComboBoxIndexChangedEventArgs e)
        {
            // The combo index is already zero-based, so it goes straight to SetJoystickLayout; the
            // stored values are then reapplied from the profile so the new layout shows them.
            SetJoystickLayout(rightJoystickSettings, e.Item);

            FREESettings settings = GetSettingsFromProfileOrCreateNew();
            rightJoystickSettings.SetSettingsValues((int)settings.RightSpeedMin, (int)settings.RightSpeedMax, settings.RightDeadZone, settings.RightYInvert, settings.RightAccelerationMode);
        }

        private void HandleOnLJoystickIndexChanged(object sender, ComboBoxIndexChangedEventArgs e)
        {
            SetJoystickLayout(leftJoystickSettings, e.Item);

            FREESettings settings = GetSettingsFromProfileOrCreateNew();
            leftJoystickSettings.SetSettingsValues((int)settings.LeftSpeedMin, (int)settings.LeftSpeedMax, settings.LeftDeadZone, settings.LeftYInvert, settings.LeftAccelerationMode);
        }

        public void UnregisterEvents()
        {
            EventController.Instance.OnLJoystickIndexChanged -= HandleOnLJoystickIndexChanged;
            EventController.Instance.OnRJoystickIndexChanged -= HandleOnRJoystickIndexChanged;
            EventController.Instance.ProfileChanged -= HandleProfileChanged;
            EventController.Instance.DeviceChanged -= HandleDeviceChanged;
            EventController.Instance.OnFREESettingsPresetChanged -= HandleOnFREESettingsPresetChanged;

            FreeDetector.FreeJoystickMoved -= HandleFreeJoystickMoved;

            leftJoystickSettings.OnJoystickSettingsChanged -= HandleOnLeftJoystickSettingsChanged;
            rightJoystickSettings.OnJoystickSettingsChanged -= HandleOnRightJoystickSettingsChanged;

        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);

            // Both panels share the JoystickSettings control type and differ only by element ID.
            leftJoystickSettings = TryAddOptionalField<JoystickSettings>(document, bound, "JoystickSettings", "leftJoystickSettings");
            rightJoystickSettings = TryAddOptionalField<JoystickSettings>(document, bound, "JoystickSettings", "rightJoystickSettings");

            HandlePostBind(document);
        }
    }
}
