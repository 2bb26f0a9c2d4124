// Stand-in for MonoMac.ObjCRuntime (Objective-C runtime bindings): selectors are names that the
// stand-in resolves to [Export]ed methods; Dlfcn opens libraries with the host's dynamic loader.
using System;
using System.Runtime.InteropServices;

namespace MonoMac.ObjCRuntime
{
	public partial class Selector
	{
		public Selector (string name) { Name = name; }
		public string Name { get; private set; }
		public override string ToString () => Name;
	}

	public static partial class Dlfcn
	{
		[DllImport ("libdl.so.2", EntryPoint = "dlopen")]
		static extern IntPtr native_dlopen (string path, int mode);

		/// <summary>Opens the library; IntPtr.Zero when it is missing or no loader is at hand.</summary>
		public static IntPtr dlopen (string path, int mode)
		{
			try {
				return native_dlopen (path, mode == 0 ? 2 : mode);
			} catch (DllNotFoundException) {
				return IntPtr.Zero;
			} catch (EntryPointNotFoundException) {
				return IntPtr.Zero;
			}
		}
	}
}
