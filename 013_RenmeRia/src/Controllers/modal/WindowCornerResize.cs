using System.Drawing;
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia;

namespace RenmeRia.Controllers.modal
{
    /// <summary>
    /// Drag area for the window corner; it adds no behavior of its own to MouseDragArea.
    /// </summary>
    public class WindowCornerResize : MouseDragArea
    {
        /// <summary>
        /// The smallest window size; the advanced editor opens at it.
        /// </summary>
        public static readonly SizeF MinSize = new SizeF(640, 480);

        public WindowCornerResize(DomElement bound) : base (bound) {
        }

        protected override void Bind(DomDocument document) {
            base.Bind (document);
            HandlePostBind (document);
        }
    }
}
