// Stand-in for MonoMac.AppKit's application layer (Cocoa AppKit bindings): NSApplication with its
// start-up, main-thread run loop, modal runs and termination; the nib loader that stands in for
// XIB files (what a nib connects is read from a plain <name>.nib file in the bundle); events,
// screen, pasteboard, running application and workspace. Nothing is drawn: what a user would see
// is written to stdout, one line per window, alert, panel or menu shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public partial class NSResponder : NSObject
	{
		public NSResponder () { }
		public NSResponder (IntPtr handle) : base (handle) { }
		public NSResponder (NSCoder coder) : base (coder) { }

		public virtual bool AcceptsFirstResponder () => false;
		public virtual bool BecomeFirstResponder () => true;
		public virtual void KeyDown (NSEvent theEvent) { }
	}

	public partial class NSApplicationDelegate : NSObject
	{
		public virtual void FinishedLaunching (NSObject notification) { }
		public virtual void WillTerminate (NSNotification notification) { }
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender) => false;
	}

	public partial class NSApplication : NSResponder
	{
		readonly Stack<ModalSession> modals = new Stack<ModalSession> ();
		internal readonly List<NSWindow> windows = new List<NSWindow> ();
		volatile bool terminated;

		class ModalSession { public bool Stopped; public int Code; }

		public static NSApplication SharedApplication { get; } = new NSApplication ();

		public NSApplicationDelegate Delegate { get; set; }
		public bool Active { get; private set; }
		public NSWindow KeyWindow { get; internal set; }
		public NSWindow MainWindow { get; internal set; }
		public NSEvent CurrentEvent { get; } = new NSEvent ();
		public NSWindow [] Windows { get { lock (windows) return windows.ToArray (); } }

		/// <summary>Makes the calling thread the main thread.</summary>
		public static void Init ()
		{
			if (MainLoop.MainThread == null)
				MainLoop.MainThread = Thread.CurrentThread;
		}

		/// <summary>Creates the application delegate (unless one is set), as the main nib would: the
		/// NSApplicationDelegate subclass in the assembly that calls Main (the program's), the one
		/// registered as "AppDelegate" first. Its MainMenu nib is loaded (objects, outlets, then
		/// AwakeFromNib), then FinishedLaunching; then the main-thread queue runs until Terminate.</summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void Main (string [] args)
		{
			var program = Assembly.GetCallingAssembly ();
			MainLoop.MainThread = Thread.CurrentThread;
			var app = SharedApplication;
			app.terminated = false;
			if (app.Delegate == null) {
				var type = Nib.Types (program)
					.Where (t => typeof (NSApplicationDelegate).IsAssignableFrom (t) && !t.IsAbstract)
					.OrderBy (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == "AppDelegate" ? 0 : 1)
					.FirstOrDefault ();
				if (type != null) {
					app.Delegate = (NSApplicationDelegate) Activator.CreateInstance (type);
					Nib.Load ("MainMenu", app.Delegate);
				}
			}
			app.Active = true;
			app.Delegate?.FinishedLaunching (new NSNotification ());
			MainLoop.Run (() => app.terminated, DateTime.MaxValue, false);
			MainLoop.MainThread = null;
		}

		public void Terminate (NSObject sender)
		{
			if (terminated)
				return;
			Delegate?.WillTerminate (new NSNotification ());
			terminated = true;
			MainLoop.Wake ();
		}

		/// <summary>Shows the window and runs the main-thread queue until StopModal; when nothing is
		/// left to run and nobody stopped it, returns Stopped.</summary>
		public int RunModalForWindow (NSWindow theWindow)
		{
			var session = new ModalSession ();
			modals.Push (session);
			theWindow?.Show ();
			try {
				MainLoop.Run (() => session.Stopped || terminated, DateTime.MaxValue, true);
			} finally {
				modals.Pop ();
			}
			return session.Stopped ? session.Code : (int) NSRunResponse.Stopped;
		}

		public void StopModal () => StopModalWithCode ((int) NSRunResponse.Stopped);

		public void StopModalWithCode (int returnCode)
		{
			if (modals.Count == 0)
				return;
			var s = modals.Peek ();
			s.Stopped = true;
			s.Code = returnCode;
			MainLoop.Wake ();
		}

		public void BeginSheet (NSWindow sheet, NSWindow docWindow) => sheet?.Show ();
		public void EndSheet (NSWindow sheet) { }

		public void ActivateIgnoringOtherApps (bool flag) => Active = true;
		public void Hide (NSObject sender) => Active = false;

		/// <summary>Called when a window closes: quits after the last one if the delegate says so.</summary>
		internal void WindowClosed (NSWindow w)
		{
			if (KeyWindow == w) KeyWindow = null;
			if (MainWindow == w) MainWindow = null;
			bool allHidden;
			lock (windows) allHidden = windows.All (x => !x.IsVisible);
			if (allHidden && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed (this))
				Terminate (this);
		}
	}

	public enum NSRunResponse { Stopped = -1000 }

	/// <summary>Builds what a nib would: first the objects its file lists (see Read), then each
	/// [Outlet] property left empty gets a new instance of its type (made with its NSCoder
	/// constructor, as unarchiving does), outlets of those in turn; then every object made gets
	/// AwakeFromNib, the owner last.</summary>
	internal static class Nib
	{
		internal static void Load (string name, NSObject owner, params NSObject [] topLevel)
		{
			var made = new List<NSObject> ();
			var file = name == null ? null : NSBundle.MainBundle.PathForResource (name, "nib");
			if (file != null)
				Read (file, owner, topLevel.FirstOrDefault (), made);
			foreach (var o in topLevel) {
				Fill (o, made, new HashSet<Type> { owner.GetType () });
				made.Add (o);
			}
			Fill (owner, made, new HashSet<Type> ());
			foreach (var o in made)
				o.AwakeFromNib ();
			owner.AwakeFromNib ();
		}

		/// <summary>Reads a nib's plain file: one object a line (# starts a comment), given as its class
		/// (with :tag after it for a tagged item, :hidden for a view that starts hidden), the owner's
		/// outlet it fills, the action it sends the owner when clicked or chosen (- for none) and its
		/// title (the rest of the line). A line indented under another goes into that object (an item
		/// into its menu, pop-up button or toolbar, a view into its view); the others go into the nib's
		/// window or view, if it has one.</summary>
		static void Read (string file, NSObject owner, NSObject root, List<NSObject> made)
		{
			var parents = new List<(int indent, NSObject o)> ();
			foreach (var raw in System.IO.File.ReadAllLines (file)) {
				var line = raw.Trim ();
				if (line.Length == 0 || line [0] == '#')
					continue;
				int indent = raw.Length - raw.TrimStart ().Length;
				var f = line.Split (new [] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
				var cls = f [0].Split (':');
				var type = Find (cls [0], owner.GetType (), typeof (NSObject));
				var o = (NSObject) Create (type != typeof (NSObject) ? type : Types (typeof (Nib).Assembly).First (t => t.Name == cls [0]));
				if (cls.Length > 1 && cls [1] == "hidden")
					((NSView) o).Hidden = true;
				else if (cls.Length > 1)
					o.GetType ().GetProperty ("Tag").SetValue (o, int.Parse (cls [1]));
				if (f.Length > 1 && f [1] != "-")
					Outlet (owner.GetType (), f [1]).SetValue (owner, o);
				if (f.Length > 2 && f [2] != "-") {
					o.GetType ().GetProperty ("Target").SetValue (o, owner);
					o.GetType ().GetProperty ("Action").SetValue (o, new ObjCRuntime.Selector (f [2]));
				}
				if (f.Length > 3)
					(o.GetType ().GetProperty ("Title") ?? o.GetType ().GetProperty ("Label")).SetValue (o, f [3]);
				while (parents.Count > 0 && parents [parents.Count - 1].indent >= indent)
					parents.RemoveAt (parents.Count - 1);
				var parent = parents.Count > 0 ? parents [parents.Count - 1].o : root;
				if (parent is NSMenu menu && o is NSMenuItem item)
					menu.AddItem (item);
				else if (parent is NSPopUpButton pop && o is NSMenuItem entry)
					pop.AddItem (entry);
				else if (parent is NSToolbar bar && o is NSToolbarItem tool)
					bar.items.Add (tool);
				else if (parent is NSWindow w && o is NSToolbar toolbar)
					w.Toolbar = toolbar;
				else if (parent is NSWindow win && o is NSView v)
					win.ContentView.AddSubview (v);
				else if (parent is NSView view && o is NSView sub)
					view.AddSubview (sub);
				parents.Add ((indent, o));
				Fill (o, made, new HashSet<Type> { owner.GetType () });
				made.Add (o);
			}
		}

		static PropertyInfo Outlet (Type t, string name)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (; t != null; t = t.BaseType)
				if (t.GetProperty (name, all) is PropertyInfo p && p.IsDefined (typeof (OutletAttribute)))
					return p;
			throw new MissingMemberException (name);
		}

		/// <summary>The class the nib names: a type in the owner's assembly registered (or named) as
		/// <paramref name="name"/> that derives from <paramref name="baseType"/>; else the base type.</summary>
		internal static Type Find (string name, Type owner, Type baseType)
		{
			return Types (owner.Assembly).FirstOrDefault (t => baseType.IsAssignableFrom (t) && !t.IsAbstract
				&& (t.GetCustomAttribute<RegisterAttribute> (false)?.Name ?? t.Name) == name) ?? baseType;
		}

		internal static IEnumerable<Type> Types (Assembly a)
		{
			try {
				return a.GetTypes ();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where (t => t != null);
			}
		}

		internal static object Create (Type t)
		{
			if (t.IsAbstract || t.IsInterface)
				return null;
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var c = t.GetConstructor (all, null, new [] { typeof (NSCoder) }, null);
			if (c != null)
				return c.Invoke (new object [] { new NSCoder () });
			c = t.GetConstructor (all, null, Type.EmptyTypes, null);
			if (c != null)
				return c.Invoke (null);
			c = t.GetConstructor (all, null, new [] { typeof (IntPtr) }, null);
			return c?.Invoke (new object [] { IntPtr.Zero });
		}

		static void Fill (NSObject o, List<NSObject> made, HashSet<Type> path)
		{
			path = new HashSet<Type> (path) { o.GetType () };
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = o.GetType (); t != null && t != typeof (NSObject); t = t.BaseType) {
				foreach (var p in t.GetProperties (all)) {
					if (!p.IsDefined (typeof (OutletAttribute)) || !p.CanWrite || !p.CanRead || p.GetIndexParameters ().Length > 0
						|| !typeof (NSObject).IsAssignableFrom (p.PropertyType) || path.Contains (p.PropertyType) || p.GetValue (o) != null)
						continue;
					if (Create (p.PropertyType) is NSObject child) {
						p.SetValue (o, child);
						Fill (child, made, path);
						made.Add (child);
					}
				}
			}
		}
	}

	[Flags]
	public enum NSEventModifierMask : uint
	{
		AlphaShiftKeyMask = 1 << 16, ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19, CommandKeyMask = 1 << 20, NumericPadKeyMask = 1 << 21,
		HelpKeyMask = 1 << 22, FunctionKeyMask = 1 << 23,
	}

	public partial class NSEvent : NSObject
	{
		public NSEventModifierMask ModifierFlags { get; set; }
		public string CharactersIgnoringModifiers { get; set; } = "";

		public static PointF CurrentMouseLocation => CoreGraphics.CGEvent.Pointer;
		public static uint CurrentPressedMouseButtons { get; set; }
	}

	public partial class NSScreen : NSObject
	{
		/// <summary>One screen; no display is attached, so it has a common laptop size.</summary>
		public static NSScreen MainScreen { get; } = new NSScreen ();
		public RectangleF Frame => new RectangleF (0, 0, 1440, 900);
		public RectangleF VisibleFrame => new RectangleF (0, 0, 1440, 878);
	}

	public partial class NSPasteboard : NSObject
	{
		readonly Dictionary<string, string> items = new Dictionary<string, string> ();

		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();
		public static readonly string NSStringType = "NSStringPboardType";

		public int DeclareTypes (string [] newTypes, NSObject newOwner)
		{
			items.Clear ();
			foreach (var t in newTypes)
				items [t] = null;
			return items.Count;
		}

		public bool SetStringForType (string str, string dataType)
		{
			items [dataType] = str;
			return true;
		}
	}

	[Flags]
	public enum NSApplicationActivationOptions : uint { ActivateAllWindows = 1, ActivateIgnoringOtherApps = 2 }

	public partial class NSRunningApplication : NSObject
	{
		/// <summary>This process: its entry assembly's path and name.</summary>
		public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication ();

		NSRunningApplication ()
		{
			var exe = Assembly.GetEntryAssembly ()?.Location ?? System.Diagnostics.Process.GetCurrentProcess ().MainModule.FileName;
			ExecutableUrl = NSUrl.FromFilename (exe);
			BundleUrl = NSUrl.FromFilename (System.IO.Path.GetDirectoryName (exe));
			BundleIdentifier = System.IO.Path.GetFileNameWithoutExtension (exe);
		}

		/// <summary>Another application, as the host names it: by its executable.</summary>
		public NSRunningApplication (NSUrl executableUrl) { ExecutableUrl = executableUrl; }

		public NSUrl ExecutableUrl { get; private set; }
		public NSUrl BundleUrl { get; private set; }
		public string BundleIdentifier { get; private set; }

		public bool Activate (NSApplicationActivationOptions options)
		{
			NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
			return true;
		}
	}

	public partial class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();
		public NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter ();

		/// <summary>Mounted removable volumes: the folders under /media and /Volumes.</summary>
		public string [] MountedRemovableMedia => new [] { "/Volumes", "/media/" + Environment.UserName, "/media" }
			.Where (System.IO.Directory.Exists).SelectMany (System.IO.Directory.GetDirectories).ToArray ();

		/// <summary>Ejecting needs the host's disk service, which is absent: the device stays mounted.</summary>
		public bool UnmountAndEjectDevice (string path) => false;

		/// <summary>Opening a URL would start a browser: the stand-in shows it as one line instead.</summary>
		public bool OpenUrl (NSUrl url)
		{
			Console.WriteLine ("[open] " + url);
			return true;
		}
	}
}
