// Stand-in for MonoMac.Sparkle (the software-update framework binding): keeps its settings in
// memory; a check has no update feed here, so it contacts nothing and reports that no update is known.
using System;
using MonoMac.Foundation;

namespace MonoMac.Sparkle
{
	public partial class SUUpdater : NSObject
	{
		public static SUUpdater SharedUpdater { get; } = new SUUpdater ();

		public bool AutomaticallyChecksForUpdates { get; set; }

		public void CheckForUpdates ()
		{
			Console.WriteLine ("[updater] no update feed is set: no update is available");
		}
	}
}
