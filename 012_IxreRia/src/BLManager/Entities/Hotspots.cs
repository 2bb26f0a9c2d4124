using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Windows;


namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// A clickable key area on the device picture. Page starts at -1 and Name starts empty.
    /// </summary>
    public class Hotspot
    {
        public Hotspot()
        {
            Page = -1;
            Name = string.Empty;
            Coordinates = new List<System.Windows.Point>();            
        }

        public Guid Id { get; set; }

        /// <summary>
        /// We need this to know if this is an actual hotspot, or a color where we store hotspots for the hotkey
        /// </summary>
        public bool IsHotKey { get; set; }

        /// <summary>
        /// Name of the hotspot
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Hid of the hotspot
        /// </summary>
        public int[] Key { get; set; }
        /// <summary>
        /// Page in case of the hotspot that uses that key   
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Where to place the label of the hotspot - only for display purposes
        /// </summary>
        public Rect LabelRectangle { get; set; }


        //hotspot coordinates
        public List<System.Windows.Point> Coordinates { get; set; }

        public HotspotTypeEnum Type
        {
            get; set;
        }


        /// <summary>
        /// Writes "x|y|x|y" with coordinates cut to whole numbers, for example (1.7,2) gives "1|2".
        /// loadData reads this format back.
        /// </summary>
        public string GetCoordString()
        {
            string ret = string.Empty;
            foreach (Point p in Coordinates)
            {
                ret += ((int)p.X) + "|";
                ret += ((int)p.Y) + "|";
            }
            return ret.Trim('|');
        }

        /// <summary>
        /// Always writes four values: x, y, width and height, each cut to a whole number.
        /// </summary>
        public string GetLabelCoordString()
        {
            string ret = string.Empty;
            ret += ((int)LabelRectangle.X) + "|";
            ret += ((int)LabelRectangle.Y) + "|";
            ret += ((int)LabelRectangle.Width) + "|";
            ret += ((int)LabelRectangle.Height);
            return ret;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Hotspots: List<Hotspot>
    {

        /// <summary>
        /// Linear search by id. Returns null when no hotspot has the id, and the first match when
        /// ids repeat.
        /// </summary>
        public Hotspot this[Guid hotspotId]
        {
            get
            {
                foreach (Hotspot hs in this)
                {
                    if (hs.Id.Equals(hotspotId))
                    {
                        return hs;
                    }
                }
                return null;
            }

        }
    }
}
