namespace RenmeRia.Controllers.index
{
    using System;

    using MonoMac.WebKit;

    using RenmeRia.HtmlControls;

    /// <summary>
    /// Checkbox control toggling the in-game mode of the current profile.
    /// </summary>
    public class InGameModeControl : CustomPanel, IEventsUser
    {
        // the "in-game" mode checkbox
        Checkbox isInGameMode;

        // the label of the "in-game" mode checkbox
        RenmeRia.HtmlControls.Label labelInGameMode;

        // bool value for checking when the checkbox is changed from the software
        bool ignoreChange = false;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InGameModeControl"/> class.
        /// </summary>
        /// <param name="bound">
        /// The bound.
        /// </param>
        public InGameModeControl(DomElement bound)
            : base(bound)
        {
        }

        /// <summary>
        /// The checked event handler	
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        void HandleCheckedChanged(object sender, EventArgs e)
        {
            // Skips changes made by GetInGameModeFromProfile so syncing from the profile does not
            // mark it edited.
            if (ignoreChange)
            {
                return;
            }

            // Writes straight into the current profile; nothing is sent to the device until the
            // profile is saved.
            EventController.Instance.Profile.Profile.IsInGameMode = isInGameMode.IsChecked;
            EventController.Instance.EditedProperties = true;
            EventController.Instance.SetEnableSaveCancelState(true);
            EventController.Instance.RaiseInGameModeChanged();
        }

        /// <summary>
        /// Handles the control state to be synchronized with the FPS/Profile controller checkbox state.
        /// </summary>
        public void GetInGameModeFromProfile()
        {
            // The flag must wrap only the assignment; leaving it set would swallow every later
            // user click.
            ignoreChange = true;
            this.isInGameMode.IsChecked = EventController.Instance.IsInGameMode;
            ignoreChange = false;
        }

        /// <summary>
        /// Synchronize the checkbox from all controllers to be on the same page
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        void HandleDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            this.GetInGameModeFromProfile();
        }

        /// <summary>
        /// synchronize the checkbox from all controllers to be on the same page
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public void HandleProfileChanged(object sender, ProfileChangedEventArgs e)
        {
            this.GetInGameModeFromProfile();
        }

        /// <summary>
        /// Called after the control's fields have been bound.
        /// </summary>
        /// <param name="document">
        /// A reference to the DOM document to with the control is bound.
        /// </param>
        protected override void HandlePostBind(DomDocument document)
        {
            this.isInGameMode.OnCheckedChanged += HandleCheckedChanged;
            // Global subscriptions here must match the removals in UnregisterEvents.
            EventController.Instance.DeviceChanged += HandleDeviceChanged;
            EventController.Instance.ProfileChanged += HandleProfileChanged;
            this.GetInGameModeFromProfile();
        }

        /// <summary>
        /// Unregister all global event listeners
        /// </summary>
        public void UnregisterEvents()
        {
            // The checkbox subscription is local and not removed; only the global controller
            // events are.
            EventController.Instance.DeviceChanged -= HandleDeviceChanged;
            EventController.Instance.ProfileChanged -= HandleProfileChanged;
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

            this.isInGameMode = this.AddRequiredField<Checkbox>(document, this.bound, "Checkbox", "isInGameMode");
			this.labelInGameMode = this.AddRequiredField<RenmeRia.HtmlControls.Label>(document, bound, "Label", "labelInGameMode");

            HandlePostBind(document);
        }
    }
}
