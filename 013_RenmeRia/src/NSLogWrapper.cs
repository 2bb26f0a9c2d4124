/*
 * Binds Foundation's NSLog through P/Invoke, passing the format and a single argument as raw
 * native pointers.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using TextReader = System.IO.TextReader;
using TextWriter = System.IO.TextWriter;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace RenmeRia
{
	public class NSLogWrapper
	{
		[DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint="NSLog")]
		private static extern void NSLog(IntPtr format, IntPtr arg1);

		public static void Log(NSObject item)
		{
		}
	}
}
