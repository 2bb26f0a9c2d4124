/*
 * Makes the dialog's title bar draggable and passes on the close, maximize and minimize events
 * from its button strip. A mouse down on the header, when it is not over the buttons, records the
 * window's position and subscribes to the global mouse monitor. Each notification from the monitor
 * is posted to the main thread, where GlobalEventMouseMove moves the window by the offset between
 * the press point and the current pointer. The drag ends, and the subscription is removed, once
 * the pressed-button mask is no longer exactly the left button alone. The window position is
 * always computed from the position recorded at mouse down, so small errors never pile up.
 */
using System;

using MonoMac.AppKit;
using RenmeRia.HtmlControls;
using MonoMac.WebKit;

using RenmeRia;



namespace RenmeRia.Controllers.modal
{
    public class WindowHeader : MouseDragArea
    {
        /// <summary>
        /// Window position captured in OnMouseDownChange; every move is applied relative to it.
        /// </summary>
        private System.Drawing.PointF windowPositionOriginal;
        /// <summary>
        /// Re-entrancy flag for GlobalEventMouseMove.
        /// </summary>
        private bool isRunning = false;

        public WindowHeader(DomElement bound) : base (bound) {}

        public event EventHandler MaximizeButtonClicked;
        public event EventHandler CloseButtonClicked;
        public event EventHandler MinimizeButtonClicked;

        private WindowButtons controlArea;
        private Label titleLabel;

        #region Global events ... Mouse move events and Mouse clicks

        /// <summary>
        /// Monitor notifications are posted to the main thread because the handler reads AppKit
        /// state and moves a window.
        /// </summary>
        private void ElapsedEventHandler(object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
        {
            Bound.BeginInvokeOnMainThread(delegate {
                GlobalEventMouseMove(this, System.EventArgs.Empty);
            });
        }

        #endregion

        #region Event handlers

        protected override void HandlePostBind(DomDocument document) {
            controlArea.CloseButtonClicked += CloseButtonClickEventHandler;
            controlArea.MaximizeButtonClicked += HandleMaximizeClick;
            controlArea.MinimizeButtonClicked += HandleMinimizeClick;
        }

        private void HandleMinimizeClick(object sender, System.EventArgs e) {
            if (MinimizeButtonClicked != null)
                MinimizeButtonClicked(bound, System.EventArgs.Empty);
        }

        private void HandleMaximizeClick(object sender, System.EventArgs e) {
            if (MaximizeButtonClicked != null)
                MaximizeButtonClicked(bound, System.EventArgs.Empty);
        }

        private void CloseButtonClickEventHandler(object sender, System.EventArgs e) {
            if (CloseButtonClicked != null)
                CloseButtonClicked(bound, System.EventArgs.Empty);
        }

        #endregion

        #region Drag Area functions

        #region Global event handling for drag

        public void RegisterGlobalEvents() {
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += ElapsedEventHandler;
        }

        /// <summary>
        /// Exits when the button strip owns the press, or when a previous call is still inside the
        /// try block.
        /// </summary>
        public void GlobalEventMouseMove(object sender, EventArgs ea) {
            if (this.controlArea.IsMouseDown) {
                return;
            }
            if (this.isRunning) {
                return;
            }
            this.isRunning = true;

            try {
                // CurrentPressedMouseButtons is a bitmask whose bit 0 is the left button, so 1
                // means only the left button is down. A release (0), or any other button held,
                // clears both mouse-down states and stops listening.
                uint pressedButtons = NSEvent.CurrentPressedMouseButtons;
                if (pressedButtons != 1) {
                    this.ClearMouseDown();
                    this.controlArea.ClearMouseDown();
                    UnRegisterGlobalEvents();
                    return;
                }

                MoveWindow(this.DownPoint, NSEvent.CurrentMouseLocation);
            }
            catch {
            }
            finally {
                this.isRunning = false;
            }
        }

        /// <summary>
        /// Moves from the recorded DownPoint to the current global mouse location, ignoring the
        /// points passed in.
        /// </summary>
        public override void OnMouseLocationChange(System.Drawing.PointF originalLocation, System.Drawing.PointF lastPoint, System.Drawing.PointF newLocation) {
            base.OnMouseLocationChange(originalLocation, lastPoint, newLocation);
            MoveWindow(DownPoint, NSEvent.CurrentMouseLocation);
        }

        public void UnRegisterGlobalEvents() {
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges -= ElapsedEventHandler;
        }

        #endregion

        /// <summary>
        /// A press over the buttons is dropped so that clicking close does not start a drag.
        /// Otherwise the window position is recorded on both press and release. Global tracking is
        /// switched on for a press and off for a release.
        /// </summary>
        public override void OnMouseDownChange() {
            if (this.controlArea.IsMouseOver) {
                this.ClearMouseDown();
                return;
            }

            this.windowPositionOriginal = GlobalUIController.Instance.Modal.GetWindowPosition();
            if (IsMouseDown) {
                RegisterGlobalEvents();
            }
            else {
                UnRegisterGlobalEvents();
            }

            controlArea.ClearMouseDown();
        }


        /// <summary>
        /// Moves of less than float.Epsilon on both axes are skipped. The target is the saved
        /// window position combined with the offset from GlobalUIController, not the current frame.
        /// </summary>
        private void MoveWindow(System.Drawing.PointF originalPoint, System.Drawing.PointF newLocation) {
            System.Drawing.PointF diff = GlobalUIController.CalcDiff(originalPoint, newLocation);
            if (Math.Abs(diff.X) <= float.Epsilon && Math.Abs(diff.Y) <= float.Epsilon)
                return;

            System.Drawing.PointF dest = GlobalUIController.Sum(windowPositionOriginal, diff);
            GlobalUIController.Instance.Modal.MoveWindow(dest);
        }

        #endregion

        #region Design/Bind

        public void SetTitleLabel(string label) {
            titleLabel.StringValue = label;
        }

        /// <summary>
        /// controlArea has to be bound before HandlePostBind subscribes to its three events.
        /// </summary>
        protected override void Bind(DomDocument document) {
            base.Bind (document);
            controlArea = AddRequiredField<WindowButtons>(document, bound, "WindowButtons", "controlArea");
            titleLabel = AddRequiredField<Label>(document, bound, "Label", "titleLabel");
            HandlePostBind (document);
        }

        #endregion
    }
}
