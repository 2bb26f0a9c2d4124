/*
 * Implements ISSEditor with load, save and validity members that all throw
 * NotImplementedException. Its state-change event is declared but not raised here.
 */
using System;
using ISSPlugin;

namespace WoWGoldPlugin
{
    public class EmptyEditor : ISSEditor
    {
        #region ISSEditor Members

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

        #endregion
    }
}
