namespace RenmeRia
{
    using global::System;

    using global::System.Collections;

    using global::System.Diagnostics;

    using global::System.Linq;

    using MonoMac.AppKit;
    using MonoMac.Foundation;

    using global::System.Timers;
    using global::System.Threading;
	using IxreRia.BLManager;
	using IxreRia.BLManager.Entities;

	/// <summary>
   	/// Memory testing static class
   	/// </summary>
	public static class MemoryLeakTester
	{
		/// <summary>
        /// A flag which denotes if memory tester is running
        /// </summary>
		static bool running = false;

		/// <summary>
        /// Timer 
        /// </summary>
		static global::System.Timers.Timer runner;

		/// <summary>
        /// Variable which holds memory test start time
        /// </summary>
		static DateTime start;

		/// <summary>
        /// The cached action which switches to the next device on the main thread
        /// </summary>
		static NSAction actionSwitchDevice;

		/// <summary>
        /// Variable used in memory testing for last selected device
        /// </summary>
		static int lastDevice = -1;

		/// <summary>
        /// Memory test cycles iteration
        /// </summary>
		static int totalCount = 0;

		/// <summary>
        /// Test results
        /// </summary>
		static string results = "";

		/// <summary>
        /// Selets the next device for memory test
        /// </summary>
		public static void SelectNextDevice()
		{
			DeviceInfoStruct? dev = null;
			int i = 0;
			// Picks the device after lastDevice; when lastDevice is the last index none matches
			// and the list wraps to the first.
			foreach (var item in BLManager.ConnectedDevices)
			{
				if (i == lastDevice + 1)
				{
					dev = item;
				}

				i++;
			}

			if (!dev.HasValue && BLManager.ConnectedDevices.Count > 0)
			{
				dev = BLManager.ConnectedDevices[0];
				i = 0;
			}

			// After a normal pass i equals the device count, not the chosen index; only the wrap
			// sets it to 0.
			lastDevice = i;

			// Collect, finalize, collect again so objects freed by finalizers are also gone before
			// the working set is sampled.
			GC.Collect(GC.MaxGeneration);
			GC.WaitForPendingFinalizers();
			GC.Collect(GC.MaxGeneration);
			// Each line is iteration and working-set bytes, tab-separated, for pasting into a
			// sheet.
			results += string.Format("{0}\t{1}\r", totalCount, Process.GetCurrentProcess().WorkingSet64);

			Console.WriteLine("Iteration: {0}", totalCount);
			// Stops after iteration 60 or when fewer than two devices leave nothing to switch
			// between.
			if (totalCount == 60 || BLManager.ConnectedDevices.Count < 2)
			{
				runner.Stop();

				Console.WriteLine("{0}", results);
				var pboard = NSPasteboard.GeneralPasteboard;
				pboard.DeclareTypes(new string[] { NSPasteboard.NSStringType }, null);
				pboard.SetStringForType(results, NSPasteboard.NSStringType);

				Console.WriteLine("Connected devices: {0}", BLManager.ConnectedDevices.Count);
			}

			totalCount++;

			// With no connected devices dev has no value and this throws; the caller's catch
			// swallows it.
			EventController.Instance.Device = dev.Value;
		}

		/// <summary>
        /// Runner handler
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Event parameter
        /// </param>
		private static void HandleRunnerRun(object sender, ElapsedEventArgs e)
		{
			// Ticks arriving while a switch is still queued or running are dropped, so switches
			// never overlap.
			if (running)
			{
				return;
			}

			running = true;
			NSApplication app = NSApplication.SharedApplication;
			if (actionSwitchDevice == null)
			{
				// Cached once so every tick queues the same delegate instead of allocating a new
				// one during the measurement.
				actionSwitchDevice = () =>
				{
					try
					{
						using (new NSAutoreleasePool())
						{
							SelectNextDevice();
						}
					}
					catch
					{
					}
					finally
					{
						// Cleared in finally so a failed switch does not block every later tick.
						running = false;
						GC.Collect();
					}
				};
			}

			// Device switching touches the UI and must run on the main thread; the timer fires on
			// a pool thread.
			app.BeginInvokeOnMainThread(actionSwitchDevice);
		}

		/// <summary>
        /// Starts memory testing
        /// </summary>
		public static void Start()
		{
		}
	}
}
