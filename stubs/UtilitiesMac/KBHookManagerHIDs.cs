// Stand-in for the host's global keyboard and mouse hook (a Mac-only helper library, UtilitiesMac,
// over the system event tap): no global hook can be had here, so no key reaches StartAction and
// FirstKeyLogged / KeyLogged are never raised; hooking only changes the hook's state.
using System;
using IxreRia.Actions;

namespace UtilitiesMac
{
	public class KBHookManagerHIDs
	{
		public bool DelayRecord { get; set; }
		public bool Hooked { get; private set; }
		public ActionList StartAction { get; set; } = new ActionList ();

		public event EventHandler FirstKeyLogged;
		public event EventHandler KeyLogged;

		public void StartHook () => Hooked = true;
		public void EndHook () => Hooked = false;
		public void SetMouseMode (bool recordMouse) { }
	}
}
