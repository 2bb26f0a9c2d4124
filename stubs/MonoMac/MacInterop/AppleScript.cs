// Stand-in for MonoDevelop.MacInterop.AppleScript (runs an AppleScript through the macOS scripting
// host): no scripting host exists here, so a script runs nowhere and returns no result.
using System;

namespace MonoDevelop.MacInterop
{
	public static partial class AppleScript
	{
		public static string Run (string script)
		{
			Console.WriteLine ("[script] not run (no script host): " + script);
			return null;
		}
	}
}
