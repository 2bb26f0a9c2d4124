/*
 * Creates and binds Area children inside an image map element. Bind only records the document,
 * which CreateAreaElement later needs to create elements.
 */
using System.Drawing;
using MonoMac.WebKit;

namespace RenmeRia.HtmlControls
{
    public class Map : Control
    {
        #region Fields

        private DomDocument _Document;

        #endregion Fields

        public Map(DomElement bound)
            : base(bound)
        {
        }

        protected override void Bind(DomDocument document)
        {
            _Document = document;
        }

        public Area CreateAreaElement(string name, Color mouseOverOutlineColor, Color clickedOutlineColor)
        {
            // Bind must run first, since _Document is null before then. The new area gets its type
            // and name data attributes and a polygon shape before it is wrapped and bound;
            // coordinates are left to the caller.
            DomElement domElement = _Document.CreateElement("area");
            domElement.SetAttribute(DataTypeString, "Area");
            domElement.SetAttribute(DataNameString, name);
            domElement.SetAttribute("shape", "poly");            
            bound.AppendChild(domElement);

            Area area = new Area(domElement, mouseOverOutlineColor, clickedOutlineColor);
            area.BindControl(_Document);
            return area;
        }
    }
}
