/*
 * Turns an HTML header element into a drag handle for the main window, forwards its window-button
 * clicks as its own events, and shows the selected device's name. Bind must run first: it resolves
 * the button area and title label, then HandlePostBind subscribes to their clicks and to device
 * changes. Pressing on the header, but not on the buttons, saves the window position and
 * subscribes to the global mouse monitor. Each monitor notification runs GlobalEventMouseMove on
 * the main thread, which either moves the window or ends the drag and unsubscribes once the
 * primary button is released.
 */
using System;
using System.Linq;
using System.Drawing;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using IxreRia.BLManager.Entities;

namespace RenmeRia.Controllers.index
{
	public class WindowHeader : MouseDragArea, IEventsUser
	{
		/// <summary>
		/// Window position saved at mouse-down; MoveWindow adds the mouse offset to this anchor
		/// rather than to the current position, so repeated moves during one drag do not add up.
		/// </summary>
		private PointF         windowPositionOriginal;
		private WindowButtons  controlArea;
		private Label          titleText;
		/// <summary>
		/// Reentrancy guard for GlobalEventMouseMove, so an update that arrives while another is
		/// still running is dropped.
		/// </summary>
		private Boolean        isRunning = false;

		public event EventHandler MaximizeButtonClicked;
		public event EventHandler CloseButtonClicked;
		public event EventHandler MinimizeButtonClicked;

        public WindowHeader(DomElement bound)
            : base(bound)
        {
        }
		
        #region Global mouse Events registration
        /// <summary>
        /// Monitor callbacks are queued onto the main thread before GlobalEventMouseMove runs,
        /// since it reads NSEvent state and moves the window.
        /// </summary>
        private void ElapsedEventHandler (Object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
        {
            Bound.BeginInvokeOnMainThread(delegate {
                GlobalEventMouseMove(this, EventArgs.Empty);
            });
        }
        #endregion

        #region ControlBase methods
        protected override void HandlePostBind (DomDocument document)
        {
            controlArea.CloseButtonClicked    += CloseButtonClickEventHandler;
            controlArea.MaximizeButtonClicked += HandleMaximizeClick;
            controlArea.MinimizeButtonClicked += HandleMinimizeClick;

            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
        }
		private void HandleEventControllerInstanceDeviceChanged (object sender, DeviceChangedEventArgs e)
        {
            DeviceInfoStruct dev = e.Item;

            // An empty device ID clears the title instead of showing a name.
            if (dev.ID == Guid.Empty) {
                titleText.StringValue = "";
            } else {
                titleText.StringValue = e.Item.Name;
            }
        }
		/// <summary>
		/// Re-raises with the header's bound element as sender instead of the inner button; the
		/// maximize and close handlers below do the same.
		/// </summary>
		private void HandleMinimizeClick (object sender, EventArgs e)
		{
			if (MinimizeButtonClicked != null) {
                MinimizeButtonClicked (bound, EventArgs.Empty);
			}
		}
		private void HandleMaximizeClick (object sender, EventArgs e)
		{
			if (MaximizeButtonClicked != null) {
                MaximizeButtonClicked (bound, EventArgs.Empty);
			}
		}
		
		private void CloseButtonClickEventHandler (object sender, EventArgs e)
		{
			if (CloseButtonClicked != null) {
                CloseButtonClicked (bound, EventArgs.Empty);
			}
		}
		#endregion

        #region IEventsUser implementation
        public void RegisterGlobalEvents()
        {
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += ElapsedEventHandler;
        }
        /// <summary>
        /// Does nothing while the window buttons are pressed or while another update is still
        /// running. The finally block always clears isRunning, and any exception is dropped so the
        /// next notification can try again.
        /// </summary>
        public void GlobalEventMouseMove (Object sender, EventArgs ea)
        {
            if (controlArea.IsMouseDown)
                return;

            if (isRunning)
                return;

            isRunning = true;

            try {
                uint buttonState = NSEvent.CurrentPressedMouseButtons;
                // Bit 0x01 is the primary button; for example, a state of 0 ends the drag,
                // clearing both mouse-down states and detaching from the global monitor.
                if ((buttonState & 0x01) != 0x01) {
                    ClearMouseDown ();
                    controlArea.ClearMouseDown ();
                    UnRegisterGlobalEvents ();
                } else {
                    MoveWindow (DownPoint, NSEvent.CurrentMouseLocation);
                }
            } catch {;
            } finally {
                isRunning = false;
            }
        }
        
        /// <summary>
        /// Drag moves seen by the header itself move the window from the same DownPoint anchor as
        /// global updates.
        /// </summary>
        public override void OnMouseLocationChange (PointF originalLocation, PointF lastPoint, PointF newLocation)
        {
            base.OnMouseLocationChange (originalLocation, lastPoint, newLocation);
            MoveWindow (DownPoint, NSEvent.CurrentMouseLocation);
        }
        
        public void UnRegisterGlobalEvents()
        {
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges -= ElapsedEventHandler;
        }
        public override void OnMouseDownChange()
        {
            // A press over the window buttons is cancelled at once, so clicking minimize or close
            // never starts a drag.
            if(this.controlArea.IsMouseOver)
            {
                this.ClearMouseDown();
                return;
            }
            
            // Captured on both press and release, so the next drag always starts from where the
            // window is now.
            windowPositionOriginal = GlobalUIController.Instance.Main.GetWindowPosition();
            
            if (IsMouseDown) {
                // Global tracking keeps the drag going when the cursor leaves the header.
                RegisterGlobalEvents();
            } else {
                UnRegisterGlobalEvents();
            }

            controlArea.ClearMouseDown();
        }
        private void MoveWindow (PointF originalPoint, PointF newLocation)
        {
            PointF diffPoint = GlobalUIController.CalcDiff (originalPoint, newLocation);

            // Make sure we move only if the mouse point has changed
            if (Math.Abs (diffPoint.X) > float.Epsilon || Math.Abs (diffPoint.Y) > float.Epsilon) {
                // The offset from CalcDiff is applied to the position saved at mouse-down, not to
                // the window's current position.
                PointF newPoint = GlobalUIController.Sum (windowPositionOriginal, diffPoint);
                GlobalUIController.Instance.Main.MoveWindow (newPoint);
            }
        }
        public void UnregisterEvents()
        {
            EventController.Instance.DeviceChanged -= HandleEventControllerInstanceDeviceChanged;
        }
        #endregion

        #region ControlBase implementation
        protected override void Bind(DomDocument document)
        {
            // The base bind runs before the children are resolved, and HandlePostBind comes last
            // because it subscribes to controlArea's events.
            base.Bind (document);
            
            controlArea             = this.AddRequiredField<WindowButtons>(document,      bound, "WindowButtons", "controlArea");
            titleText               = this.AddRequiredField<Label>(document,              bound, "Label", "titleText");
            
            HandlePostBind(document);
        }
        #endregion
	}
}
