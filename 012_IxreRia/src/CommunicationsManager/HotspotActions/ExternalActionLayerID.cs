/*
 * Identifies a layer-bound external action by three unsigned numbers: external action ID, key HID
 * and layer ID. Ordering, equality and hashing all derive from these readonly fields, so an
 * instance used as a sorted or hashed key never changes after insertion.
 */
namespace IxreRia.CommunicationsManager.HotspotActions
{
    public class ExternalActionLayerID : System.IEquatable<ExternalActionLayerID>, System.IComparable<ExternalActionLayerID>
    {
        private readonly uint _layerID;
        private readonly uint _keyHid;
        private readonly uint _externalActionID;

        public ExternalActionLayerID(uint layerID, uint externalActionID, uint keyHID)
        {
            this._layerID = layerID;
            this._externalActionID = externalActionID;
            this._keyHid = keyHID;
        }

        public uint LayerID
        {
            get
            {
                return this._layerID;
            }
        }

        public uint KeyHID
        {
            get
            {
                return this._keyHid;
            }
        }

        public uint ExternalActionID
        {
            get
            {
                return this._externalActionID;
            }
        }

        /// <summary>
        /// Hashes on the external action ID alone; this stays consistent with Equals, because equal
        /// instances share that field, while IDs differing only in key or layer collide.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)this._externalActionID;
        }

        public override bool Equals(System.Object obj)
        {
            if (!(obj is ExternalActionLayerID))
            {
                return false;
            }

            return this.Equals(obj as ExternalActionLayerID);
        }

        #region IComparable<ExternalActionLayerID> Members

        /// <summary>
        /// Compares external action ID, then key HID, then layer ID, each as other against this, so
        /// larger values sort first: this with ID 5 against other with ID 7 gives 7.CompareTo(5), a
        /// positive result, placing this after other.
        /// </summary>
        public int CompareTo(ExternalActionLayerID other)
        {
            int result;

            result = other.ExternalActionID.CompareTo(this.ExternalActionID);

            if (result != 0)
            {
                return result;
            }

            result = other.KeyHID.CompareTo(this.KeyHID);

            if (result != 0)
            {
                return result;
            }

            return other.LayerID.CompareTo(this.LayerID);
        }

        #endregion

        #region IEquatable<ExternalActionLayerID> Members

        public bool Equals(ExternalActionLayerID other)
        {
            return this.CompareTo(other) == 0;
        }

        #endregion
    }
}
