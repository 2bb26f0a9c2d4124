/*
 * Wraps a DOM image element. Class, height and width are written as attributes. Height and width
 * are read back through a script lookup of clientHeight and clientWidth by the element's Id, so a
 * read returns the rendered size, not the value last set.
 */
using MonoMac.WebKit;

namespace RenmeRia.Controllers.modal
{
    public class Image : HtmlControls.Control
    {
        public Image(DomElement bound) : base(bound)
        {
        }

        public string Class
        {
            set
            {
                bound.SetAttribute("class", value);
            }
        }
        public int Height
        {
            get
            {
                return HtmlUtils.GetIntAttributeValueJSByID(bound, Id, "clientHeight");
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
                return HtmlUtils.GetIntAttributeValueJSByID(bound, Id, "clientWidth");
            }
            set
            {
                bound.SetAttribute("width", value.ToString());
            }
        }
        /// <summary>
        /// HandlePostBind runs after the base binding, with the same document.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            HandlePostBind(document);
        }
    }
}
