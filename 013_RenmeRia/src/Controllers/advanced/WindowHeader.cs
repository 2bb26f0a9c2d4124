/*
 * Makes the HTML title bar drag the editor window and relays the buttons' close, maximize and
 * minimize events with the bound element as sender. A press outside the button area records the
 * window position and subscribes to the global mouse monitor. Each monitor event is moved onto the
 * main thread, and while only the left button is held, MoveWindow places the window at the
 * recorded position plus the cursor's offset from DownPoint. Releasing clears both press states
 * and unsubscribes; DOM mouse moves also drive MoveWindow.
 */
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;
using System;
using System.Drawing;

namespace RenmeRia.Controllers.advanced
{
    public class WindowHeader : MouseDragArea
    {
        public event EventHandler MaximizeButtonClicked;

        public event EventHandler CloseButtonClicked;

        public event EventHandler MinimizeButtonClicked;

        /// <summary>
        /// Recorded at each press or release; every move offsets from it rather than from the
        /// previous step, so small errors do not accumulate.
        /// </summary>
        private PointF windowPositionOriginal;
        WindowButtons controlArea;
        Label titleLabel;
        /// <summary>
        /// Re-entrancy flag: a monitor event arriving while a move is in progress is dropped.
        /// </summary>
        bool isRunning = false;

        public WindowHeader(DomElement bound)
            : base(bound)
        {
        }

        private void ElapsedEventHandler(object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
        {
            // Window moves are marshalled onto the main thread here.
            Bound.BeginInvokeOnMainThread(delegate
            {
                GlobalEventMouseMove(this, EventArgs.Empty);
            });
        }

        protected override void HandlePostBind(DomDocument document)
        {
            controlArea.CloseButtonClicked +=CloseButtonClickEventHandler;
            controlArea.MaximizeButtonClicked +=HandleMaximizeClick;
            controlArea.MinimizeButtonClicked+=HandleMinimizeClick;
        }

        private void HandleMinimizeClick(object sender, EventArgs e)
        {
            if(MinimizeButtonClicked != null)
            {
                MinimizeButtonClicked.Invoke(bound, EventArgs.Empty);
            }
        }
        private void HandleMaximizeClick(object sender, EventArgs e)
        {
            if (MaximizeButtonClicked != null)
            {
                MaximizeButtonClicked.Invoke(bound, EventArgs.Empty);
            }
        }
        private void CloseButtonClickEventHandler(object sender, EventArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked.Invoke(bound, EventArgs.Empty);
            }
        }

        public void RegisterGlobalEvents()
        {
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += ElapsedEventHandler;
        }

        public void GlobalEventMouseMove(Object sender,EventArgs ea)
        {
            if (controlArea.IsMouseDown)
            {
                return;
            }
            //The Events above query the mouse so it is more than fast enough.
            //But if we get delays we want to back out.
            if (isRunning) return;

            isRunning = true;
            try
            {
                var leftClickState = NSEvent.CurrentPressedMouseButtons;
                // CurrentPressedMouseButtons is a bitmask with bit 0 for the left button, so 1
                // means left alone. A release, or an extra button such as left plus right giving
                // 3, ends the drag.
                if (leftClickState != 1) // left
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
                
            }
            finally
            {
               // Reset in finally so a swallowed exception does not block all later events.
               isRunning = false;
            }
        }

        public override void OnMouseLocationChange(PointF originalLocation, PointF lastPoint, PointF newLocation)
        {
            base.OnMouseLocationChange(originalLocation, lastPoint, newLocation); //have to make sure we are calling the base.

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
                // A press on the button area is cleared, so clicking close never starts a drag.
                ClearMouseDown();
                return;
            }

            this.windowPositionOriginal = GlobalUIController.Instance.Advanced.GetWindowPosition();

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
        private void MoveWindow(PointF originalPoint,PointF newLocation)
        {
            var d = GlobalUIController.CalcDiff(originalPoint, newLocation);
            // No window move is issued while the cursor is still at the press point.
            if (Math.Abs(d.X) <= float.Epsilon && Math.Abs(d.Y) <= float.Epsilon) return;

            var currentPoint = GlobalUIController.Sum(this.windowPositionOriginal, d);
            GlobalUIController.Instance.Advanced.MoveWindow(currentPoint);
        }

        public void SetTitleLabel(string label)
        {
            titleLabel.StringValue = label;
        }
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            this.controlArea = AddRequiredField<WindowButtons>(document,  bound, "WindowButtons", "controlArea");
            this.titleLabel = AddRequiredField<Label>(document,  bound, "Label", "titleLabel");

            HandlePostBind(document);
        }
    }
}
