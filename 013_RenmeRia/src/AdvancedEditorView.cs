using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using System.Drawing;


namespace RenmeRia
{
    /// <summary>
    /// Registered so the XIB can instantiate this view by name.
    /// </summary>
    [Register("AdvancedEditorView")]
    public class AdvancedEditorView : NSView
    {
        // Called when created from unmanaged code
        public AdvancedEditorView(IntPtr handle) : base(handle)
        {
			// Note: this .ctor should not contain any initialization logic.
		}

        /// <summary>
        /// Draws nothing, so the view stays transparent behind the web content.
        /// </summary>
        public override void DrawRect(RectangleF dirtyRect)
        {
		}

		void ReleaseDesignerOutlets ()
		{
        }
    }
}
