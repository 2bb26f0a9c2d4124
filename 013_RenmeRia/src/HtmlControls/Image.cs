using System.Windows;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    public class Image : Control
    {
        public Image(DomElement bound)
            : base(bound)
        {

        }

        #region Properties

        /// <summary>
        /// Reads go through a script lookup by Id, and writes set the src attribute (and xlink:href)
        /// on the bound element, so the value read back from "src" matches what was set.
        /// </summary>
        public string Src
        {
            get
            {
                return bound.GetStringAttributeValueJSByID(Id, "src");
            }
            set
            {
                bound.SetAttribute("src", value);
                bound.SetAttributeNS("http://www.w3.org/1999/xlink", "xlink:href", value);
            }
        }

        /// <summary>
        /// Reads return the rendered clientHeight while writes set the height attribute, so a read
        /// right after a write may return a different value.
        /// </summary>
        public int Height
        {
            get
            {
                return bound.GetIntAttributeValueJSByID(Id, "clientHeight");
            }
            set
            {
                bound.SetAttribute("height", value.ToString());
            }
        }

        public int Width
        {
            get
            {
                return bound.GetIntAttributeValueJSByID(Id, "clientWidth");
            }
            set
            {
                bound.SetAttribute("width", value.ToString());
            }
        }

        #endregion
    }
}
