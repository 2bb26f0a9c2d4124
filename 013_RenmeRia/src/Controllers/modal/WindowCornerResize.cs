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
        public WindowCornerResize(DomElement bound) : base (bound) {
        }

        protected override void Bind(DomDocument document) {
            base.Bind (document);
            HandlePostBind (document);
        }
    }
}
