/*
 * Event data identifying a mapping by Guid; the ID is set once in the constructor and exposed
 * read-only.
 */
using System;

namespace RenmeRia
{
    public class HotSpotMappingEventArgs : EventArgs
    {
        private Guid _MappingID;
        public HotSpotMappingEventArgs(Guid mappingID)
        {
            _MappingID = mappingID;
        }

        public Guid MappingID
        {
            get { return _MappingID; }
        }
    }
}
