/*
 * Base for HTML-bound controls that track hovering and dragging. Bind registers five DOM
 * listeners. Mouseover and mouseout set isMouseOver and raise OnMouseOverChange. Mousedown records
 * the screen position from NSEvent and sets isMouseDown, mouseup clears it, and both call the
 * OnMouseDownChange hook. While the button is down, each mousemove calls OnMouseLocationChange
 * with the press point, the previous point and the current point, then stores the current point as
 * the previous one. Subclasses react by overriding the two virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using MonoMac;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.WebKit;
using RenmeRia.HtmlControls;

namespace RenmeRia
{
    public abstract class MouseDragArea : Control
    {
        //The DomEventRedirect Classes
        DomEventRedirect onmouseover;
        DomEventRedirect onmouseout;
        DomEventRedirect mousedown;
        DomEventRedirect mouseup;
        DomEventRedirect mousemove;

        private EventHandler _MouseOverChanged;

        /// <summary>
        /// Set only by the DOM mouseover and mouseout handlers.
        /// </summary>
        bool isMouseOver = false;
        /// <summary>
        /// Gates mousemove handling; it is cleared by mouseup or by ClearMouseDown.
        /// </summary>
        bool isMouseDown = false;
        /// <summary>
        /// Screen coordinates from NSEvent.CurrentMouseLocation at the last mousedown, not page
        /// coordinates from the DOM event.
        /// </summary>
        PointF downPoint = PointF.Empty;
        /// <summary>
        /// Reset to downPoint at each mousedown, so the first move is measured from the press.
        /// </summary>
        PointF lastPoint = PointF.Empty;

        public MouseDragArea(DomElement bound)
            : base(bound)
        {
            onmouseover = new DomEventRedirect(onmouseover_EventHandler);
            mousedown = new DomEventRedirect(mousedown_EventHandler);
            mouseup = new DomEventRedirect(mouseup_EventHandler);
            mousemove = new DomEventRedirect(mousemove_EventHandler);
            onmouseout = new DomEventRedirect(onmouseout_EventHandler);
            onmouseover = new DomEventRedirect(onmouseover_EventHandler);
        }

        /// <summary>
        /// Lock-free subscription with retry, the same pattern as the other controls.
        /// </summary>
        public event EventHandler OnMouseOverChange
        {
            add
            {
                EventHandler cb, n;

                do
                {
                    cb = _MouseOverChanged;
                    n = (EventHandler)Delegate.Combine (cb, value);
                }
                while (Interlocked.CompareExchange (ref _MouseOverChanged, n, cb) != cb);
            }
            remove
            {
                EventHandler cb, n;
                do
                {
                    cb = _MouseOverChanged;
                    n = (EventHandler)Delegate.Remove (cb, value);
                }
                while (Interlocked.CompareExchange (ref _MouseOverChanged, n, cb) != cb);
            }
        }

        public bool IsMouseDown
        {
            get
            {
                return isMouseDown;
            }
        }

        public bool IsMouseOver
        {
            get
            {
                return isMouseOver;
            }
        }

        /// <summary>
        /// Calls subscribers synchronously with this control as the sender, and does nothing when
        /// there are none.
        /// </summary>
        public void FireMouseOverChange()
        {
            if (_MouseOverChanged != null)
                _MouseOverChanged(this, EventArgs.Empty);
        }

        public void onmouseover_EventHandler(object sender, EventArgs e)
        {
            isMouseOver = true;
            FireMouseOverChange();
        }

        public void onmouseout_EventHandler(object sender, EventArgs e)
        {
            isMouseOver = false;
            FireMouseOverChange();
        }

        public void FireMouseDownChange()
        {
            OnMouseDownChange();
        }

        /// <summary>
        /// Positions are captured before isMouseDown is set and the hook runs, so OnMouseDownChange
        /// already sees the new DownPoint.
        /// </summary>
        public void mousedown_EventHandler(object sender, EventArgs e)
        {
            downPoint = NSEvent.CurrentMouseLocation;
            lastPoint = downPoint;
            isMouseDown = true;
            FireMouseDownChange();
        }

        /// <summary>
        /// Clears only the flag; downPoint and lastPoint keep their values until the next
        /// mousedown.
        /// </summary>
        public void mouseup_EventHandler(object sender, EventArgs e)
        {
            isMouseDown = false;
            FireMouseDownChange();
        }

        /// <summary>
        /// Stops drag tracking without calling OnMouseDownChange, unlike mouseup.
        /// </summary>
        public void ClearMouseDown()
        {
            isMouseDown = false;
        }

        public PointF DownPoint
        {
            get
            {
                return downPoint;
            }
        }

        /// <summary>
        /// For overriding!
        /// </summary>
        public virtual void OnMouseDownChange()
        {
        }

        /// <summary>
        /// For overriding!
        /// </summary>
        /// <param name="originalLocation">The location that the mouse was at the mousedown event</param>
        /// <param name="lastPoint">The previous location of the mouse</param>
        /// <param name="newLocation">The current location of the mouse</param>
        public virtual void OnMouseLocationChange(PointF originalLocation, PointF lastPoint, PointF newLocation)
        {
        }

        /// <summary>
        /// The hook runs before lastPoint is updated, so it gets the previous position. Pressing at
        /// (100,100), then moving to (105,100) and (110,100), gives the calls
        /// (100,100),(100,100),(105,100) and then (100,100),(105,100),(110,100).
        /// </summary>
        public void FireOnMouseLocationChange(PointF downPoint, PointF currentMouseLocation)
        {
            OnMouseLocationChange(downPoint, lastPoint, currentMouseLocation);
            lastPoint = currentMouseLocation;
        }

        /// <summary>
        /// Moves with the button up are ignored, so hovering never reaches OnMouseLocationChange.
        /// </summary>
        public void mousemove_EventHandler(object sender, EventArgs e)
        {
            if (!isMouseDown)
                return;

            FireOnMouseLocationChange(downPoint, NSEvent.CurrentMouseLocation);
        }

        /// <summary>
        /// All listeners use capture, so they also run for events aimed at child elements.
        /// Mouseover and mouseout therefore fire when the pointer crosses between children, which
        /// can raise OnMouseOverChange several times while the pointer stays inside.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            // Adds listeners
            bound.AddEventListener("mouseover", onmouseover, true);
            bound.AddEventListener("mouseout", onmouseout, true);
            bound.AddEventListener("mousedown", mousedown, true);
            bound.AddEventListener("mouseup", mouseup, true);
            bound.AddEventListener("mousemove", mousemove, true);
        }
    }
}
