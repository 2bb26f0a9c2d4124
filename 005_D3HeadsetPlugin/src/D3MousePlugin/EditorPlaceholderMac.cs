/*
 * Meets the editor contract with members that each throw NotImplementedException; the constructor
 * does nothing, and OnStateChange is never raised here.
 */
using System;
using ISSPlugin;

namespace D3MousePlugin
{
	public class EditorPlaceholderMac : ISSEditor
	{
		public event EventHandler OnStateChange;

		public EditorPlaceholderMac ()
		{
		}

		public void Load(object trigger)
		{
			throw new NotImplementedException ();
		}

		public object Save()
		{
		    throw new NotImplementedException();
		}

		public bool IsValidSaveState()
		{
			throw new NotImplementedException ();
		}
	}
}
