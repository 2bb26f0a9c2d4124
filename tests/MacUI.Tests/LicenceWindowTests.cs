using System;
using System.Reflection;
using BatchPDFCommand.UI;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Xunit;

namespace MacUI.Tests
{
	public class LicenceWindowTests
	{
		static T Outlet<T> (object owner, string name) =>
			(T) owner.GetType ().GetProperty (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (owner);

		/// <summary>The program starts, shows its window, refuses a well-formed key through the
		/// licence service and shows why; closing the window quits the program.</summary>
		[Fact]
		public void StartsAndRefusesAProductKey ()
		{
			const string key = "ABCD-EFGH-IJKL-MNOP-QRST-UVWX-YZ12";
			var app = NSApplication.SharedApplication;
			bool visible = false, resizable = true, lowercaseEnabled = true, keyEnabled = false, deactivateEnabled = true;
			string message = null;
			NSColor colour = null;
			app.BeginInvokeOnMainThread (() => {
				var window = app.MainWindow;
				var controller = window.WindowController;
				visible = window.IsVisible;
				resizable = window.StyleMask.HasFlag (NSWindowStyle.Resizable);
				var licenseBox = Outlet<NSTextField> (controller, "licenseBox");
				var activate = Outlet<NSButton> (controller, "activateButton");
				licenseBox.TypeText (key.ToLowerInvariant ());
				lowercaseEnabled = activate.Enabled;
				licenseBox.TypeText (" " + key + " ");
				keyEnabled = activate.Enabled;
				activate.PerformClick (null);
				var label = Outlet<NSTextField> (controller, "messageLabel");
				message = label.StringValue;
				colour = label.TextColor;
				deactivateEnabled = Outlet<NSButton> (controller, "deactivateButton").Enabled;
				window.PerformClose (null);
			});
			var guard = NSTimer.CreateScheduledTimer (30, () => app.Terminate (app));

			typeof (AppDelegate).Assembly.GetType ("BatchPDFCommand.UI.MainClass")
				.GetMethod ("Main", BindingFlags.Static | BindingFlags.NonPublic)
				.Invoke (null, new object [] { new string [0] });
			guard.Invalidate ();

			Assert.True (visible);
			Assert.False (resizable);
			Assert.False (lowercaseEnabled);
			Assert.True (keyEnabled);
			Assert.Equal ("The specified product key \"" + key + "\" is invalid", message);
			Assert.Equal (NSColor.Red, colour);
			Assert.False (deactivateEnabled);
		}
	}
}
