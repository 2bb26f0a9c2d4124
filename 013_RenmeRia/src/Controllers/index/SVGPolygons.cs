/*
 * Keeps an SVG overlay of polygon hotspots over a device image and turns pointer movement into
 * hotspot events. OnMouseOver converts the screen mouse position into coordinates relative to the
 * SVG element's bottom-left corner. It then tests them against NSBezierPaths built from each
 * mapping in the profile's first layer and raises mouse over and mouse out events. Mouse down and
 * mouse up are re-raised for the last hovered mapping. Hotspots registered through AddHotSpot are
 * drawn as SVG polygon children tagged with a mapping id and sometimes a type. RemoveMappings
 * clears every overlay except the marked "selected" polygon.
 */
using System;
using System.Collections.Generic;
using MonoMac.WebKit;
using System.Windows;
using System.Drawing;
using IxreRia.BLManager.Entities;
using IxreRia;
using IxreRia.Actions;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace RenmeRia.Controllers.index
{
    public class SVGPolygons : HtmlControls.CustomPanel, IEventsUser
    {
        #region Local Data

        DeviceImage deviceImage;
        /// <summary>
        /// Set in HandlePostBind; the draw methods need it to create elements, so drawing before
        /// Bind throws.
        /// </summary>
        private DomDocument _Document;
        private DomEventRedirect        mouseOver;
        private DomEventRedirect        mouseDown;
        private DomEventRedirect        mouseUp;
        /// <summary>
        /// Keyed by mapping ID; AddHotSpot throws ArgumentException for an ID that is already
        /// registered.
        /// </summary>
        private Dictionary<Guid, PolygonPoints> _HotSpots = new Dictionary<Guid, PolygonPoints>();
        /// <summary>
        /// The mapping under the pointer at the last mousemove that hit one; Guid.Empty means none,
        /// and the mouse down and mouse up events are raised only while it is set.
        /// </summary>
        private Guid _LastSelectedMappingID = Guid.Empty;
        /// <summary>
        /// The mapping whose "selected" polygon RemoveMappings preserves.
        /// </summary>
        private Guid _MarkedMappingID       = Guid.Empty;
        private bool disableMouseOver;

        public class PolygonPoints
        {
            public readonly List<System.Windows.Point> Points;

            public PolygonPoints(List<System.Windows.Point> points)
            {
                Points = points;
            }
        }

        #endregion

        #region Constructors

        public SVGPolygons(DomElement bound)
            : base(bound)
        {
            
        }

        #endregion

        #region Public Events and Properties

        public event         EventHandler<SVGPolygonsEventHandlerArgs> OnHotSpotMouseOver;
        public event         EventHandler<SVGPolygonsEventHandlerArgs> OnHotSpotMouseOut;
        public event         EventHandler<SVGPolygonsEventHandlerArgs> OnHotSpotMouseDown;
        public event         EventHandler<SVGPolygonsEventHandlerArgs> OnHotSpotMouseUp;

        #endregion

        #region Protected Methods

        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            deviceImage = AddRequiredField<DeviceImage>(document, bound, "DeviceImage", "deviceImage");
            HandlePostBind(document);
        }

        #endregion

        #region Public methods

        public void ColorSpot(Guid id, Color color)
        {
            // Clears this id's selected mark before drawing; the colored polygon has no data type,
            // so the next RemoveMappings removes it. An unregistered id throws
            // KeyNotFoundException.
            MarkHotSpot(id, false);
            PolygonPoints items = _HotSpots[id];
            DrawHotSpotColor(id, items.Points, "hotspot", color);
        }

        private string MakeColorStyle(Color color)
        {
            // For example, red (255,0,0) produces "stroke:rgb(255,0,0);stroke-width:
            // 2;fill:transparent;".
            return string.Format("stroke:rgb({0},{1},{2});stroke-width: 2;fill:transparent;", color.R, color.G, color.B);
        }

        private void DrawHotSpotColor(Guid id, List<System.Windows.Point> points, string className, Color color)
        {
            NSBezierPath path = new NSBezierPath();

            // Indexing points[0] throws on an empty list, so a hotspot needs at least one point.
            path.MoveTo(GetHotspotBezierPathPoint(points[0]));
            for (int i = 1; i < points.Count; i++)
            {
                path.LineTo(GetHotspotBezierPathPoint(points[i]));
            }
            path.ClosePath();
            var polygonPoints = String.Empty;
            foreach (System.Windows.Point point in points)
            {
                // Points (10,20) and (30,40) produce "10,20 30,40 ", the space-separated pairs the
                // SVG points attribute expects.
                polygonPoints += String.Format("{0},{1} ", point.X, point.Y);
            }
            // The element has to be created in the SVG namespace to render as a polygon rather
            // than as an unknown HTML element.
            DomElement node = _Document.CreateElementNS("http://www.w3.org/2000/svg", "polygon");
            node.SetAttribute(DataIdString, id.ToString());
            node.SetAttribute("class", className);
            node.SetAttribute("points", polygonPoints);
            node.SetAttribute("style", MakeColorStyle(color));
            bound.AppendChild(node);
        }

        private PointF GetHotspotBezierPathPoint(System.Windows.Point point)
        {
            // Flips y into a bottom-left origin: with ImgHeight 300, Y 50 becomes 250.
            return new PointF((float) point.X, (float)(DeviceImage.ImgHeight - point.Y));
        }

        protected override void HandlePostBind(DomDocument document)
        {
            _Document = document;
            mouseOver = new DomEventRedirect(OnMouseOver);
            mouseDown = new DomEventRedirect(OnMouseDown);
            mouseUp   = new DomEventRedirect(OnMouseUp);

            // The third argument true registers the listeners in the capture phase, so the bound
            // element handles events before its polygon children do; every mousemove runs hover
            // detection.
            bound.AddEventListener("mousemove", this.mouseOver, true);
            bound.AddEventListener("mousedown", this.mouseDown, true);
            bound.AddEventListener("mouseup"  , this.mouseUp, true);
        }

        public void AddHotSpot(Guid id, List<System.Windows.Point> points)
        {
            _HotSpots.Add(id, new PolygonPoints(points));
        }

        public void MarkHotSpot(Guid id, bool mark)
        {
            // In game mode the call can only clear the mark.
            if (EventController.Instance.IsInGameMode)
            {
                mark = false;
            }

            if (mark)
            {
                // The id is recorded even when it is not registered, but a polygon is drawn only
                // for registered ids.
                _MarkedMappingID = id;
                if (_HotSpots.ContainsKey(id))
                {
                    var points = _HotSpots[id];
                    DrawHotSpot(id, points.Points, "hotspot-selected", "selected");
                }
            }
            else
            {
                foreach (DomNode n in bound.ChildNodes)
                {
                    string mappingIdString = n.GetAttributeValueOrNull(DataIdString);
                    if (mappingIdString == id.ToString())
                    {
                        string mappingIdType = n.GetAttributeValueOrNull(DataTypeString);
                        if (mappingIdType == "selected")
                        {
                            // Removes only the first matching selected polygon; the break also
                            // stops enumerating ChildNodes after they have changed.
                            bound.RemoveChild(n);
                            break;
                        }
                    }
                }
                // Cleared whichever id was passed, so unmarking any id drops the preserved
                // selection.
                _MarkedMappingID = Guid.Empty;
            }
        }

        public void HighlightHotSpot(Guid id, bool highlight)
        {
            // The lookup comes before RemoveMappings, so an unknown id throws without touching the
            // overlay; highlight false only clears overlays.
            var points = _HotSpots[id];
            RemoveMappings();
            
            if (highlight)
            {
                DrawHotSpot(id, points.Points, "hotspot", "highlighted");
            }
        }

        /// <summary>
        /// Unlike DrawHotSpotColor, sets a data type and no inline style, so the CSS class controls
        /// the polygon's appearance.
        /// </summary>
        private void DrawHotSpot(Guid id, List<System.Windows.Point> points, string className, string dataType)
        {
            NSBezierPath path = new NSBezierPath();

            path.MoveTo(new PointF((float) points[0].X, DeviceImage.ImgHeight - (float) points[0].Y));
            for (int i = 1; i < points.Count; i++)
            {
                path.LineTo(new PointF((float) points[i].X, DeviceImage.ImgHeight - (float) points[i].Y));
            }
            path.ClosePath();

            var polygonPoints = String.Empty;
            foreach (System.Windows.Point point in points)
            {
                polygonPoints += String.Format("{0},{1} ", point.X, point.Y);
            }
            DomElement node = _Document.CreateElementNS("http://www.w3.org/2000/svg", "polygon");
            node.SetAttribute(DataIdString, id.ToString());
            node.SetAttribute(DataTypeString, dataType);
            node.SetAttribute("points", polygonPoints);
            node.SetAttribute("class", className);
            bound.AppendChild(node);
        }

        private void OnMouseUp(object sender, EventArgs e)
        {
            // Mouse down and mouse up report the last hovered mapping, not a hit test at the click
            // position.
            if(_LastSelectedMappingID != Guid.Empty && OnHotSpotMouseUp != null)
            {
               OnHotSpotMouseUp(sender, new SVGPolygonsEventHandlerArgs(_LastSelectedMappingID));
            }
        }

        private void OnMouseDown(object sender, EventArgs e)
        {
            if (_LastSelectedMappingID != Guid.Empty && OnHotSpotMouseDown != null)
            {
                OnHotSpotMouseDown(sender, new SVGPolygonsEventHandlerArgs(_LastSelectedMappingID));
            }
        }

        public void SetDisableMouseOver(bool disable)
        {
            disableMouseOver = disable;
        }

        private void OnMouseOver(object sender, EventArgs e)
        {
            if (disableMouseOver)
            {
                return;
            }

            if (EventController.Instance.Profile == null)
            {
                return;
            }

            // The cast assumes the redirect delivers DomEventHandlerArgs.
            var evArgs = ((DomEventHandlerArgs)e).Ev;
            var svgImg = evArgs.CurrentTarget as DomElement;
            PointF point = GlobalUIController.Instance.GetCurrentMouseLocation();
            // Window base coordinates have a bottom-left origin, while the jQuery offsets below
            // are measured from the top.
            PointF windowCordinate = GlobalUIController.Instance.Main.Window.ConvertScreenToBase(point);

            // Needs jQuery in the page and an Id on the bound element; offset() returns the
            // element's top-left position in the page.
            var script = String.Format("$('#{0}').offset().left", Id);
            var result = bound.EvaluateWebScript(script);
            int leftOffset = ((NSNumber)result).IntValue;

            script = String.Format("$('#{0}').offset().top", Id);
            result = bound.EvaluateWebScript(script);
            int topOffset = ((NSNumber)result).IntValue;

            // Gives the element's bottom edge in bottom-left coordinates; for example, content
            // height 800, top offset 100 and element height 300 give 400.
            var svgTop = GlobalUIController.Instance.Main.Window.ContentView.Frame.Height - topOffset - svgImg.OffsetHeight;
            float x = leftOffset;
            var svgCordinate = new PointF(x, svgTop);
            PointF relativeLocation = new PointF(windowCordinate.X - svgCordinate.X, windowCordinate.Y - svgCordinate.Y);

            bool SomethingFound = false;
            // Only the first layer is tested, and the first polygon that contains the point wins.
            // The mapping is recorded only when OnHotSpotMouseOver has a subscriber, and the event
            // fires on every move inside it.
            foreach (Mapping iM in EventController.Instance.Profile.Profile.Layers[0])
            {
                NSBezierPath path = new NSBezierPath();

                // Flips y using the element's OffsetHeight rather than DeviceImage.ImgHeight.
                path.MoveTo(new PointF((float) iM.Points[0].X, svgImg.OffsetHeight - (float) iM.Points[0].Y));
                for (int i = 1; i < iM.Points.Count; i++)
                {
                    path.LineTo(new PointF((float) iM.Points[i].X, svgImg.OffsetHeight - (float) iM.Points[i].Y));
                }
                path.ClosePath();

                if (path.Contains(relativeLocation))
                {
                    SomethingFound = true;
                    if (OnHotSpotMouseOver != null)
                    {
                        _LastSelectedMappingID = iM.ID;
                        OnHotSpotMouseOver(sender, new SVGPolygonsEventHandlerArgs(iM.ID));
                    } 
                    break;
                }
            }
            // Mouse out fires only when the pointer leaves every hotspot; moving directly from one
            // hotspot to another raises no mouse out for the first.
            if (!SomethingFound)
            {
                if (_LastSelectedMappingID != Guid.Empty)
                {
                    RaiseOnHotSpotMouseOut(sender, _LastSelectedMappingID);
                    _LastSelectedMappingID = Guid.Empty;
                }
                RemoveMappings();
            }
        }

        void RaiseOnHotSpotMouseOut(object sender, Guid mappingId)
        {
            if (OnHotSpotMouseOut != null)
            {
                OnHotSpotMouseOut(sender, new SVGPolygonsEventHandlerArgs(mappingId));
            }
        }

        public void RemoveAllMappings()
        {
            // The marked id is cleared first so that RemoveMappings also removes the selected
            // polygon.
            _MarkedMappingID = Guid.Empty;
            _LastSelectedMappingID = Guid.Empty;
            RemoveMappings();
            _HotSpots = new Dictionary<Guid, PolygonPoints>();
        }

        private void RemoveMappings()
        {
            int i = 0;
            // The index advances only when a child is kept, because each removal shifts the
            // following nodes down. Image nodes and the marked selected polygon are kept, and
            // nodes without attributes are removed.
            while (bound.ChildNodes.Count > i)
            {
                if (bound.ChildNodes[i].Name != "image")
                {
                    if (bound.ChildNodes[i].Attributes != null)
                    {
                        string mappingIdString = bound.ChildNodes[i].GetAttributeValueOrNull(DataIdString);
                        if (mappingIdString == _MarkedMappingID.ToString())
                        {
                            string mappingIdType = bound.ChildNodes[i].GetAttributeValueOrNull(DataTypeString);
                            if (mappingIdType == "selected")
                            {
                                ++i;
                                continue;
                            }
                        }
                    }
                    bound.RemoveChild(bound.ChildNodes[i]);
                }
                else
                {
                    ++i;
                }
            }
        }

        public void UnregisterEvents()
        {
        }

        #endregion

        public class SVGPolygonsEventHandlerArgs : EventArgs
        {
            private readonly Guid _MappingID;

            #region Constructors

            public SVGPolygonsEventHandlerArgs(Guid mappingID)
            {
                this._MappingID = mappingID;
            }

            #endregion

            #region Public Properties

            public Guid MappingID
            {
                get { return this._MappingID; }
            }

            #endregion
        }
    }
}
