using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using D3MousePlugin;
using DriverCommunication;
using ISSPlugin;
using Xunit;
using static Device.Tests.Sim;

namespace Device.Tests
{
	/// <summary>
	/// Driver (001) and plugins (002, 005, 016) over the device stand-in, with its default
	/// devices: D3 mouse PID_1362, WoW Gold mouse PID_1311, FREE controller PID_1412.
	/// </summary>
	[Collection("Device driver")]
	public class DriverTests
	{
		static ISSDriverWrapper Driver()
		{
			Assert.True(BusDriverWrapper.InitializeBusDriver());
			return BusDriverWrapper.BusDriverInstance;
		}

		[Fact]
		public void DriverListsTheDevicesAndDropsARepeatedConnect()
		{
			ISSDriverWrapper driver = Driver();
			foreach (string pid in new[] { "PID_1362", "PID_1311", "PID_1412" })
				Id(pid);

			const string hwid = @"USB\VID_1038&PID_7777&MI_00";
			var seen = new BlockingCollection<bool>();
			ConnectEventHandler handler = (id, isConnect, nr) => { if (driver.GetHardwareID((uint)id) == hwid) seen.Add(isConnect); };
			driver.Connect += handler;
			try
			{
				SimConnect(hwid, true);
				bool e;
				Assert.True(seen.TryTake(out e, 5000) && e);
				Assert.Equal(hwid, driver.GetHardwareID(Id("PID_7777")));

				SimConnect(hwid, true);
				System.Threading.Thread.Sleep(300);
				SimConnect(hwid, false);
				Assert.True(seen.TryTake(out e, 5000));
				Assert.False(e);
				Assert.Throws<Exception>(() => Id("PID_7777"));
			}
			finally
			{
				driver.Connect -= handler;
			}
		}

		[Fact]
		public void D3MouseDetectorPushesItsSettingsToTheMouse()
		{
			ISSDriverWrapper driver = Driver();
			var plugin = new D3Plugin { DriverInstance = driver, DeviceID = "VID_1038&PID_1362" };
			// Polling index 1 is driver code 3 (250 Hz).
			var settings = new D3MousePluginSettings(800, 1600, 1, 5, 3);

			plugin.GetDetector().Initialize(new Dictionary<object, int>(), null, null, settings, false);

			uint mouse = Id("PID_1362");
			Assert.Equal(800, Get(mouse, "resolution", 1));
			Assert.Equal(1600, Get(mouse, "resolution", 2));
			Assert.Equal(5, Get(mouse, "led", 2));
			Assert.Equal(3, Get(mouse, "pulsation", 1));
			Assert.Equal(3, Get(mouse, "polling", 0));
			long untouched;
			Assert.False(SimGet(Id("PID_1311"), "resolution", 1, out untouched));
		}

		[Fact]
		public void WoWGoldMeasuresItsMouseAndD3MovesAndKeysReachThePlugin()
		{
			ISSDriverWrapper driver = Driver();
			var wow = new WoWGoldPlugin.Plugin { DriverInstance = driver, DeviceID = "VID_1038&PID_1311" };
			wow.GetDetector().Initialize(new Dictionary<object, int>(), null, null, new WoWGoldPlugin.MousePluginSettings(4, 2, 1200, 1), true);
			uint wowMouse = Id("PID_1311");
			Assert.Equal(1, Get(wowMouse, "mesure", 0));
			Assert.Equal(1200, Get(wowMouse, "resolution", 1));
			Assert.Equal(1, Get(wowMouse, "listen", 0));

			uint mouse = Id("PID_1362");
			var moves = new BlockingCollection<int[]>();
			DriverWrapper wrapper = new D3Plugin { DriverInstance = driver, DeviceID = "VID_1038&PID_1362" }.GetDriverWrapper();
			wrapper.MeasureMouseMovement += (id, x, y, w) => moves.Add(new[] { (int)id, x, y, w });
			wrapper.MeasureKey += (id, page, usage, press, time) => moves.Add(new[] { (int)id, (int)page, (int)usage, press ? 1 : 0, (int)time });
			driver.SetMesureMode(mouse, true);
			try
			{
				SimMouse(wowMouse, 9, 9, 9);
				SimMouse(mouse, 5, -3, 1);
				int[] move;
				Assert.True(moves.TryTake(out move, 5000));
				Assert.Equal(new[] { (int)mouse, 5, -3, 1 }, move);
				SimKey(mouse, 9, 3, true, 40);
				Assert.True(moves.TryTake(out move, 5000));
				Assert.Equal(new[] { (int)mouse, 9, 3, 1, 40 }, move);
			}
			finally
			{
				driver.SetMesureMode(mouse, false);
			}
		}

