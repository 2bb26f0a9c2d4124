// Stand-in for MonoMac.Foundation.NSBundle (Cocoa host): the main bundle is the program's own folder.
using System;
using System.IO;

namespace MonoMac.Foundation
{
	public partial class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle(AppDomain.CurrentDomain.BaseDirectory);

		NSBundle(string path)
		{
			ResourcePath = path;
		}

		public string ResourcePath { get; private set; }

		/// <summary>The file's path when it exists under the resource folder (optionally in a subfolder), else null.</summary>
		public string PathForResource(string name, string ofType, string subpath, string localizationName)
		{
			string file = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType;
			string path = Path.Combine(ResourcePath, subpath ?? "", file);
			return File.Exists(path) ? path : null;
		}

		public string PathForResource(string name, string ofType) => PathForResource(name, ofType, null, null);
	}
}
