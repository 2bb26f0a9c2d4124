/*
 * Settings panel for one joystick. It binds its required child controls and wires their change
 * events. Speed, acceleration and dead-zone changes are mirrored into the JoystickDrawing's
 * gradient and inner radius, and after each change the panel raises OnJoystickSettingsChanged with
 * a snapshot of all values. SetSettingsValues loads stored values while isLoading is set, so the
 * change events this causes raise no notification. The acceleration dropdown holds a zero-based
 * index, while stored and reported values are one higher.
 */
using System;
using MonoMac.Foundation;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using IxreRia.BLManager.Entities;

namespace RenmeRia.Controllers.index
{
	public class JoystickSettings : CustomPanel
	{
		private Label labelLeftJoystick;
		private JoystickDrawing joystickDrawing;
		private Label labelAutoGenDeadZone;
		private ScrollComponent deadZone;
		private Label labelAutoGenSpeed;
		private DoubleSliderValues speedValues;
		private Label labelAutoGenAcceleration;
		private DropDownButtonCMB acceleration;
		private Checkbox yInvertChecbox;
		private Label labelAutoGenInvert;
		/// <summary>
		/// True only during SetSettingsValues. It makes RaiseJoystickSettingsChanged return at
		/// once.
		/// </summary>
		private bool isLoading = false;
		
		public JoystickSettings (DomElement bound) : base(bound)
		{
		}
		
		public event EventHandler<JoystickSettingsChangedEventArgs> OnJoystickSettingsChanged;
		
		public void ShowAccelerationType (bool show)
		{
			labelAutoGenAcceleration.IsVisible = show;
			acceleration.IsVisible = show;
		}
		
		public void ShowYInvert (bool show)
		{
			yInvertChecbox.IsVisible = show;
			labelAutoGenInvert.IsVisible = show;
		}
		
		public JoystickDrawing JoystickDrawing {
			get {
				return joystickDrawing;
			}
		}
		
		/// <summary>
		/// The dropdown index is cast straight to GradientType, so the dropdown order must match
		/// the enum order.
		/// </summary>
		public SVGDefs.GradientType Acceleration {
			get {
				return (SVGDefs.GradientType)acceleration.Value;
			}
		}
		
		protected override void HandlePostBind (DomDocument document)
		{
			
			yInvertChecbox.IsInline = true;
			labelAutoGenInvert.IsInline = true;
			deadZone.IsInline = false;
			deadZone.OnChange += HandleOnDeadZoneChange;
			speedValues.OnChange += HandleSpeedOnChanged;
			yInvertChecbox.OnCheckedChanged += HandleChecboxOnChanged;
			acceleration.OnChange += HandleOnAccelerationChange;
		}
			
		void HandleOnAccelerationChange (object sender, ControlEventHandlerArgs e)
		{
			ModifyStopPointsColors(speedValues.LowerValue, speedValues.HigherValue, acceleration.Value);
			RaiseJoystickSettingsChanged();
		}

		void HandleChecboxOnChanged (object sender, EventArgs e)
		{
			RaiseJoystickSettingsChanged();
		}

		void HandleSpeedOnChanged (object sender, DoubleSliderValues.DoubleSliderValuesEventArgs e)
		{
			// Takes the bounds from the event arguments rather than reading them back from the
			// slider.
			ModifyStopPointsColors(e.Lower, e.Higher, acceleration.Value);
			RaiseJoystickSettingsChanged();
		}
		
		public void ShowSpeedScrollbar (bool show)
		{
			speedValues.IsVisible = show;
			labelAutoGenSpeed.IsVisible = show;
		}

		void HandleOnDeadZoneChange (object sender, ControlEventHandlerArgs e)
		{
			double mod = deadZone.Value;
			// The raw scroll value becomes the drawing's mod, and the inner radius is four fifths
			// of it. For example, 50 gives a radius of 40.
			joystickDrawing.ModifyInnerRadius(mod, (SVGDefs.GradientType)acceleration.Value);
			RaiseJoystickSettingsChanged();
		}
		
		private void RaiseJoystickSettingsChanged ()
		{
			if (isLoading)
				return;
			// The scrollbar's text value is parsed as an integer and scaled by 1.4. For example,
			// "50" gives a dead zone of 70. int.Parse throws if the text is not an integer.
			int dZ = (int)System.Math.Round(int.Parse(deadZone.ScrollBar.Value) * 1.4);
			int sMin = speedValues.LowerValue;
			int sMax = speedValues.HigherValue;
			// Converts the zero-based dropdown index to the one-based value that SetSettingsValues
			// expects back.
			int accel = acceleration.Value + 1;
			bool yI = yInvertChecbox.IsChecked;

			if (OnJoystickSettingsChanged != null) {
				OnJoystickSettingsChanged (this, new JoystickSettingsChangedEventArgs (sMin, sMax, dZ, yI, accel));				
			}
		}
		
