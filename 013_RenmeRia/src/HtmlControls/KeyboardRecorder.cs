using System;
using System.Drawing;
using MonoMac.WebKit;
using MonoMac.AppKit;
using MonoMac.Foundation;

using RenmeRia.Controllers.index;
using UtilitiesMac;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.MivoVex;
using ScriptEnginePlaceholder = IxreRia.MivoVex.ScriptEnginePlaceholder;
using IxreRia.CommunicationsManager;
using IxreRia.Actions;

namespace RenmeRia.HtmlControls
{
	public class KeyboardRecorder : TextArea, IEditor<ActionListCollection>
	{
		private ActionListCollection action;
		private KBHookManagerHIDs kbHook = null;

		private ActionListParser actionListParser = new ActionListParser();

		private Point absPosition;

		private bool isMouseOver = false;
		private bool fieldIsFocused = false;
		private bool isInView = true;
		private bool displaying = false;

		private volatile bool hasMoreActions = false;

		public KeyboardRecorder (DomElement bound) : base(bound)
		{
		}

		private bool isDefault = false;
		private bool isEdited  = false;
		private bool currMouseRecording = false;

		public event EventHandler OnHelpTextStateChange;
		private bool delays = false;

		public void SetRecordDelays(bool isChecked)
		{
			delays = isChecked;
			// kbHook is created only in HandlePostBind, so calling this before Bind throws.
			kbHook.DelayRecord = delays;
		}

		protected override void Bind(DomDocument document)
		{
			base.Bind(document);

			HandlePostBind(document);
			RegisterEvents();
			FireHelpTextStateChange();

			GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += HandleOnMousePositionOrStateChanges;
		}

		public bool FieldIsFocused
		{
			get{return fieldIsFocused;}
		}

		public bool IsDefault
		{
			get{return isDefault;}
		}

		public bool IsEdited
		{
			get{return isEdited;}
		}

