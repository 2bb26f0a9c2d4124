/*
 * Shows mapping hot spots as SVG polygons and re-raises their mouse-over, mouse-out and mouse-down
 * events to its own listeners. _Mappings records mapping ids in the order AddHotSpotItem receives
 * them, so color and highlight calls given an index resolve to that id before reaching the polygon
 * control. A device change switches the element's CSS class, adding a background class for two
 * device kinds. Bind fills the polygon control before HandlePostBind subscribes to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenmeRia.HtmlControls;
using System.Drawing;
using IxreRia.BLManager.Entities;
using MonoMac.WebKit;
using DriverCommunication;

namespace RenmeRia.Controllers.index
{
    public class HotSpotsStatistics : CustomPanel
    {
        #region Variables

        #region UI Controls

        SVGPolygons svgPolygons;

        #endregion

        /// <summary>
        /// Position n holds the id of the n-th hot spot added; ClearList replaces this list
        /// together with the polygons.
        /// </summary>
        List<Guid> _Mappings = new List<Guid>();

        #endregion

        #region Constructor

        public HotSpotsStatistics (DomElement bound) : base(bound)
        {            
        }
        #endregion

        #region Events
        
        public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseOver;

        public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseOut;

        public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseDown;

        #endregion
        #region Methods

        public void SetColorForUID(Guid id, Color color)
        {
            svgPolygons.ColorSpot(id, color);
        }

        public void UpdateColors(Dictionary<int, Color> colors)
        {
            // Pairs entries with hot spots by enumeration position, not by key. The first entry
            // enumerated colors the first hot spot added, and entries beyond the number of hot
            // spots are skipped.
            int index = 0;
            foreach (var keyValuePair in colors)
            {
                Color color = colors[keyValuePair.Key];
                if (_Mappings.Count <= index)
                {
                    index++;
                    continue;
                }
                Guid mappingId = _Mappings[index];
                index++;
                SetColorForUID(mappingId, color);    
            }
        }

        protected override void HandlePostBind(DomDocument document)
        {
            // Subscribes to the shared EventController instance as well as to the polygon control.
            EventController.Instance.DeviceChanged += HandleEventControllerInstanceDeviceChanged;
            svgPolygons.OnHotSpotMouseOver += HandleSvgPolygonsOnHotSpotMouseOver;
            svgPolygons.OnHotSpotMouseOut += HandleSvgPolygonsOnHotSpotMouseOut;
            svgPolygons.OnHotSpotMouseDown += HandleSvgPolygonsOnHotSpotMouseDown;
			svgPolygons.SetDisableMouseOver(true);
		}
        
        void HandleEventControllerInstanceDeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            // A device with an empty id leaves the CSS class as it is.
            if (e.Item.ID == Guid.Empty)
                return;
            if (BusDriverWrapper.DeviceIsWoWWireless(new DeviceHID(e.Item.PhysicalID)) || BusDriverWrapper.DeviceIsWoWGold(new DeviceHID(e.Item.PhysicalID)))
                Bound.SetAttribute("class", "hotspots hotspots-background");
            else
                Bound.SetAttribute("class", "hotspots");
        }

        void HandleSvgPolygonsOnHotSpotMouseDown(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
        {
            if (OnHotSpotMouseDown != null)
                OnHotSpotMouseDown(sender, e);
        }

        void HandleSvgPolygonsOnHotSpotMouseOut(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
        {
            if (OnHotSpotMouseOut != null)
                OnHotSpotMouseOut(sender, e);
        }

        void HandleSvgPolygonsOnHotSpotMouseOver(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
        {
            if (OnHotSpotMouseOver != null)
                OnHotSpotMouseOver(sender, e);
        }

        public void AddHotSpotItem(Mapping mapping)
        {
            _Mappings.Add(mapping.ID);
            svgPolygons.AddHotSpot(mapping.ID, mapping.Points);
        }

        public void HightlightHotSpot(int index, bool highlight)
        {
            // An index outside the list throws ArgumentOutOfRangeException from the list indexer.
            svgPolygons.HighlightHotSpot(_Mappings[index], highlight);
        }

        public void HightlightHotSpot(Guid id, bool highlight)
        {
            // Ids that were never added are ignored rather than throwing.
            int index = _Mappings.IndexOf(id);
            if (index >= 0)
                HightlightHotSpot(index, highlight);
        }

        public void MarkHotSpot(Guid id, bool mark)
        {
            svgPolygons.MarkHotSpot(id, mark);
        }

        public void ClearList()
        {
            // Assigns a new list instead of calling Clear, then removes the polygons; later adds
            // start again at index 0.
            _Mappings = new List<Guid>();
            svgPolygons.RemoveAllMappings();
        }

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            
            svgPolygons = AddRequiredField<SVGPolygons>(document, Bound, "SVGPolygons", "svgPolygons");

            HandlePostBind(document);
        }

        #endregion
    }
}