		/// <summary>
		/// Speed values run from 1 to 10, and the minus one turns them into indices 0 to 9 of the
		/// drawing's ten-entry colour table. For example, speeds 3 to 7 select colours 2 to 6.
		/// </summary>
		private void ModifyStopPointsColors (int min, int max, int acceleration)
		{
			SVGDefs.GradientType type = (SVGDefs.GradientType)acceleration;
			joystickDrawing.ModifyStopPointsColors(min - 1, max - 1, type);
		}
		
		public void SetSettingsValues (int sMin, int sMax, int dZone, bool yInvert, int accel)
		{
			isLoading = true;
			// Resets the slider to the full range 1 to 10, then writes the higher bound before the
			// lower one. As long as sMin ≤ sMax, the lower value is never set above the higher at
			// any step.
			speedValues.LowerValue = 1;
			speedValues.HigherValue = 10;
			speedValues.HigherValue = sMax;
			speedValues.LowerValue = sMin;
			// A stored acceleration of 1 or more is one-based and is reduced by one. Zero or below
			// passes through unchanged. For example, 2 selects dropdown index 1.
			ModifyStopPointsColors(sMin, sMax, (accel <= 0) ? accel : accel - 1);
			// Inverse of the 1.4 scaling in RaiseJoystickSettingsChanged. For example, 70 gives
			// 50.
			deadZone.Value = (int)System.Math.Round(dZone / 1.4);
			yInvertChecbox.IsChecked = yInvert;
			acceleration.Value = (accel <= 0) ? accel : accel - 1;
			isLoading = false;
		}
		
		public void MoveDot (int x, int y)
		{
			joystickDrawing.MoveDot(x, y);
		}
		
		#region SSEObject implementation
		/// <summary>
		/// Every child is required. HandlePostBind runs last because it subscribes to events on the
		/// controls bound here.
		/// </summary>
		protected override void Bind (DomDocument document)
		{
			base.Bind (document);
			labelLeftJoystick = this.AddRequiredField<Label> (document, bound, "Label", "labelLeftJoystick");
			joystickDrawing = this.AddRequiredField<JoystickDrawing> (document, bound, "JoystickDrawing", "joystickDrawing");			
			labelAutoGenDeadZone = this.AddRequiredField<Label> (document, bound, "Label", "labelAutoGenDeadZone");
			deadZone = this.AddRequiredField<ScrollComponent> (document, bound, "ScrollComponent", "deadZone");
			labelAutoGenSpeed = this.AddRequiredField<Label> (document, bound, "Label", "labelAutoGenSpeed");
			speedValues = this.AddRequiredField<DoubleSliderValues> (document, bound, "DoubleSliderValues", "speedValues");
			labelAutoGenAcceleration = this.AddRequiredField<Label> (document, bound, "Label", "labelAutoGenAcceleration");
			acceleration = this.AddRequiredField<DropDownButtonCMB> (document, bound, "DropDownButtonCMB", "acceleration");
			yInvertChecbox = this.AddRequiredField<Checkbox> (document, bound, "Checkbox", "yInvertChecbox");
			labelAutoGenInvert = this.AddRequiredField<Label> (document, bound, "Label", "labelAutoGenInvert");
			HandlePostBind (document);
		}
		#endregion
		
		#region JoystickSettingsChangedEventArgs
		/// <summary>
		/// Carries the speed bounds as slider values, the dead zone already scaled by 1.4, and the
		/// one-based acceleration.
		/// </summary>
		public class JoystickSettingsChangedEventArgs : EventArgs
		{
			public JoystickSettingsChangedEventArgs (int min, int max, int dead, bool yInvert, int acceleration)
			{
				this.SpeedMin = min;
				this.SpeedMax = max;
				this.DeadZone = dead;
				this.YInvert = yInvert;
				this.Acceleration = acceleration;
			}
			
			public int SpeedMin { get; private set; }
			public int SpeedMax { get; private set; }
			public int DeadZone { get; private set; }
			public bool YInvert { get; private set; }
			public int Acceleration { get; private set; }
		}
		#endregion
	}
}
