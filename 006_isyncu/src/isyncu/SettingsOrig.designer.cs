// WARNING
//
// This file has been generated automatically by MonoDevelop to mirror interface
// elements from your Interface Builder documents.  This means that if you edit this file,
// your changes will be replaced if this class is regenerated.
//
// All elements which are linked to a XIB file are marked as [Register] and also keep
// a strong reference if they are an NSObject type.  They will also have an [Outlet] attribute.
// If you want to refactor or rename your class, the [Register] attribute must remain the same,
// and you will have to update the name in the [Outlet] instances and re-connect in your XIB file.
//
using MonoMac.Foundation;

namespace isyncu
{
	[Register ("SettingsOrig")]
	public partial class SettingsOrig
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
