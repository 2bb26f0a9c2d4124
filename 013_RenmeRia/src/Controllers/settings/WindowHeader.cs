/*
 * Makes the header of the settings window a drag handle, and relays the close, maximize and
 * minimize clicks of its button area, with bound as the sender. A press outside the buttons
 * records the window position and subscribes to the global mouse monitor. Each monitor event is
 * passed to the main thread and moves the window by the cursor's offset from DownPoint. When the
 * primary button is no longer the only one held, the mouse-down state of both areas is cleared and
 * the handler unsubscribes.
 */
using System;
using System.Drawing;
using System.Linq;
using Utilities;
using RenmeRia.HtmlControls;
using MonoMac.WebKit;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Timers;
using WindowButtons = RenmeRia.Controllers.modal.WindowButtons;


namespace RenmeRia.Controllers.settings
{
	public class WindowHeader : MouseDragArea
	{
		public event EventHandler MaximizeButtonClicked;
		public event EventHandler CloseButtonClicked;
		public event EventHandler MinimizeButtonClicked;

		WindowButtons controlArea = null;
		Label titleLabel;
		/// <summary>
		/// Guards against overlapping moves when monitor callbacks queue up on the main thread.
		/// </summary>
		private bool isRunning = false;
		/// <summary>
		/// Window position captured at mouse-down. Moves are always offset from it, not from the
		/// last move, so small errors do not add up.
		/// </summary>
		private PointF windowPositionOriginal;

		public WindowHeader(DomElement bound)
			: base(bound)
		{

		}
		
		protected override void Bind(DomDocument document)
		{
			base.Bind(document);
			controlArea = AddRequiredField<WindowButtons>(document, bound, "WindowButtons", "controlArea");
			titleLabel = AddRequiredField<Label>(document, bound, "Label", "titleLabel");
			HandlePostBind(document);
		}

		void ElapsedEventHandler(Object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
		{
			Bound.BeginInvokeOnMainThread(() =>
				{
					GlobalEventMouseMove(this, EventArgs.Empty);
				});
		}

		protected override void HandlePostBind(DomDocument document)
		{
			controlArea.CloseButtonClicked += CloseButtonClickEventHandler;
			controlArea.MaximizeButtonClicked += HandleMaximizeClick;
			controlArea.MinimizeButtonClicked += HandleMinimizeClick;
		}

		private void HandleMinimizeClick(object sender, EventArgs e)
		{
			if (MinimizeButtonClicked != null)
			{
				MinimizeButtonClicked(bound, EventArgs.Empty);
			}
		}

		private void HandleMaximizeClick(object sender, EventArgs e)
		{
			if (MaximizeButtonClicked != null)
			{
				MaximizeButtonClicked(bound, EventArgs.Empty);
			}
		}

		private void CloseButtonClickEventHandler(object sender, EventArgs e)
		{
			if (CloseButtonClicked != null)
			{
				CloseButtonClicked(bound, EventArgs.Empty);
			}
		}

		public void RegisterGlobalEvents()
		{
			GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += ElapsedEventHandler;
		}

		public void GlobalEventMouseMove(object sender, EventArgs ea)
		{
			// A press that started on the window buttons must not drag the window.
			if (controlArea.IsMouseDown)
			{
				return;
			}

			if (isRunning)
			{
				return;
			}
			isRunning = true;

			try
			{
				// The value is a bitmask of held buttons. Anything but 1 (no button, another
				// button, or several) ends the drag.
				if (NSEvent.CurrentPressedMouseButtons != 1)
				{
					ClearMouseDown();
					controlArea.ClearMouseDown();
					UnRegisterGlobalEvents();
					return;
				} 

				MoveWindow(DownPoint, NSEvent.CurrentMouseLocation);
			}
			catch
			{
				// Any failure while moving is swallowed. The finally block still resets isRunning.
				return;
			}
			finally
			{
				isRunning = false;
			}
		}

		public override void OnMouseLocationChange(PointF originalLocation, PointF lastPoint, PointF newLocation)
		{
			base.OnMouseLocationChange(originalLocation, lastPoint, newLocation);
			MoveWindow(DownPoint, NSEvent.CurrentMouseLocation);
		}

		public void UnRegisterGlobalEvents()
		{
			GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges -= ElapsedEventHandler;
		}

		public override void OnMouseDownChange()
		{
			if (controlArea.IsMouseOver)
			{
				// Pressing over the window buttons cancels the header's mouse-down so that the
				// buttons get the click, not a drag.
				ClearMouseDown();
				return;
			}

			// Read on both press and release. Only the value read at press is used while dragging.
			windowPositionOriginal = GlobalUIController.Instance.Settings.GetWindowPosition();

			if (IsMouseDown)
			{
				RegisterGlobalEvents();
			}
			else
			{
				UnRegisterGlobalEvents();
			}

			controlArea.ClearMouseDown();
		}

		private void MoveWindow(PointF originalPoint, PointF newLocation)
		{			
			PointF diff = GlobalUIController.CalcDiff(originalPoint, newLocation);

			// Skips the move when the cursor has not shifted past float precision.
			if (Math.Abs(diff.X) <= float.Epsilon && Math.Abs(diff.Y) <= float.Epsilon)
			{
				return;
			}

			PointF newPosition = GlobalUIController.Sum(windowPositionOriginal, diff);

			GlobalUIController.Instance.Settings.MoveWindow(
				newPosition);
		}

		public void SetTitleLabel(string label)
		{
			titleLabel.StringValue = label;
		}
	}
}
