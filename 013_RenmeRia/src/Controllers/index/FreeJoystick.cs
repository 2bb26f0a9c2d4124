/*
 * Presents a free-joystick panel whose child controls are looked up in a WebKit DOM document. It
 * treats its two joystick button lists, one with four directions and one with eight, as a single
 * event source. Bind resolves the type combo box, both lists and two labels, then calls
 * HandlePostBind. HandlePostBind wires each list's click and mouse events to private handlers that
 * re-raise them through this panel's own events, so consumers subscribe once here rather than to
 * each list.
 */
using System;
using MonoMac.WebKit;
using IxreRia.BLManager.Entities;
using RenmeRia.HtmlControls;
using RenmeRia.Controllers.index;

namespace RenmeRia.Controllers.index
{
	public class FreeJoystick : CustomPanel
	{
		private ComboBox cbFreeJoystickType;
		private JoystickButtonsList joy4Direction;
		private JoystickButtonsList joy8Direction;
		private Label  labelNoActions;
		private Label  labelGoToSettings;
		
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnClick;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseDown;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseUp;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseOver;
		public event EventHandler<FreeButtons.FreeButtonsEventArgs> OnMouseOut;
		public event EventHandler OnAutoCornersChanged;

		public ComboBox FreeJoystickType
		{
			get { return cbFreeJoystickType; }
		}

        /// <summary>
        /// Reads and writes the auto-corners checkbox of the eight-direction list only, so it works
        /// only after Bind has assigned joy8Direction.
        /// </summary>
        public bool IsAutoCornersChecked {
            get { return joy8Direction.AutoCornersCheckBox.IsChecked; }
            set { joy8Direction.AutoCornersCheckBox.IsChecked = value; }
        }

		protected override void HandlePostBind(DomDocument document)
		{
            // Runs from Bind after the fields are assigned; each call adds another subscription,
            // so calling it twice would forward every event twice.
            joy4Direction.OnClick += HandleOnClick; 
            joy8Direction.OnClick += HandleOnClick;
            SubscribeToMouseEvents(joy4Direction);
            SubscribeToMouseEvents(joy8Direction);

            joy8Direction.OnAutoCornersChanged += HandleOnAutoCornersChanged;
		}

        void SubscribeToMouseEvents(JoystickButtonsList buttonsList)
        {
            buttonsList.OnMouseDown += HandleOnMouseDown;
            buttonsList.OnMouseUp += HandleOnMouseUp;
            buttonsList.OnMouseOver += HandleOnMouseOver;
            buttonsList.OnMouseOut += HandleOnMouseOut;
        }

		/// <summary>
		/// Both lists receive the same profile, whichever joystick type the combo box currently
		/// shows.
		/// </summary>
		public void UpdateButtonsList(MasterProfile masterProfile)
		{
            joy4Direction.UpdateButtonsList(masterProfile);
            joy8Direction.UpdateButtonsList(masterProfile);
		}

        /// <summary>
        /// Forwards the original sender, which is the joystick list rather than this panel, and its
        /// arguments unchanged; with no subscribers nothing is raised.
        /// </summary>
        private void HandleOnClick(object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            if (OnClick != null)
                OnClick(sender, e);
        }

        private void HandleOnMouseDown(object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            if (OnMouseDown != null)
                OnMouseDown(sender, e);
        }

        private void HandleOnMouseUp(object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            if (OnMouseUp != null)
                OnMouseUp(sender, e);
        }

        private void HandleOnMouseOver(object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            if (OnMouseOver != null)
                OnMouseOver(sender, e);
        }

        private void HandleOnMouseOut(object sender, FreeButtons.FreeButtonsEventArgs e)
        {
            if (OnMouseOut != null)
                OnMouseOut(sender, e);
        }

		private void HandleOnAutoCornersChanged(object sender, EventArgs e)
		{
			if (OnAutoCornersChanged != null)
				OnAutoCornersChanged(sender, e);
		}
		
		/// <summary>
		/// Base binding runs first, then the fields are resolved, and only then are handlers
		/// attached, since HandlePostBind dereferences both lists.
		/// </summary>
		protected override void Bind(DomDocument document)
		{
			// first, we must bind the parent's controls
			base.Bind(document);
			
			// get references to ui controls
			cbFreeJoystickType = this.AddRequiredField<ComboBox>(document, bound, "ComboBox", "cbFreeJoystickType");
			joy4Direction = this.AddRequiredField<JoystickButtonsList>(document, bound, "JoystickButtonsList", "joy4Direction");
			joy8Direction = this.AddRequiredField<JoystickButtonsList>(document, bound, "JoystickButtonsList", "joy8Direction");
			labelNoActions = this.AddRequiredField<Label>(document, bound, "Label", "labelNoActions");
			labelGoToSettings = this.AddRequiredField<Label>(document, bound, "Label", "labelGoToSettings");

			HandlePostBind(document);
		}
		
		/// <summary>
		/// Only passes the bound element to the base; no child controls are assigned until Bind
		/// runs.
		/// </summary>
		public FreeJoystick(DomElement bound) : base(bound)
		{
		}
	}
}