		private void HandleOnMousePositionOrStateChanges(object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
		{
			bool shouldDefocus = false;

			// default defocus on first click outside the controller
			if(!isMouseOver && e.Keys > 0)
			{
				shouldDefocus = true;
			}

			if(shouldDefocus)
			{
				BeginInvokeOnMainThread(delegate {
					// The block runs on the main thread outside the normal run loop pool, so it
					// needs its own autorelease pool for the Cocoa objects it creates.
					using (NSAutoreleasePool autoreleasePool = new NSAutoreleasePool())
					{
						bound.Blur();
					}
				});
			}
		}

		public void OnDisableRecordingExternalTrigger(object sender, EventArgs e)
		{
			if(kbHook == null)
			{
				return;
			}

			//If the cursor is in the text box, make it leave it
			if(this.fieldIsFocused)
			{
				this.SetFieldState(false);
			}
		}

		public void SetFieldState(bool fieldIsFocused)
		{
			this.fieldIsFocused = fieldIsFocused;
			UpdateRecordingState();
			//turn off recording of the mouse if the textfield is no longer active
			SetMouseRecording(isMouseOver);

			HandleHelpTextStateChange();
		}

		private bool RecodingState ()
		{
			// Record keys only while the field is focused, the engine is active and the control is
			// in view. Losing any one of these stops the hook.
			return fieldIsFocused && BLManager.IsSSEActive && isInView;
		}

		public void FireHelpTextStateChange()
		{
			if(OnHelpTextStateChange != null)
			{
				OnHelpTextStateChange(this, EventArgs.Empty);
			}
		}

		public void HandleHelpTextStateChange()
		{
			FireHelpTextStateChange();
		}

		public void SetEdited(bool isEdited)
		{
			if(this.isEdited == isEdited)
			{
				return;
			}

			this.isEdited = isEdited;

			HandleHelpTextStateChange();
		}


		public Point CalcAbsPosition()
		{
			string evalText = string.Format("$(window.document.getElementById('{0}')).offset().left", Id);
			NSObject obj = bound.EvaluateWebScript(evalText);
			if(!(obj is NSNumber))
			{
				return Point.Empty;
			}

			NSNumber num = (NSNumber)obj;
			int x = (int)num;
			int absX = x;

			evalText = string.Format("$(window.document.getElementById('{0}')).offset().top", Id);
			obj = bound.EvaluateWebScript(evalText);
			if(!(obj is NSNumber))
			{
				return Point.Empty;
			}

			num = (NSNumber)obj;
			x = (int)num;
			// Add the element height so that the point is the bottom-left corner of the field, not
			// the top-left.
			int absY = x + bound.ClientHeight;

			return new Point(absX, absY);
		}

		public Point AbsPosition
		{
			get{return absPosition;}
		}

		public Point PointToBase(Point absPosition, NSWindow win)
		{
			if(win == null)
			{
				return Point.Empty;
			}

			// Flip Y, because the page measures from the top and Cocoa window coordinates measure
			// from the bottom.
			PointF newPoint = win.ConvertBaseToScreen(new PointF(absPosition.X, (float)win.ContentView.Bounds.Height - absPosition.Y));
			return new Point((int)newPoint.X, (int)newPoint.Y);
		}

		private Point TranslateToGlobal(Point absPosition)
		{
			NSWindow win = NSApplication.SharedApplication.KeyWindow;

			if(win == null)
			{
				win = NSApplication.SharedApplication.MainWindow;
			}

			Point toGlobal = PointToBase(absPosition, win);

			return toGlobal;
		}

		private void HandleMousePositionChange(object sender, GlobalMousePositionMonitor.MousePositionEventArgs e)
		{
			try
			{
				// Synchronous, because the web script evaluation and the window conversion must
				// run on the main thread.
				NSApplication.SharedApplication.InvokeOnMainThread(delegate
			    {
					//CF Objects are not thread safe, so we need to run this on the main thread

					try
					{
						absPosition = CalcAbsPosition();
						Point globalPosition = TranslateToGlobal(absPosition);

						int inset = 5;
						// Grow the hit box by 5 px on each side so that small jitter at the edge
						// does not stop mouse recording. A 100x20 field becomes 110x30.
						Rectangle absRect = new Rectangle(globalPosition.X - inset, globalPosition.Y - inset, bound.ClientWidth + inset*2, bound.ClientHeight + inset*2);
						PointF newPos = e.NewPosition;
						if(!absRect.IntersectsWith(new Rectangle((int)newPos.X, (int)e.NewPosition.Y, 1, 1)))
						{
							SetMouseRecording(false);
						}
					}
					catch
					{
					}
				});
			} catch {
				//May have issues invoking on main thread during shutdown..
			}
		}

		public void SetMouseRecording (bool isMouseRecording)
		{
			if (kbHook == null)
				return;

			bool mouseRecordingState = fieldIsFocused && isMouseRecording;
			// Returns early only when mouse recording is off and stays off. When it stays on, the
			// handler is detached and attached again, so it is never subscribed twice and
			// SetMouseMode is sent again.
			if(currMouseRecording == mouseRecordingState && !currMouseRecording)
			{
				return;
			}

			// Always detach first, so that at most one subscription exists whatever the previous
			// state was.
			GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges -= HandleMousePositionChange;
			if(mouseRecordingState)
			{
				GlobalMousePositionMonitor.Instance.OnMousePositionOrStateChanges += HandleMousePositionChange;
			}
			
			currMouseRecording = mouseRecordingState;


			kbHook.SetMouseMode(mouseRecordingState);

		}

		public void FireKeyLogged (object sender, EventArgs e)
		{
			DisplayActionList(kbHook.StartAction);
			FireStateChange();
		}

		public void FireFirstKeyLogged (object sender, EventArgs e)
		{
			// The first key of a new capture starts a fresh list, so typing replaces the old
			// recording and does not append to it.
			kbHook.StartAction = new ActionList();
		}

		public void SetIsDefault(bool newDefault)
		{
			if(newDefault == isDefault)
			{
				return;
			}

			isDefault = newDefault;

			HandleHelpTextStateChange();
		}

		private void UpdateRecordingState ()
		{
			if (kbHook == null)
				return;

			bool isTextboxFocused = RecodingState ();

			Utilities.SystemOutput.WriteLine("New recording state {0}", isTextboxFocused);

			// Nothing to do when the hook already matches the wanted state. This keeps StartHook
			// and EndHook from being called twice.
			if(isTextboxFocused == kbHook.Hooked)
			{
				return;
			}

			// Detach before attaching, so that repeated focus cycles do not stack duplicate
			// FirstKeyLogged and KeyLogged handlers.
			kbHook.FirstKeyLogged -= FireFirstKeyLogged;
			kbHook.KeyLogged -= FireKeyLogged;

			if (isTextboxFocused)
			{
				kbHook.FirstKeyLogged += FireFirstKeyLogged;
				kbHook.KeyLogged += FireKeyLogged;
				kbHook.StartHook ();
			}
			else
			{
				kbHook.EndHook ();
			}
		}

		private void DisplayActionList (ActionList newActionList)
		{
			// Re-entrant or concurrent calls do not render themselves; they flag that another pass
			// is needed and return at once.
			if(displaying)
			{
				hasMoreActions = true;
				return;
			}
			displaying = true;

			try {
				string userString = "";

				hasMoreActions = true;

				// Coalescing loop: a call that arrives while this one is rendering only sets
				// hasMoreActions, and this loop then renders again. The flag is set before the
				// first pass so the body runs at least once, and it is cleared at the top of each
				// pass so a request that arrives mid-render causes one more pass.
				while(hasMoreActions)
				{
					hasMoreActions = false;

					userString = "";

					ScriptEnginePlaceholder.UserStringStruct userStringStruct = actionListParser.UserStringFromData (newActionList);

					string finalText = "";
					bool flipper = true;
					try{
						// ColorIndex holds segment boundaries, so N indices give N-1 segments. For
						// example, boundaries [0, 3, 7] on "Ctrl+A" give "Ctr" and "l+A", with the
						// second segment clamped from 4 to 3 characters.
						for(int i = 0; i < userStringStruct.ColorIndex.Count - 1; i++)
						{
							int newStart = userStringStruct.ColorIndex[i];
							int newLength = userStringStruct.ColorIndex[i+1] - userStringStruct.ColorIndex[i];
							string s = userStringStruct.UserString;
							if(newStart > s.Length)
							{
								break;
							}
							// Clamp the last segment to the string end so Substring cannot run
							// past it.
							if(newStart + newLength > s.Length)
							{
								newLength = s.Length - newStart;
							}
							string thatToShowUser = userStringStruct.UserString.Substring (newStart, newLength);

							finalText += thatToShowUser;

							flipper = !flipper;
						}
					}catch (Exception e){
						Utilities.LogWriter.LogSystem(e.ToString());
					}

					userString = @finalText;

					SetValue (userString);
				}
			} finally {
				displaying = false;
			}
		}

		public void FireStateChange ()
		{
			if(OnChange != null)
			{
				BeginInvokeOnMainThread(delegate {
						using (NSAutoreleasePool autoreleasePool = new NSAutoreleasePool())
						{
							OnChange(this, EventArgs.Empty);
						}
				});
			}
		}

		#region Event Overrides
		private void activeChange (object sender, EventArgs e)
		{
			UpdateRecordingState ();
			SetMouseRecording (isMouseOver);
		}

		public void HandleClearClick (object sender, EventArgs e)
		{
			// Like SetRecordDelays, this needs kbHook and so is valid only after Bind.
			kbHook.StartAction = new ActionList();
			DisplayActionList (kbHook.StartAction);
			FireStateChange ();
		}
		#endregion

		public bool Delays
		{
			get{return delays;}
		}


		public event EventHandler OnChange;
		public event EventHandler FocusIn;
		public event EventHandler FocusOut;
		public event EventHandler MouseUp;
		public event EventHandler MouseOut;
		public event EventHandler MouseOver;

		protected override void HandlePostBind (DomDocument document)
		{
			if (kbHook == null)
			{
				kbHook = new KBHookManagerHIDs ();
				kbHook.DelayRecord = delays;
				// A new hook starts unhooked so that UpdateRecordingState's comparison with Hooked
				// starts from a known state.
				kbHook.EndHook ();
			}

			// Remove before adding, so that a second bind does not subscribe activeChange twice.
			BLManager.OnApplicationActiveChange -= activeChange;
			BLManager.OnApplicationActiveChange += activeChange;

			this.FocusIn += OnFocus;
			this.FocusOut += OnBlur;
			this.MouseUp += OnClick;
			this.MouseOver += OnMouseOver;
			this.MouseOut += OnMouseOut;
		}

		private void OnMouseOut(object sender, EventArgs e)
		{
			Utilities.SystemOutput.WriteLine("mouseleave");
			isMouseOver = false;
			SetMouseRecording (isMouseOver);
		}

		private void OnMouseOver(object sender, EventArgs e)
		{
			Utilities.SystemOutput.WriteLine("mouseenter");
			isMouseOver = true;
			SetMouseRecording (isMouseOver);

		}

		private void BeginInvokeOnMainThread(NSAction action)
		{
			bound.BeginInvokeOnMainThread(action);
		}

		private void OnBlur(object sender, EventArgs e)
		{
			// Deferred to the main thread because SetFieldState changes the hook and mouse monitor
			// state.
			BeginInvokeOnMainThread(delegate {
					SetFieldState(false);
			});
		}
		
		private void OnFocus(object sender, EventArgs e)
		{
		}

		private bool FieldHasFocus
		{
			get
			{
				try{
					string evalText = string.Format("$(window.document.getElementById('{0}')).is(\":focus\")", Id);
					NSObject obj = bound.EvaluateWebScript(evalText);
					// Anything other than a number, for example an undefined result, counts as not
					// focused.
					if(!(obj is NSNumber))
					{
						NSLogWrapper.Log(obj);
						return false;
					}

					NSNumber num = (NSNumber)obj;
					int x = (int)num;
					return (x != 0);

				}catch{
					return false;
				}
			}
		}

		private void OnClick(object sender, EventArgs e)
		{
			BeginInvokeOnMainThread(delegate {
				// Asks the page whether the field really has focus, since a mouseup alone does not
				// mean it gained focus.
				SetFieldState(FieldHasFocus);
			});
		}

		#region IEditor implementation
		public void Load (ActionListCollection item)
		{
			action = item;

			// Combine is called twice so the hook and the display each get their own list rather
			// than a shared one.
			kbHook.StartAction = action.Combine();
			DisplayActionList(action.Combine());

			// The focus request runs only when the control is out of view. The check is repeated
			// inside the delegate because isInView may change before the main thread runs it.
			if(!isInView)
			{
				BeginInvokeOnMainThread(delegate {
					if(!isInView)
					{
						return;
					}

					//The textbox will get focus.
					SetFieldState(true);
				});
			}
		}

		public ActionListCollection Create ()
		{
			ActionListCollection defaultScript = new ActionListCollection();
			return defaultScript;
		}

		public ActionListCollection Save ()
		{
			ActionListCollection toReturn = new ActionListCollection();

			ActionList onDown, onUp;
			ActionList toResplit = new ActionList();
			// Splits the single recorded list into press and release lists. toResplit is an empty
			// list passed in.
			ActionList.Resplit(kbHook.StartAction, toResplit, out onDown, out onUp);

			toReturn.Add(ActionListCollection.ActionListType.OnDown, onDown);
			toReturn.Add(ActionListCollection.ActionListType.OnUp, onUp);
			action = toReturn;

			return action;
		}

		public bool IsValid ()
		{
			return true;
		}
		#endregion

		DomEventRedirect focus;
		DomEventRedirect blur;
		DomEventRedirect click;
		DomEventRedirect onmouseover;
		DomEventRedirect onmouseout;

		#region Method Registrations
		private void RegisterEvents()
		{
			click = new DomEventRedirect(HandleMouseUp);
			onmouseover = new DomEventRedirect(HandleMouseOver);
			onmouseout = new DomEventRedirect(HandleMouseOut);
			focus = new DomEventRedirect(HandleFocusIn);
			blur = new DomEventRedirect(HandleFocusOut);
			// Listen in the capture phase so the field sees these events before child elements
			// handle them.
			bound.AddEventListener("focusin", focus, true);
			bound.AddEventListener("focusout", blur, true);
			bound.AddEventListener("mouseup", click, true);
			bound.AddEventListener("mouseover", onmouseover, true);
			bound.AddEventListener("mouseout", onmouseout, true);
		}

		public void HandleFocusIn (object sender, EventArgs e)
		{
			if(FocusIn != null)
			{
				FocusIn (this, EventArgs.Empty);
			}
		}

		public void HandleFocusOut (object sender, EventArgs e)
		{
			if(FocusOut != null)
			{
				FocusOut(this, EventArgs.Empty);
			}
		}

		public void HandleMouseUp (object sender, EventArgs e)
		{
			if(MouseUp != null)
			{
				MouseUp(this, EventArgs.Empty);
			}
		}

		public void HandleMouseOut (object sender, EventArgs e)
		{
			if(MouseOut != null)
			{
				MouseOut(this, EventArgs.Empty);
			}
		}

		public void HandleMouseOver (object sender, EventArgs e)
		{
			if(MouseOver != null)
			{
				MouseOver(this, EventArgs.Empty);
			}
		}


		#endregion
		
	}
}
