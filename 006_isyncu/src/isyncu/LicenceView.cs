using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoDevelop.MacInterop;
using synclib;
using FenneRo;

namespace isyncu
{
    [Register("LicenceView")]
    public class LicenceView : NSView
    {
        #region Constructors
        // Called when created from unmanaged code
        public LicenceView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public LicenceView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        
        // Shared initialization code
        void Initialize ()
        {
        }
        #endregion
        void ReleaseDesignerOutlets()
        {
        }
    }
}
