#pragma warning disable 1591

namespace isyncu
{
	[MonoMac.Foundation.Register("LogWindow")]
	partial class LogWindow
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
#pragma warning restore 1591
