/*
 * Shows device hotspots as SVG polygons, forwards their mouse events and keeps track of which
 * single hotspot is marked and which was last highlighted. AddHotSpotItem stores each mapping ID
 * in _Mappings in insertion order, so a list position can be turned back into an ID for
 * index-based highlighting. Each polygon mouse event first updates highlight or mark state, then
 * is re-raised to this panel's subscribers with the original sender and args. Bind must run first
 * because it creates svgPolygons, which HandlePostBind and every other method use. Closing the
 * macro editor clears both the remembered mark and the remembered highlight.
 */
using System;
using System.Collections.Generic;
using MonoMac;
using MonoMac.WebKit;

using RenmeRia.HtmlControls;

namespace RenmeRia.Controllers.index
{
    public class DeviceImg2 : CustomPanel
    {
		/// <summary>
		/// Guid.Empty until a hotspot is marked, and reset to Guid.Empty whenever any hotspot is
		/// unmarked.
		/// </summary>
		private Guid _LastMarked;
		
		/// <summary>
		/// Set by the index-based HightlightHotSpot whether it turns a highlight on or off.
		/// </summary>
		private Guid _LastHighlighted;
		
		public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseOver;

	    public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseOut;

	    public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseDown;

	    public event EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs> OnHotSpotMouseUp;

		private SVGPolygons svgPolygons;
		
		/// <summary>
		/// Position in this list is the hotspot index used by HightlightHotSpot(int, bool);
		/// ClearList replaces it.
		/// </summary>
		private List<Guid> _Mappings = new List<Guid>(); 
		
        public DeviceImg2(DomElement bound) : base(bound)
        {
        }

	    protected override void HandlePostBind(DomDocument document)
	    {
		    svgPolygons.OnHotSpotMouseOver +=
			    new EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs>(HandleSvgPolygonsOnHotSpotMouseOver);
		    svgPolygons.OnHotSpotMouseOut +=
			    new EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs>(HandleSvgPolygonsOnHotSpotMouseOut);
		    svgPolygons.OnHotSpotMouseDown +=
			    new EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs>(HandleSvgPolygonsOnHotSpotMouseDown);
		    svgPolygons.OnHotSpotMouseUp +=
			    new EventHandler<SVGPolygons.SVGPolygonsEventHandlerArgs>(HandleSvgPolygonsOnHotSpotMouseUp);

		    svgPolygons.SetDisableMouseOver(false);
            
            EventController.Instance.OnCloseMacroEditor += new EventHandler(HandleEventControllerInstanceOnCloseMacroEditor);
	    }
        
        void HandleEventControllerInstanceOnCloseMacroEditor(object sender, EventArgs e)
        {
            // MarkHotSpot with false also resets _LastMarked to Guid.Empty.
            MarkHotSpot(_LastMarked, false);
            HightlightHotSpot(_LastHighlighted, false);
        }

	    private void HandleSvgPolygonsOnHotSpotMouseUp(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
	    {
            // The mark is applied before subscribers are notified, so they see the new marked
            // state.
            MarkHotSpot(e.MappingID, true);
            if (OnHotSpotMouseUp != null)
		    {
			    OnHotSpotMouseUp(sender, e);
		    }
	    }

	    private void HandleSvgPolygonsOnHotSpotMouseDown(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
	    {
		    if (OnHotSpotMouseDown != null)
		    {
			    OnHotSpotMouseDown(sender, e);
		    }
	    }

	    private void HandleSvgPolygonsOnHotSpotMouseOut(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
	    {
            HightlightHotSpot(e.MappingID, false);
		    if (OnHotSpotMouseOut != null)
		    {
			    OnHotSpotMouseOut(sender, e);
		    }
	    }

	    private void HandleSvgPolygonsOnHotSpotMouseOver(object sender, SVGPolygons.SVGPolygonsEventHandlerArgs e)
	    {
            HightlightHotSpot(e.MappingID, true);
		    if (OnHotSpotMouseOver != null)
		    {
			    OnHotSpotMouseOver(sender, e);
		    }
	    }

	    public void ClearList()
	    {
		    _Mappings = new List<Guid>();

		    svgPolygons.RemoveAllMappings();
	    }

	    public void AddHotSpotItem(IxreRia.BLManager.Entities.Mapping mapping)
	    {
		    _Mappings.Add(mapping.ID);
            
		    svgPolygons.AddHotSpot(mapping.ID, mapping.Points);
	    }

	    /// <summary>
	    /// The index must be inside _Mappings; an out-of-range index makes the List indexer throw.
	    /// </summary>
	    public void HightlightHotSpot(int index, bool highlight)
        {
            _LastHighlighted = _Mappings[index];
            svgPolygons.HighlightHotSpot(_Mappings[index], highlight);
        }
        
        public void HightlightHotSpot(Guid id, bool highlight)
        {
            // IndexOf gives the first matching position or -1; unknown IDs are ignored.
            var index = _Mappings.IndexOf(id);
            if(index >= 0)
                HightlightHotSpot(index, highlight);
        }

        public void MarkHotSpot(Guid id, bool mark)
        {
		    if(mark)
		    {
                // Unmarking the previous hotspot first keeps at most one marked; before the first
                // mark this passes Guid.Empty. Example: with A marked, marking B unmarks A,
                // records B, then marks B.
                svgPolygons.MarkHotSpot(_LastMarked, false);
                _LastMarked = id;
		    }
		    else
		    {
                // The remembered mark is cleared even when id is not the hotspot that was marked.
                _LastMarked = Guid.Empty;
		    }

		    svgPolygons.MarkHotSpot(id, mark);
	    }

	    protected override void Bind(DomDocument document)
        {
            base.Bind (document);

            svgPolygons = AddRequiredField<SVGPolygons>(document, bound, "SVGPolygons", "svgPolygons");

		    HandlePostBind(document);
        }
    }
}