		[Fact]
		public void WoWGoldPluginStartsBesideADeviceWithoutAPid()
		{
			ISSDriverWrapper driver = Driver();
			const string hwid = @"USB\VID_1038&MI_00";
			SimConnect(hwid, true);
			try
			{
				var wow = new WoWGoldPlugin.Plugin { DriverInstance = driver, DeviceID = "VID_1038&PID_1311" };
				wow.GetDetector().Initialize(new Dictionary<object, int>(), null, null, new WoWGoldPlugin.MousePluginSettings(4, 2, 1600, 1), true);
				Assert.Equal(1600, Get(Id("PID_1311"), "resolution", 1));
			}
			finally
			{
				SimConnect(hwid, false);
			}
		}

		[Fact]
		public void EngineLoadsEachPluginDllOnItsOwn()
		{
			string dir = System.IO.Path.GetDirectoryName(typeof(DriverTests).Assembly.Location);
			var engine = new IxreRia.Utils.PluginEngine();
			foreach (var dll in new[] { "D3MousePlugin", "D3HeadsetPlugin", "WoWGoldPlugin" })
			{
				ISSPlugin.ISSPlugin plugin = engine.LoadPlugin(System.IO.Path.Combine(dir, dll + ".dll"));
				Assert.Equal(dll, plugin.GetType().Assembly.GetName().Name);
				Assert.Equal("00013440-10A3-11DF-9845-429656D89593", plugin.GetDriverID());
			}
		}

		[Fact]
		public void EngineSkipsAPluginDllWhoseDependencyIsMissing()
		{
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(dir);
			string dep = System.IO.Path.Combine(dir, "PluginBase.dll"), dll = System.IO.Path.Combine(dir, "BrokenPlugin.dll");
			var compiler = new Microsoft.CSharp.CSharpCodeProvider();
			compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new string[0], dep), "public class Base {}");
			compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new[] { dep }, dll), "public class Plugin : Base {}");
			System.IO.File.Delete(dep);

			Assert.Null(new IxreRia.Utils.PluginEngine().LoadPlugin(dll));
		}

		[Fact]
		public void PluginSettingsSurviveSerializeAndPlainBytesStillDeserialize()
		{
			var plugin = new D3HeadsetPlugin.SSD3HeadsetPlugin();
			var mixer = new Dictionary<int, int> { { 0, 10 }, { 4, 90 } };
			byte[] data = plugin.Serialize(new D3HeadsetPlugin.D3.D3HeadsetSettings(mixer, 7, 1, 40, 3, 2, true));

			var back = (D3HeadsetPlugin.D3.D3HeadsetSettings)plugin.Deserialize(data);
			Assert.Equal(mixer, back.Mixer);
			Assert.Equal(new[] { 7, 1, 40, 3, 2 }, new[] { back.Preamp, back.Preset, back.Mic, back.Intensity, back.Pulsation });

			var plain = new System.IO.MemoryStream();
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(plain, new D3MousePluginSettings(1, 2, 3, 4, 5));
			var mouse = (D3MousePluginSettings)new D3Plugin().Deserialize(plain.ToArray());
			Assert.Equal(2u, mouse.CpiLed2Off);
		}
	}
}
