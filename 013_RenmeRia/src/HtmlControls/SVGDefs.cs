using System;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    /// <summary>
    /// Holds a radial gradient element and its stops; CreateRadialGradient must run before
    /// AddStopPoints, which appends stops to _Grad.
    /// </summary>
    public class SVGDefs : Control
    {
        // these variables are used to store the stop points for changing the gradient
        private DomDocument _Document;
        private SVGRadialGradient _Grad;
        private SVGStop[] _RGStops;
        private int _StartPoint;
        private int _EndPoint;

        public SVGDefs(DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
            _Document = document;
            base.Bind(document);
            HandlePostBind(document);
        }

        /// <summary>
        /// Rebuilds every stop from scratch, one stop per colour except Instant, which keeps only
        /// the first colour. An empty colorArray fails on index 0 for all curves but Linear.
        /// </summary>
        public void AddStopPoints(int startPoint, int endPoint, string[] colorArray, GradientType type)
        {
            this.ClearStops();  // make sure that we don't keep a refrence around
            _StartPoint = startPoint;
            _EndPoint = endPoint;
            _RGStops = new SVGStop[colorArray.Length];
            switch (type)
            {
                case GradientType.EasyIn:  // this is easy in
                    // first we need to find new points with the following exponent equation.
                    // we want it to start where the startPoint is and end where the endPoint is, but be easy 
                    // in between.  The equation we used is 
                    // val = startPoint + (number of stops)^((stopIndexNumber + (26 - number of stops)) / 26)
                    // * ((endPoint - startPoint) / (number of stops + 1)).
                    double place1 = colorArray.Length;
                    double place2 = endPoint - startPoint;
                    double place3 = 26 - place1;
                    double place4 = 26;
                    // always add the first stop
                    _RGStops[0] = SVGStop.CreateStop(_Document, startPoint, colorArray[0]);
                    _Grad.Bound.AppendChild(_RGStops[0].Bound);

                    // Example with 4 colours from 0 to 100: offsets are 4^((x+22)/26)*20, giving
                    // roughly 0, 71, 74, 78 from start; the curve clusters stops near the far end.
                    for (int x = 1; x < colorArray.Length; x++)
                    {
                        // With 26 or more colours the exponent base shifts past 1, so offsets can
                        // overshoot endPoint; values are not clamped.
                        double knownValue = Math.Pow(place1, (x + place3) / place4) * (place2 / (place1 + 1));
                        _RGStops[x] = SVGStop.CreateStop(_Document, (int)Math.Round(startPoint + knownValue), colorArray[x]);
                        _Grad.Bound.AppendChild(_RGStops[x].Bound);
                    }
                    break;
                case GradientType.EasyOut:  // easy out is just the reverse of the easy in, measured back from the endPoint.
                    double place5 = colorArray.Length;
                    double place6 = endPoint - startPoint;
                    double place7 = 26 - place5;
                    double place8 = 26;
                    // always add the first one
                    _RGStops[0] = SVGStop.CreateStop(_Document, startPoint, colorArray[0]);
                    _Grad.Bound.AppendChild(_RGStops[0].Bound);

                    for (int x = 1; x < colorArray.Length; x++)
                    {
                        // Same curve as EasyIn but counted down from endPoint, so stop 1 is
                        // furthest from endPoint and later stops close in on it.
                        double knownValue = Math.Pow(place5, (colorArray.Length - x + place7) / place8) * (place6 / (place5 + 1));
                        _RGStops[x] = SVGStop.CreateStop(_Document, (int)Math.Round(endPoint - knownValue), colorArray[x]);
                        _Grad.Bound.AppendChild(_RGStops[x].Bound);
                    }
                    break;
                case GradientType.Instant:  // no fancy gradient, just instant change
                    // Reallocated to one slot, so later ModifyStopPointsStartPoint calls only ever
                    // touch stop 0.
                    _RGStops = new SVGStop[1];
                    _RGStops[0] = SVGStop.CreateStop(_Document, startPoint, colorArray[0]);
                    _Grad.Bound.AppendChild(_RGStops[0].Bound);
                    break;
                case GradientType.Linear:
                default:  // if it's just gradient type, we just add a bunch of linear color changes
                    // Dividing by the colour count, not count minus one, means the last stop sits
                    // one step short of endPoint; for 4 colours over 0 to 100 the offsets are 0,
                    // 25, 50, 75.
                    double linearInc = (double)(endPoint - startPoint) / colorArray.Length;
                    for (int x = 0; x < colorArray.Length; x++)
                    {
                        int val = (int)Math.Round(startPoint + (x * linearInc));
                        _RGStops[x] = SVGStop.CreateStop(_Document, val, colorArray[x]);
                        _Grad.Bound.AppendChild(_RGStops[x].Bound);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves existing stops without changing colours. type must match the one used when the
        /// stops were built, since the stop count is reused as the curve's input.
        /// </summary>
        public void ModifyStopPointsStartPoint(int startPoint, int endPoint, GradientType type)
        {
            if (_RGStops == null)  // nothing to do
                return;
            _StartPoint = startPoint;
            _EndPoint = endPoint;

            switch (type)
            {
                // Stop 0 is set to startPoint directly for EasyIn and EasyOut; the curve places the
                // remaining stops.
                case GradientType.EasyIn:  // this is easy in
                    // first we need to find new points with the following exponent equation.
                    // we want it to start where the startPoint is and end where the endPoint is, but be easy 
                    // in between.  The equation we used is 
                    // val = startPoint + (number of stops)^((stopIndexNumber + (26 - number of stops)) / 26)
                    // * ((endPoint - startPoint) / (number of stops + 1)).
                    double place1 = _RGStops.Length;
                    double place2 = endPoint - startPoint;
                    double place3 = 26 - place1;
                    double place4 = 26;
                    _RGStops[0].Offset = startPoint;
                    // always start at 1 since we already have 0
                    for (int x = 1; x < _RGStops.Length; x++)
                    {
                        double knownValue = Math.Pow(place1, (x + place3) / place4) * (place2 / (place1 + 1));
                        _RGStops[x].Offset = (int)Math.Round(startPoint + knownValue);
                    }
                    break;
                case GradientType.EasyOut:  // easy out is just the reverse of the easy in, measured back from the endPoint.
                    double place5 = _RGStops.Length;
                    double place6 = endPoint - startPoint;
                    double place7 = 26 - place5;
                    double place8 = 26;
                    _RGStops[0].Offset = startPoint;
                    // always start at 1 since we already have 0
                    for (int x = 1; x < _RGStops.Length; x++)
                    {
                        double knownValue = Math.Pow(place5, (_RGStops.Length - x + place7) / place8) * (place6 / (place5 + 1));
                        _RGStops[x].Offset = (int)Math.Round(endPoint - knownValue);
                    }
                    break;
                case GradientType.Instant:  // no fancy gradient, just instant change
                    _RGStops[0].Offset = startPoint;
                    break;
                case GradientType.Linear:
                default:  // if it's just gradient type, we just add a bunch of linear color changes
                    double linearInc = (double)(endPoint - startPoint) / _RGStops.Length;
                    for (int x = 0; x < _RGStops.Length; x++)
                    {
                        int val = (int)Math.Round(startPoint + (x * linearInc));
                        _RGStops[x].Offset = val;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reuses the stored start and end points; the stop count follows the new colour array
        /// length.
        /// </summary>
        public void ModifyStopPointsColors(string[] colorArray, GradientType type)
        {
            if (_RGStops == null)  // nothing to do
                return;
            AddStopPoints(_StartPoint, _EndPoint, colorArray, type);
        }

        /// <summary>
        /// Only one gradient per element is expected; calling this twice leaves the first gradient
        /// in the DOM while _Grad points at the second.
        /// </summary>
        public void CreateRadialGradient(bool isLeft)
        {
            DomElement grad = _Document.CreateElementNS("http://www.w3.org/2000/svg", "radialGradient");
            string id = "gradRight";
            if (isLeft)
                id = "gradLeft";
            grad.SetAttribute("id", id);
            bound.AppendChild(grad);
            _Grad = new SVGRadialGradient(grad);
            _Grad.SetTypeAndName("SVGRadialGradient", "rad");
            _Grad.BindControl(_Document);
            // set the cx and cy to 50 or else this only turns half gradient half solid color
            _Grad.CX = 50;
            _Grad.CY = 50;
            _Grad.R = 50;
            _Grad.FX = 50;
            _Grad.FY = 50;
        }

        /// <summary>
        /// Detaches stops from the gradient before dropping them; _Grad must still be set whenever
        /// _RGStops is non-null.
        /// </summary>
        private void ClearStops()
        {
            if (_RGStops != null)
            {
                for (int x = 0; x < _RGStops.Length; x++)
                {
                    _Grad.Bound.RemoveChild(_RGStops[x].Bound);
                }
                _RGStops = null;
            }
        }

        public void Clear()
        {
            // Stops go first because ClearStops reaches them through _Grad.
            ClearStops();
            if (_Grad != null)
            {
                bound.RemoveChild(_Grad.Bound);
                _Grad = null;
            }
        }

        public enum GradientType
        {
            Linear,  // stops spaced evenly
            EasyIn,
            EasyOut,
            Instant  // not gradient at all
        }
    }
}
