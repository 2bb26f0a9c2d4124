// Stand-in for MonoMac.Foundation (Cocoa Foundation bindings): NSObject with a main-thread queue,
// strings, numbers, URLs, dates, run loop and timers, notifications, dictionaries, user defaults and
// the registration attributes. Plain managed objects; no Objective-C runtime behind them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MonoMac.Foundation
{
	public delegate void NSAction ();

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
	public partial class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) { Name = name; }
		public string Name { get; private set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public partial class ExportAttribute : Attribute
	{
		public ExportAttribute () { }
		public ExportAttribute (string selector) { Selector = selector; }
		public string Selector { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public partial class OutletAttribute : ExportAttribute
	{
		public OutletAttribute () { }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public partial class ActionAttribute : ExportAttribute
	{
		public ActionAttribute (string selector) : base (selector) { }
	}

	/// <summary>The application's main-thread queue: queued actions and due timers run on the thread
	/// that runs the loop (NSApplication.Main, a modal run or NSRunLoop.RunUntil).</summary>
	internal static class MainLoop
	{
		static readonly object gate = new object ();
		static readonly Queue<Action> queue = new Queue<Action> ();
		static readonly List<NSTimer> timers = new List<NSTimer> ();
		internal static Thread MainThread;

		internal static bool IsMainThread => MainThread == null || MainThread == Thread.CurrentThread;

		internal static void Post (Action a)
		{
			lock (gate) { queue.Enqueue (a); Monitor.PulseAll (gate); }
		}

		internal static void Send (Action a)
		{
			if (IsMainThread) { a (); return; }
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => { try { a (); } catch (Exception e) { error = e; } finally { done.Set (); } });
				done.Wait ();
			}
			if (error != null)
				throw new TargetInvocationException (error);
		}

		internal static void Add (NSTimer t) { lock (gate) { timers.Add (t); Monitor.PulseAll (gate); } }
		internal static void Remove (NSTimer t) { lock (gate) timers.Remove (t); }
		internal static void Wake () { lock (gate) Monitor.PulseAll (gate); }

		/// <summary>Runs queued actions and due timers until <paramref name="done"/> holds. Returns at
		/// <paramref name="limit"/>, or as soon as nothing is due when <paramref name="returnWhenIdle"/>.</summary>
		internal static void Run (Func<bool> done, DateTime limit, bool returnWhenIdle)
		{
			while (!done ()) {
				Action next = null;
				lock (gate) {
					if (queue.Count > 0) {
						next = queue.Dequeue ();
					} else {
						var now = DateTime.Now;
						var timer = timers.OrderBy (t => t.Due).FirstOrDefault ();
						if (timer != null && timer.Due <= now) {
							next = timer.Fire;
						} else {
							if (returnWhenIdle || now >= limit)
								return;
							var wake = timer != null && timer.Due < limit ? timer.Due : limit;
							Monitor.Wait (gate, TimeSpan.FromMilliseconds (Math.Min ((wake - now).TotalMilliseconds + 1, int.MaxValue)));
							continue;
						}
					}
				}
				next ();
			}
		}
	}

	public partial class NSObject : IDisposable
	{
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject> ();

		public NSObject () { }
		public NSObject (IntPtr handle) { }
		public NSObject (NSCoder coder) { }

		public virtual void AwakeFromNib () { }

		public void BeginInvokeOnMainThread (NSAction action) { MainLoop.Post (() => action ()); }
		public void InvokeOnMainThread (NSAction action) { MainLoop.Send (() => action ()); }

		/// <summary>Key-value coding: a property exported under the key, else a value kept per object.</summary>
		public virtual NSObject ValueForKey (NSString key)
		{
			var p = ExportedProperty (key);
			if (p != null)
				return p.GetValue (this) as NSObject;
			values.TryGetValue (key.ToString (), out var v);
			return v;
		}

		public virtual void SetValueForKey (NSObject value, NSString key)
		{
			var p = ExportedProperty (key);
			if (p != null && p.CanWrite)
				p.SetValue (this, value);
			else
				values [key.ToString ()] = value;
		}

		PropertyInfo ExportedProperty (NSString key)
		{
			return GetType ().GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault (p => p.GetCustomAttributes<ExportAttribute> ().Any (a => a.Selector == key.ToString ()));
		}

		/// <summary>Calls the method exported under <paramref name="selector"/> (as an Objective-C
		/// callback would), passing as many of <paramref name="args"/> as it takes.</summary>
		internal static object PerformSelector (object target, string selector, params object [] args)
		{
			if (target == null || selector == null)
				return null;
			var m = ExportedMethod (target, selector);
			return m?.Invoke (target, args.Take (m.GetParameters ().Length).ToArray ());
		}

		/// <summary>The method of <paramref name="target"/> exported under <paramref name="selector"/>,
		/// if it answers it.</summary>
		internal static MethodInfo ExportedMethod (object target, string selector) =>
			target.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault (x => x.GetCustomAttributes<ExportAttribute> ().Any (a => a.Selector == selector));

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing) { }
	}

	public partial class NSCoder : NSObject { }

	public partial struct NSRange
	{
		public NSRange (int start, int len) { }
	}

	public partial class NSAutoreleasePool : NSObject { }

	public partial class NSString : NSObject
	{
		readonly string value;

		public NSString (string str) { value = str ?? ""; }

		public override string ToString () => value;
		public override bool Equals (object obj) => obj is NSString s && s.value == value;
		public override int GetHashCode () => value.GetHashCode ();

		public static implicit operator string (NSString str) => str?.value;
		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);
	}

	public partial class NSAttributedString : NSObject
	{
		readonly string value;
		public NSAttributedString (string str) { value = str; }
		public override string ToString () => value;
	}

	public partial class NSNumber : NSObject
	{
		readonly double value;

		public NSNumber (int value) { this.value = value; }
		public NSNumber (float value) { this.value = value; }
		public NSNumber (double value) { this.value = value; }
		public NSNumber (bool value) { this.value = value ? 1 : 0; }

		public static NSNumber FromBoolean (bool value) => new NSNumber (value);

		public int IntValue => (int) value;
		public int Int32Value => (int) value;
		public float FloatValue => (float) value;
		public static explicit operator int (NSNumber n) => n.IntValue;
		public override string ToString () => value.ToString (CultureInfo.InvariantCulture);
		public override bool Equals (object obj) => obj is NSNumber n && n.value == value;
		public override int GetHashCode () => value.GetHashCode ();
	}

	public partial class NSUrl : NSObject
	{
		public NSUrl (string urlString) { AbsoluteString = urlString; }

		public static NSUrl FromString (string s) => new NSUrl (s);
		public static NSUrl FromFilename (string path) => new NSUrl (new Uri (System.IO.Path.GetFullPath (path)).AbsoluteUri);

		public string AbsoluteString { get; private set; }

		public string Path => Uri.TryCreate (AbsoluteString, UriKind.Absolute, out var u) ? (u.IsFile ? u.LocalPath : u.AbsolutePath) : AbsoluteString;
		public override string ToString () => AbsoluteString;
	}

	public partial class NSUrlRequest : NSObject
	{
		public NSUrlRequest (NSUrl url) { Url = url; }
		public static NSUrlRequest FromUrl (NSUrl url) => new NSUrlRequest (url);
		public NSUrl Url { get; private set; }
	}

	public partial class NSDate : NSObject
	{
		readonly DateTime value;

		public NSDate (DateTime value) { this.value = value; }

		public static NSDate Now => new NSDate (DateTime.Now);
		public NSDate AddSeconds (double seconds) => new NSDate (value.AddSeconds (seconds));

		public static implicit operator DateTime (NSDate d) => d.value;
		public override string ToString () => value.ToString ("u");
	}

	public partial class NSRunLoop : NSObject
	{
		public static NSRunLoop Main { get; } = new NSRunLoop ();

		/// <summary>Runs the main-thread queue and timers until the date has passed.</summary>
		public void RunUntil (NSDate date)
		{
			MainLoop.Run (() => false, date, false);
		}
	}

	public partial class NSTimer : NSObject
	{
		readonly NSAction action;
		readonly TimeSpan interval;
		readonly bool repeats;

		NSTimer (TimeSpan interval, NSAction action, bool repeats)
		{
			this.interval = interval;
			this.action = action;
			this.repeats = repeats;
			Due = DateTime.Now + interval;
			MainLoop.Add (this);
		}

		internal DateTime Due { get; private set; }

		public static NSTimer CreateRepeatingScheduledTimer (double seconds, NSAction action) => new NSTimer (TimeSpan.FromSeconds (seconds), action, true);
		public static NSTimer CreateRepeatingScheduledTimer (TimeSpan when, NSAction action) => new NSTimer (when, action, true);
		public static NSTimer CreateScheduledTimer (double seconds, NSAction action) => new NSTimer (TimeSpan.FromSeconds (seconds), action, false);

		internal void Fire ()
		{
			if (repeats)
				Due = DateTime.Now + interval;
			else
				Invalidate ();
			action ();
		}

		public void Invalidate () => MainLoop.Remove (this);
	}

	public partial class NSDictionary : NSObject
	{
		internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject> ();

		public NSDictionary () { }

		public static NSDictionary FromObjectsAndKeys (object [] objects, object [] keys)
		{
			var d = new NSDictionary ();
			for (int i = 0; i < objects.Length && i < keys.Length; i++)
				d.items [Wrap (keys [i])] = Wrap (objects [i]);
			return d;
		}

		internal static NSObject Wrap (object o)
		{
			switch (o) {
			case NSObject n: return n;
			case string s: return new NSString (s);
			case bool b: return new NSNumber (b);
			case int i: return new NSNumber (i);
			case float f: return new NSNumber (f);
			case double d: return new NSNumber (d);
			default: return o == null ? null : new NSString (o.ToString ());
			}
		}

		public NSObject ObjectForKey (NSObject key) => key != null && items.TryGetValue (key, out var v) ? v : null;
		public override NSObject ValueForKey (NSString key) => ObjectForKey (key);

		public virtual NSObject this [NSObject key] {
			get => ObjectForKey (key);
			set => items [key] = value;
		}

	}

	public partial class NSMutableDictionary : NSDictionary
	{
		public override void SetValueForKey (NSObject value, NSString key) => items [key] = value;
	}

	public partial class NSArray : NSObject { }

	public partial class NSNotification : NSObject
	{
		public NSDictionary UserInfo { get; internal set; }
	}

	/// <summary>Keeps its observers; a notification posted (by the host) performs the selector of each
	/// observer of its name on the main thread.</summary>
	public partial class NSNotificationCenter : NSObject
	{
		readonly List<Tuple<NSObject, string, string>> observers = new List<Tuple<NSObject, string, string>> ();

		public void AddObserver (NSObject observer, ObjCRuntime.Selector aSelector, NSString aName, NSObject anObject)
		{
			lock (observers) observers.Add (Tuple.Create (observer, aSelector.Name, (string) aName));
		}

		public void RemoveObserver (NSObject observer, NSString aName)
		{
			lock (observers) observers.RemoveAll (o => o.Item1 == observer && o.Item3 == aName);
		}

		public void PostNotificationName (string aName, NSObject anObject, NSDictionary aUserInfo)
		{
			Tuple<NSObject, string, string> [] to;
			lock (observers) to = observers.Where (o => o.Item3 == aName).ToArray ();
			foreach (var o in to)
				InvokeOnMainThread (() => PerformSelector (o.Item1, o.Item2, new NSNotification { UserInfo = aUserInfo }));
		}
	}

	/// <summary>Defaults kept in memory for the run; AppleLanguages comes from the process culture.</summary>
	public partial class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, object> store = new Dictionary<string, object> ();

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

		NSUserDefaults ()
		{
			var lang = CultureInfo.CurrentUICulture.Name;
			store ["AppleLanguages"] = new NSObject [] { new NSString (string.IsNullOrEmpty (lang) ? "en" : lang) };
		}

		public NSObject [] ArrayForKey (string key) => store.TryGetValue (key, out var v) ? v as NSObject [] : null;
	}
}
