// Stand-in for the host's global keyboard and mouse hook (a Mac-only helper library, UtilitiesMac,
// over the system event tap): no global hook can be had here. While hooked, the keys handed to
// LogKey (what the event tap would deliver) are recorded into StartAction as key actions, with
// the delays between them when DelayRecord is set, and FirstKeyLogged / KeyLogged are raised.
using System;
using System.Diagnostics;
using IxreRia.Actions;

namespace UtilitiesMac
{
	public class KBHookManagerHIDs
	{
		readonly Stopwatch sinceLast = new Stopwatch ();
		bool first = true;

		public bool DelayRecord { get; set; }
		public bool Hooked { get; private set; }
		public bool MouseMode { get; private set; }
		public ActionList StartAction { get; set; } = new ActionList ();

		public event EventHandler FirstKeyLogged;
		public event EventHandler KeyLogged;

		public void StartHook ()
		{
			Hooked = true;
			first = true;
		}

		public void EndHook () => Hooked = false;

		public void SetMouseMode (bool recordMouse) => MouseMode = recordMouse;

		/// <summary>One key event from the hook: HID usage page and id, pressed or released.
		/// Ignored unless hooked; mouse buttons (page 9) only in mouse mode.</summary>
		public void LogKey (uint hidPage, uint hidId, bool press, string name)
		{
			if (!Hooked || (hidPage == 9 && !MouseMode))
				return;
			if (first) {
				first = false;
				FirstKeyLogged?.Invoke (this, EventArgs.Empty);
			} else if (DelayRecord && sinceLast.IsRunning) {
				StartAction.Add (new DelayAction ((uint) sinceLast.ElapsedMilliseconds));
			}
			StartAction.Add (new KeyboardAction (hidPage, hidId, press, name, false));
			sinceLast.Restart ();
			KeyLogged?.Invoke (this, EventArgs.Empty);
		}
	}
}
