#pragma warning disable 1591

namespace isyncu
{
	[MonoMac.Foundation.Register("SettingsMany")]
	partial class SettingsMany
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
#pragma warning restore 1591
