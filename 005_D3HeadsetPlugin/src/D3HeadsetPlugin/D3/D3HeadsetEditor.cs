/*
 * Meets the editor contract with members that each throw NotImplementedException, so any call to
 * Load, Save or IsValidSaveState fails; OnStateChange is never raised here.
 */
using System;
using ISSPlugin;

namespace D3HeadsetPlugin.D3
{
    public class D3HeadsetEditor : ISSEditor
    {
        public event EventHandler OnStateChange;

        public void Load(object trigger)
        {
            throw new NotImplementedException();
        }

        public object Save()
        {
            throw new NotImplementedException();
        }

        public bool IsValidSaveState()
        {
            throw new NotImplementedException();
        }
    }
}
