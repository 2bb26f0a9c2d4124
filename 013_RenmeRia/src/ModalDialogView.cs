using System;

using MonoMac.Foundation;
using MonoMac.AppKit;
using System.Drawing;

namespace RenmeRia
{	
    /// <summary>
    /// Plain content view; DrawRect draws nothing, so the web view and window background provide
    /// everything visible.
    /// </summary>
    [Register("ModalDialogView")]
    public class ModalDialogView : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public ModalDialogView(IntPtr handle) : base (handle) {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ModalDialogView(NSCoder coder) : base (coder) {
            Initialize();
        }


        // Shared initialization code
        public void Initialize() {
        }

        #endregion
        public override void DrawRect(RectangleF dirtyRect) {
        }

        void ReleaseDesignerOutlets() {
        }
    }
}
