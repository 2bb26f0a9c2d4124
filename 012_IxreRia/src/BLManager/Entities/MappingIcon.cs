using System;
using System.Data.SQLite;
using System.Drawing;

using Utilities;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Represents an icon that can be used on a mapping.
    /// </summary>
    public class MappingIcon
    {
        private byte[] _iconData;

        /// <summary>
        /// Constructor for MappingIcon.
        /// </summary>
        public MappingIcon()
        {
            
        }

        /// <summary>
        /// Gets or sets the unique ID of the icon.
        /// </summary>
        public Guid ID { get; set; }
        /// <summary>
        /// Gets or sets the icon stored as a bitmap.
        /// </summary>
        public Bitmap Icon { get; set; }
        /// <summary>
        /// Gets or sets the icon stored as raw image data (as bytes)
        /// </summary>
        public byte[] IconData
        {
            get
            {
                return _iconData;
            }
            set
            {
                _iconData = value;
            }
        }

        /// <summary>
        /// When true, the icon is not saved to the database.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Makes a copy of the <see cref="MappingIcon"/>.
        /// </summary>
        /// <returns>A copy of the <see cref="MappingIcon"/>.</returns>
        public MappingIcon Clone()
        {
            // MemberwiseClone shares the Bitmap with the source; only the raw byte array is copied
            // below.
            MappingIcon n = (MappingIcon)this.MemberwiseClone();
            // A null byte array stays null in the copy.
            if (_iconData != null)
                n.IconData = (byte[])this._iconData.Clone();
            return n;
        }
    }
}
