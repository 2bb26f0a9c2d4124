using System;
using System.Drawing;
using Localization;
using MonoMac.AppKit;
using MonoMac.Foundation;
using IxreRia;
using IxreRia.BLManager.Entities;
using Utilities;
using Action = IxreRia.BLManager.Entities.Action;
namespace RenmeRia
{
    /// <summary>
    /// this class gets hooked up to mouse down events and links these to a variable
    /// </summary>
    public class DragDropController
    {
        public enum DragDropState
        {
            None,
            Down,
            Dragging
        }

        /// <summary>
        /// Manhattan distance in points that the pointer must travel from the mouse-down spot
        /// before the press counts as a drag; a move of 3 in X and 3 in Y sums to 6 and starts
        /// dragging.
        /// </summary>
        private const float DragDetect = 5;

        private Action _MouseDownAction;
        private Mapping _MouseDownMapping;
        private PointF _MouseDownLoc;
        private DragDropState _DragState;

		#region Events
		public event EventHandler DragStateChange;

		private void FireDragStateChange()
		{
			if (DragStateChange != null)
			{
				DragStateChange(this, EventArgs.Empty);
			}
		}

		public class DropEventArgs : EventArgs
		{
			private Action _MouseDownAction;
			private Mapping _MouseDownMapping;
			private Action _MouseUpAction;
			private Mapping _MouseUpMapping;
			private EventHandler _PostDrop;

			public DropEventArgs(Action _MouseDownAction, Mapping _MouseDownMapping, Action _MouseUpAction, Mapping _MouseUpMapping, EventHandler _PostDrop)
			{
				this._MouseDownAction = _MouseDownAction;
				this._MouseDownMapping = _MouseDownMapping;
				this._MouseUpAction = _MouseUpAction;
				this._MouseUpMapping = _MouseUpMapping;
				this._PostDrop = _PostDrop;
			}

			public Action MouseDownAction
			{
				get { return _MouseDownAction; }
			}

			public Mapping MouseDownMapping
			{
				get { return _MouseDownMapping; }
			}

			public Action MouseUpAction
			{
				get { return _MouseUpAction; }
			}

			public Mapping MouseUpMapping
			{
				get { return _MouseUpMapping; }
			}

			public void FirePostDrop()
			{
				if (_PostDrop != null)
				{
					_PostDrop(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler<DropEventArgs> DropEvent;
		public event EventHandler PostDropEvent;

		/// <summary>
		/// Submit Drop Event
		/// </summary>
		private void FireDrop(Action _MouseUpAction, Mapping _MouseUpMapping)
		{
            // When a mapping is known, sameness is judged by mapping; otherwise by action.
            // Dropping onto the item the drag started from fires nothing.
            if (_MouseUpMapping != null)
            {
                if (_MouseUpMapping == _MouseDownMapping)
                {
                    // drag and drop twice for same key and it should cancel!
                    return;
                }
            }
            else
            {
                if (_MouseUpAction == _MouseDownAction)
                {
                    // drag and drop twice for same key and it should cancel!
                    return;
                }
            }

            if (DropEvent != null)
            {
                // The post-drop handlers are passed along so the drop receiver decides when to run
                // them through FirePostDrop.
                DropEvent(this, new DropEventArgs(_MouseDownAction, _MouseDownMapping, _MouseUpAction, _MouseUpMapping, PostDropEvent));
            }
		}
		#endregion // Events

        private void HandleGlobalMouseMove(object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
        {
            // this has to take place on the main UI thread
            // otherwise eventually the UI will skip hints of "invalid thread access"


            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    // Bit 1 of Keys is read as the primary button; once it is no longer held, the
                    // drag is abandoned even if no MouseUp reached this controller.
                    if ((e.Keys & 1) != 1)
                    {
                        MouseUpCancel();
                        return;
                    }

                    MouseMove(e.NewPosition);
                });

        }

		#region methods
		private void UnregisterEvents()
		{
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges -= HandleGlobalMouseMove;
        }

		/// <summary>
		/// hook onto the global mouse events
		/// </summary>
		private void RegisterEvents()
		{
            // Removing first keeps a repeated MouseDown from attaching the handler twice, which
            // would run every move twice.
            UnregisterEvents();
            GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += HandleGlobalMouseMove;
		}

		/// <summary>
		/// hook up the drag drop events that listen to mouse events
		/// </summary>
		public void MouseDown(PointF _MouseDownLoc, Action _MouseDownAction, Mapping _MouseDownMapping)
		{
			// Global monitoring starts here so moves and releases are seen even outside the view
			// that took the press.
			RegisterEvents();

			// submit variables
			this._MouseDownLoc = _MouseDownLoc;
			this._MouseDownAction = _MouseDownAction;
			this._MouseDownMapping = _MouseDownMapping;

			// send alert
			_DragState = DragDropState.Down;
			FireDragStateChange();
			SystemOutput.WriteLine("DD MouseDown");
		}

		/// <summary>
		/// measures how far the mouse has moved
		/// </summary>
		private float Diff(PointF _MouseDownLoc, PointF currentPoint)
		{
			// Sum of the absolute X and Y offsets, not straight-line distance; (0,0) to (4,3)
			// gives 7.
			return Math.Abs(_MouseDownLoc.X - currentPoint.X) + Math.Abs(_MouseDownLoc.Y - currentPoint.Y);
		}

		public void MouseMove(PointF currentPoint)
		{
			// A move with no press in progress only tidies up and unhooks the global listener.
			if (_DragState == DragDropState.None)
			{
				MouseUpCancel();
				return;
			}

			// Under the threshold the state stays Down, so a plain click never becomes a drag.
			if (Diff(_MouseDownLoc, currentPoint) < DragDetect)
			{
				return;
			}

			// Already dragging: the state change has fired once and is not repeated for every
			// move.
			if (_DragState == DragDropState.Dragging)
			{
				return;
			}

			_DragState = DragDropState.Dragging;
			FireDragStateChange();
		}

		/// <summary>
		/// stop the drag and nevermind about everything
		/// don't fire off anything
		/// </summary>
		public void MouseUpCancel()
		{
			UnregisterEvents();
			_DragState = DragDropState.None;
			FireDragStateChange();
			_MouseDownLoc = PointF.Empty;
		}

		/// <summary>
		/// stop listening for events
		/// fire off an event
		/// </summary>
		public bool MouseUp(Action _MouseUpAction, Mapping _MouseUpMapping)
		{
			bool retVal = false;
			// Only a real drag produces a drop; a press released in the Down state just resets and
			// returns false.
			if (_DragState == DragDropState.Dragging)
			{
				retVal = true;
				SystemOutput.WriteLine("DD MouseUp");
				// The state is cleared before the drop fires, so drop handlers reading DragState
				// see None.
				_DragState = DragDropState.None;
				FireDrop(_MouseUpAction, _MouseUpMapping);
			}
			// Always runs, so the global listener is removed and DragStateChange fires whether or
			// not a drop happened.
			MouseUpCancel();
			return retVal;
		}
		#endregion // methods

		#region properties
		public DragDropState DragState
		{
			get { return _DragState; }
		}

		public Action MouseDownAction
		{
			get { return _MouseDownAction; }
		}

		public Mapping MouseDownMapping
		{
			get { return _MouseDownMapping; }
		}
		#endregion // properties
	}
}
