/*
 * Loads the Sparkle framework binary from a Frameworks folder found by calling GetParent twice
 * from the app's base directory, then initialises AppKit and hands control to its main loop.
 */
using System.IO;
using System;
using MonoMac;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace BatchPDFCommand.UI
{
	class MainClass
	{
		static void Main (string[] args)
		{	
			string basePath = Directory.GetParent(	Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()	).ToString();
			string sparklePath = basePath+"/Frameworks/Sparkle.framework/Sparkle";
			Dlfcn.dlopen(sparklePath, 0);
			MonoMac.AppKit.NSApplication.Init ();
			MonoMac.AppKit.NSApplication.Main (args);	
		}
	}
}
