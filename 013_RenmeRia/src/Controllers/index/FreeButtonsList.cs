/*
 * Builds a panel from a DOM element that holds a tab strip, a button grid and a left and right
 * joystick, and passes their mouse events on through its own events. Bind looks up the four child
 * controls and then calls HandlePostBind. HandlePostBind sends tab changes to EventController and
 * subscribes to mouse and auto-corner events from the children. The fields stay null until Bind
 * runs. Ticking a joystick's auto-corners checkbox writes the left or right flag into the current
 * profile's settings, marks them edited and enables save and cancel.
 */
using System;
using System.Net.Sockets;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using MonoMac.WebKit;
using MonoMac.CoreGraphics;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
namespace RenmeRia.Controllers.index
{
	public class FreeButtonsList : RenmeRia.HtmlControls.CustomPanel
	{
		private FreeTabs freeTabs;
		private FreeButtons freeButtons;
		private FreeJoystick freeLJoystick;
		private FreeJoystick freeRJoystick;
		
		/// <summary>
		/// These five events re-raise the matching events of the button grid and both joysticks
		/// with the original sender, so a listener can tell which child fired.
		/// </summary>
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnClick;
		
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseDown;
		
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseUp;
		
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseOver;
		
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseOut;
		
		public FreeTabs FreeTabs {
			get { return freeTabs; }
		}
		
		public FreeButtons FreeButtons {
			get { return freeButtons; }
		}
		
		public FreeButtonsList (DomElement bound)
			: base (bound)
		{}
		
		/// <summary>
		/// Needs all four fields assigned by Bind; called any earlier, it would dereference null
		/// fields.
		/// </summary>
		protected override void HandlePostBind (DomDocument document)
		{
			freeTabs.OnTabChange += HandleOnTabChange;

			SubscribeToMouseEvents (freeLJoystick);
			SubscribeToMouseEvents (freeRJoystick);
			freeLJoystick.OnAutoCornersChanged += HandleOnLeftAutoCornersChanged;
			freeRJoystick.OnAutoCornersChanged += HandleOnRightAutoCornersChanged;

			SubscribeToMouseEvents (freeButtons);
		}
		
		private void SubscribeToMouseEvents (FreeJoystick freeJoystick)
		{
			freeJoystick.OnClick += HandleOnClick;
			freeJoystick.OnMouseDown += HandleOnMouseDown;
			freeJoystick.OnMouseUp += HandleOnMouseUp;
			freeJoystick.OnMouseOver += HandleOnMouseOver;
			freeJoystick.OnMouseOut += HandleOnMouseOut;
		}

		/// <summary>
		/// Wires the same five handlers as the joystick overload, so clicks from the buttons and
		/// from either joystick all arrive at one OnClick.
		/// </summary>
		private void SubscribeToMouseEvents (FreeButtons freeButtons)
		{
			freeButtons.OnClick += HandleOnClick;
			freeButtons.OnMouseDown += HandleOnMouseDown;
			freeButtons.OnMouseUp += HandleOnMouseUp;
			freeButtons.OnMouseOver += HandleOnMouseOver;
			freeButtons.OnMouseOut += HandleOnMouseOut;
		}
		
		/// <summary>
		/// Only the two joysticks get the profile; the button grid is not refreshed here.
		/// </summary>
		public void UpdateButtonsList (MasterProfile masterProfile)
		{
			freeLJoystick.UpdateButtonsList (masterProfile);
			freeRJoystick.UpdateButtonsList (masterProfile);
		}

		public void CheckAutoLAutoCorners (bool check)
		{
			freeLJoystick.IsAutoCornersChecked = check;
		}

		public void CheckAutoRAutoCorners (bool check)
		{
			freeRJoystick.IsAutoCornersChecked = check;
		}



		public ComboBox FreeLJoystickType {
			get { return freeLJoystick.FreeJoystickType; }
		}
		
		public ComboBox FreeRJoystickType {
			get { return freeRJoystick.FreeJoystickType; }
		}

		private void HandleOnRightAutoCornersChanged (object sender, EventArgs e)
		{
			SaveAutoCorners (false, sender);
		}

		private void HandleOnLeftAutoCornersChanged (object sender, EventArgs e)
		{
			SaveAutoCorners (true, sender);
		}

		private void SaveAutoCorners (bool isLeft, Object sender)
		{
			// If the sender is not a Checkbox or there is no current profile, nothing is changed.
			Checkbox checkBox = sender as Checkbox;
			if (checkBox != null && EventController.Instance.Profile != null) {
				var settings = EventController.Instance.Profile.Profile.Settings as IxreRia.Devices.FREESettings;
				// If the profile's settings are not FREESettings, a new FREESettings is used, so
				// only the one flag set below comes from this checkbox.
				if (settings == null) {
					settings = new IxreRia.Devices.FREESettings ();
				}
				if (isLeft) {
					settings.LeftJoystickAutoCorners = checkBox.IsChecked;
				} else {
					settings.RightJoystickAutoCorners = checkBox.IsChecked;
				}
				// Nothing is saved here: the settings are marked edited, save and cancel are
				// enabled, and the settings object is handed to EventController as
				// ProfileSettings.
				EventController.Instance.EditedSettings = true;
				EventController.Instance.SetEnableSaveCancelState (true);
				EventController.Instance.ProfileSettings = settings;
			}
		}

		void HandleOnMouseOver (object sender, FreeButtons.FreeButtonsEventArgs e)
		{
			// Skips raising the event when no listener has subscribed.
			if (OnMouseOver != null) {
				OnMouseOver (sender, e);
			}
		}

		void HandleOnMouseOut (object sender, FreeButtons.FreeButtonsEventArgs e)
		{
			if (OnMouseOut != null) {
				OnMouseOut (sender, e);
			}
		}

		void HandleOnMouseUp (object sender, FreeButtons.FreeButtonsEventArgs e)
		{
			if (OnMouseUp != null) {
				OnMouseUp (sender, e);
			}
		}

		void HandleOnMouseDown (object sender, FreeButtons.FreeButtonsEventArgs e)
		{
			if (OnMouseDown != null) {
				OnMouseDown (sender, e);
			}
		}

		void HandleOnClick (object sender, FreeButtons.FreeButtonsEventArgs e)
		{
			if (OnClick != null) {
				OnClick (sender, e);
			}
		}

		void HandleOnTabChange (object sender, FreeTabs.FreeTabsEventArgs e)
		{
			// Tab changes go to EventController instead of an event on this panel.
			EventController.Instance.RaiseFREETabChanged (e);
		}
		
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			freeTabs = AddRequiredField <FreeTabs> (document, bound, "FreeTabs", "freeTabs");
			freeButtons = AddRequiredField <FreeButtons> (document, bound, "FreeButtons", "freeButtons");
			// Both joysticks use the same type argument and differ only in the last argument,
			// freeLJoystick or freeRJoystick.
			freeLJoystick = AddRequiredField <FreeJoystick> (document, bound, "FreeJoystick", "freeLJoystick");
			freeRJoystick = AddRequiredField <FreeJoystick> (document, bound, "FreeJoystick", "freeRJoystick");
			// Runs last, so every field is assigned before the subscriptions are made.
			HandlePostBind (document);
		}
	}
}
