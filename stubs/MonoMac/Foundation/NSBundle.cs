// Stand-in for MonoMac.Foundation.NSBundle (Cocoa host): the main bundle is the program's own folder.
using System;

namespace MonoMac.Foundation
{
	public class NSBundle
	{
		public static NSBundle MainBundle { get; } = new NSBundle(AppDomain.CurrentDomain.BaseDirectory);

		NSBundle(string path)
		{
			ResourcePath = path;
		}

		public string ResourcePath { get; private set; }
	}
}
