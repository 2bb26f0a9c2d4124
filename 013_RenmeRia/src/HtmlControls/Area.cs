/*
 * Wraps an HTML area element of an image map, forwarding its mouse events as .NET events and
 * setting up highlighting on the page side. The constructor creates the DOM listener redirects.
 * Bind registers them in the capture phase, stores the hover outline style in a data-maphilight
 * attribute and asks the page script to set up a click outline. Both outline colors default to
 * white when only the element is given.
 */
using System;
using MonoMac.WebKit;
using Utilities;

namespace RenmeRia.HtmlControls
{
    public class Area : Control
    {
        private DomEventRedirect _MouseOver;
        private DomEventRedirect _MouseOut;
        private DomEventRedirect _MouseDown;
        private DomEventRedirect _MouseUp;
        private System.Drawing.Color mouseOverOutlineColor;
        private System.Drawing.Color clickedOutlineColor;

        public Area(DomElement bound)
            : this(bound, System.Drawing.Color.White, System.Drawing.Color.White)
        {
        }

        public Area(DomElement bound, System.Drawing.Color mouseOverOutlineColor, System.Drawing.Color clickedOutlineColor)
            : base(bound)
        {
            _MouseOver = new DomEventRedirect(HandleOnMouseOver);
            _MouseOut = new DomEventRedirect(HandleOnMouseOut);
            _MouseDown = new DomEventRedirect(HandleOnMouseDown);
            _MouseUp = new DomEventRedirect(HandleOnMouseUp);

            this.mouseOverOutlineColor = mouseOverOutlineColor;
            this.clickedOutlineColor = clickedOutlineColor;
        }

        #region Events

        public event EventHandler OnMouseOver;

        public event EventHandler OnMouseOut;

        public event EventHandler OnMouseDown;

        public event EventHandler OnMouseUp;

        #endregion

        #region Attributes

        public string Coords
        {
            get { return HtmlUtils.GetStringAttributeValueJSByID(bound, Id, "coords"); }
            // The value is wrapped in brackets before it is set; for example, "10,20,30,40" is
            // stored as "[10,20,30,40]".
            set { HtmlUtils.SetAttributeValueJSByID(bound, Id, "coords", String.Format("[{0}]", value)); }
        }

        #endregion

        #region In Page
        /// <summary>
        /// Write-only: each assignment calls the page function setAreaHighlight with the quoted Id
        /// and the value as produced by GetBoolString.
        /// </summary>
        public bool IsHighlighted
        {
            set
            {
                HtmlUtils.CallFunctionJS(bound, "setAreaHighlight", String.Format("'{0}',{1}", Id, GetBoolString(value)));
            }
        }

        #endregion

        #region HtmlControl Methods
        protected override void Bind(DomDocument document)
        {
            bound.AddEventListener("mouseover", _MouseOver, true);
            bound.AddEventListener("mouseout", _MouseOut, true);
            bound.AddEventListener("mousedown", _MouseDown, true);
            bound.AddEventListener("mouseup", _MouseUp, true);
            // The JSON gives the hover stroke color as a hex string without a leading hash, with a
            // fixed stroke width of 3.
            string s = "{\"strokeColor\":\"" + ColorHelper.ColorToHashlessHexString(mouseOverOutlineColor) + "\", \"strokeWidth\":3}";
            bound.SetAttribute("data-maphilight", s);

            // The Id and color are each wrapped in single quotes as string arguments, so the Id
            // must not itself contain a single quote.
            HtmlUtils.CallFunctionJS(bound, "setElementClick", String.Format("'{0}', '{1}'", Id, ColorHelper.ColorToHashlessHexString(clickedOutlineColor)));
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Each handler drops the DOM sender and args and raises the matching event with this area
        /// as sender.
        /// </summary>
        private void HandleOnMouseOver(object sender, EventArgs e)
        {
            if (OnMouseOver != null)
                OnMouseOver(this, EventArgs.Empty);
        }

        private void HandleOnMouseOut(object sender, EventArgs e)
        {
            if (OnMouseOut != null)
                OnMouseOut(this, EventArgs.Empty);
        }

        private void HandleOnMouseDown(object sender, EventArgs e)
        {
            if (OnMouseDown != null)
                OnMouseDown(this, EventArgs.Empty);
        }

        private void HandleOnMouseUp(object sender, EventArgs e)
        {
            if (OnMouseUp != null)
                OnMouseUp(this, EventArgs.Empty);
        }
        #endregion
    }
}
