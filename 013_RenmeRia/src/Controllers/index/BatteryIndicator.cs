namespace RenmeRia.Controllers.index
{
    using MonoMac.AppKit;
    using MonoMac.Foundation;
    using MonoMac.WebKit;

    using IxreRia;

    using RenmeRia.HtmlControls;
	using DriverCommunication;


    using BoneSoft.CSS;
    using System;
    using Utilities;

    /// <summary>
    /// Controller for the WOW battery charge indicator
    /// </summary>
    public class BatteryIndicator : CustomPanel, IEventsUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatteryIndicator"/> class.
        /// </summary>
        /// <param name="bound">
        /// A reference to the dom element to which the actions should be bound.
        /// </param>
        public BatteryIndicator(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// A function which converts the battery status to the corresponding
        /// battery face percentage.
        /// </summary>
        /// <param name="batteryStatus">
        /// The battery status.
        /// </param>
        /// <returns>
        /// Returns the percentage of the battery according to the battery status.
        /// </returns>
        private int ConvertBatteryStatusToPercent(uint batteryStatus)
        {
            // Driver status values are single bits; anything else, including combined bits, shows
            // as empty.
            switch (batteryStatus)
            {
                case 8: // Full
                    return 100;
                case 4: // Medium
                    return 75;
                case 2: // Low
                    return 50;
                case 1: // Empty
                    return 25;
                case 0: // Critical
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A function which converts the charger mode to the corresponding
        /// css class prefix.
        /// </summary>
        /// <param name="chargerMode">
        /// The battery charger mode.
        /// </param>
        /// <returns>
        /// Returns the css class prefix of the battery according to the charger mode.
        /// </returns>
        private string ConvertChargerModeToString(uint chargerMode)
        {
            // The returned prefix is prepended to the CSS class, so "c" gives classes such as
            // cbattery-75.
            switch (chargerMode)
            {
                case 1: // Idle
                    return string.Empty;
                case 2: // Charging
                    return "c";
                case 4: // Completed (battery is full)
                    return "c";
                case 8: // Exception (battery error)
                    return "e";
                default: // Disconnected, Disabled or Failed mode
                    return "f";
            }
        }

        /// <summary>
        /// handles battery change event from the driver
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void HandleBatteryStateChangeEvent(object sender, DeviceStateController.BatterStateEventArgs e)
        {
            UpdateIndicator(this.ConvertBatteryStatusToPercent(e.BatteryStatus), this.ConvertChargerModeToString(e.ChargingMode));
        }

        /// <summary>
        /// Called after the control's fields have been bound.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void HandlePostBind(DomDocument document)
        {
            // Subscribes to a global event, so UnregisterEvents must be called when the panel is
            // discarded.
            DeviceStateController.Instance.WoWBatteryStateEvent += this.HandleBatteryStateChangeEvent;

            // Draws the last state known before subscription, so the icon is correct before the
            // next driver event arrives.
            this.UpdateIndicator(
                this.ConvertBatteryStatusToPercent(DeviceStateController.Instance.OldBatteryArgs.BatteryStatus),
                this.ConvertChargerModeToString(DeviceStateController.Instance.OldBatteryArgs.ChargingMode));
        }

        /// <summary>
        /// The update indicator function handles all changes on the UI and prepares the
        /// correct changes in the css file.
        /// </summary>
        /// <param name="percentage">
        /// The battery percentage.
        /// </param>
        /// <param name="chargerMode">
        /// The battery charger mode.
        /// </param>
        public void UpdateIndicator(int percentage, string chargerMode) 
        {
            // after the device is disconnected from the USB, this function is
            // called with some parameters. The potential problem is that after
            // the device is unplugged, we have 60% left for USB charging, for
            // example. Via charger mode we are transferring the data. But the 
            // thing is that we should neglect all data after unplugging. So,
            // in this case, we are setting percentage to the 0%
            if (chargerMode == "f")
            {
                // Example: a disconnected device reporting Medium renders fbattery-0, not
                // fbattery-75.
                percentage = 0;
            }

            // The actual update on the UI, performed on the main thread
			NSApplication.SharedApplication.InvokeOnMainThread(() =>
			{
				// Driver events may arrive off the main thread, while the web view may only be
				// touched on it.
				HtmlUtils.SetStringAttributeValueJSByIDViaSetAttribute(
					this.bound,
					this.Id, 
					"class", 
					string.Format(
						"battery-indicator {0}battery-{1}", 
						chargerMode, 
						percentage));
			});
        }

        /// <summary>
        /// Unregister all global event listeners
        /// </summary>
        public void UnregisterEvents()
        {
            // Without this the global controller keeps this panel alive and keeps updating a stale
            // DOM.
            DeviceStateController.Instance.WoWBatteryStateEvent -= this.HandleBatteryStateChangeEvent;
        }

        /// <summary>
        /// Called when the control is bound to the DOM.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            // No child fields; post-bind only subscribes and paints the initial state.
            HandlePostBind(document);
        }
    }
}
