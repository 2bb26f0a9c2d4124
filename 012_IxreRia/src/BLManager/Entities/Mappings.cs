/*
 * Adds lookups by hotspot identifier, with or without the alternator, to a list of mappings. Each
 * scan runs in list order and stops at the first match, and the setters swap that match in place,
 * keeping its position.
 */
using System.Windows;
using System.Collections.Generic;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Collection of mappings.
    /// </summary>
    public class Mappings : List<Mapping>
    {
        /// <summary>
        /// Gets the <see cref="Mapping"/> that this hotspot applies to./>.
        /// </summary>
        public Mapping this[System.Guid hotspotId, int alternator]
        {
            get
            {
                foreach (Mapping h in this)
                    if (h.HotspotID.Equals(hotspotId) && h.Alternator == alternator)
                        return h;
                // Returning null rather than throwing lets callers test for a missing mapping.
                return null;
            }
            set
            {
                Mapping remove = null;
                foreach (Mapping h in this)
                    if (h.HotspotID.Equals(hotspotId) && h.Alternator == alternator)
                    {
                        remove = h;
                        break;
                    }
                // With no match, remove stays null, IndexOf yields -1 and the list indexer throws,
                // so this setter cannot append a new mapping.
                int i = this.IndexOf(remove);
                this[i] = value;
            }
        }
        /// <summary>
        /// Uses only the hotspot id to index.
        /// </summary>
        public Mapping this[System.Guid hotspotId]
        {
            get
            {
                // Ignores the alternator, so for a hotspot with several alternators it returns
                // whichever mapping comes first in the list.
                foreach (Mapping h in this)
                    if (h.HotspotID.Equals(hotspotId))
                        return h;
                return null;
            }
            set
            {
                Mapping remove = null;
                foreach (Mapping h in this)
                    if (h.HotspotID.Equals(hotspotId))
                    {
                        remove = h;
                        break;
                    }
                int i = this.IndexOf(remove);
                this[i] = value;
            }
        }
    }
}
