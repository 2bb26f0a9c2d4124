using System;
using System.Linq;
using System.Runtime.InteropServices;
using DriverCommunication;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The FREE controller's tabs, presets and KM mode, and the wireless mouse, through the
    /// main page's DOM and the device stand-in's test hooks.</summary>
    [Collection("App")]
    public class FreeAndWirelessTests
    {
        readonly AppFixture app;
        public FreeAndWirelessTests(AppFixture app) { this.app = app; }

        static string[] Devices() =>
            Find(MainPage, "DevicesPanel", "devices").GetElementsByTagName("p").Select(p => p.TextContent).ToArray();

        static bool Shown(DomElement e) => e.Style.GetPropertyValue("display") != "none";

        /// <summary>The mapping list's items: hotspot name, then the action it runs.</summary>
        static string[] Buttons() => Find(MainPage, "FreeButtons", "freeButtons").GetElementsByTagName("li").OfType<DomElement>()
            .Select(li => li.GetElementsByTagName("label")[0].TextContent + "=" + ((DomElement)li.GetElementsByTagName("input")[0]).GetAttribute("value")).ToArray();

        /// <summary>The FREE controller shows its tabs with the stored settings; a dead zone raised
        /// one step and saved is stored and reaches the device.</summary>
        [Fact]
        public void FreeControllerSettingsShowStoredValuesAndSaveTheDeadZone()
        {
            int deadZone = 0;
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Assert.True(Shown(Find(MainPage, "Button", "mappings")));
                Click(Find(MainPage, "Button", "freeControllerSettings"));
                var stored = (FREESettings)EventController.Instance.Profile.Profile.Settings;
                var right = Find(MainPage, "JoystickSettings", "rightJoystickSettings");
                var dz = Find(right, "ScrollComponent", "deadZone");
                Assert.Equal(Math.Round(stored.RightDeadZone / 1.4).ToString(), Find(dz, "ScrollBar", "scrollbar").GetAttribute("value"));
                Assert.Equal(stored.RightSpeedMin.ToString(), Find(right, "HiddenInput", "slider1Pos").GetAttribute("value"));
                Assert.Equal(stored.RightSpeedMax.ToString(), Find(right, "HiddenInput", "slider2Pos").GetAttribute("value"));
                Assert.Equal(new[] { "Off", "Low", "Medium", "High" }[stored.RightAccelerationMode - 1],
                    Find(Find(right, "DropDownButtonCMB", "acceleration"), "Button", "dropButton").TextContent);
                int before = (int)stored.RightDeadZone;
                Click(Find(dz, "Button", "sliderUp"));
                deadZone = (int)Math.Round(int.Parse(Find(dz, "ScrollBar", "scrollbar").GetAttribute("value")) * 1.4);
                Assert.NotEqual(before, deadZone);
                Click(Find(MainPage, "Button", "save"));
            });
            app.WaitFor(() => Get(DriverId("PID_1412"), "deadzone", 1) == deadZone);
            app.OnMain(() =>
            {
                var profile = EventController.Instance.Profile;
                Assert.Equal(deadZone, (int)((FREESettings)new MasterProfile(profile.ID, EventController.Instance.Device.ID).Profile.Settings).RightDeadZone);
            });
        }

        /// <summary>The left stick's tab lists its directions; each stick type picked shows its
        /// picture.</summary>
        [Fact]
        public void JoystickTabListsTheStickDirections()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Click(Find(MainPage, "Button", "mappings"));
                Click(Find(Find(MainPage, "FreeTabs", "freeTabs"), "FreeTabsItem", "Item1"));
                var stick = Find(MainPage, "FreeJoystick", "freeLJoystick");
                var types = Find(stick, "ComboBox", "cbFreeJoystickType");
                foreach (var type in types.GetElementsByTagName("a").OfType<DomElement>().ToArray())
                {
                    Click(Find(types, "Button", "cbButton"));
                    Click(type);
                }
                Assert.Equal(new[] { "LJ Down", "LJ Left", "LJ Right", "LJ Up" },
                    Find(stick, "JoystickButtonsList", "joy4Direction").GetElementsByTagName("label").Select(l => l.TextContent));
                Assert.Equal(8, Find(stick, "JoystickButtonsList", "joy8Direction").GetElementsByTagName("label").Count);
            });
        }

        /// <summary>The presets list holds the presets; the one chosen remaps the profile.</summary>
        [Fact]
        public void ChosenPresetRemapsTheProfile()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Click(Find(MainPage, "Button", "mappings"));
                var presets = Find(MainPage, "ComboBox", "cbPresets");
                var items = presets.GetElementsByTagName("a").OfType<DomElement>().ToArray();
                Assert.Equal(FREEPresets.GetPresets().Values, items.Select(a => a.TextContent));
                Click(Find(presets, "Button", "cbButton"));
                Click(items.First(a => a.TextContent == "Racing"));
                Assert.Contains("LeftTrigger=LeftControl", Buttons());
                Click(Find(presets, "Button", "cbButton"));
                Click(items.First(a => a.TextContent == "First Person Shooters"));
                Assert.Contains("LeftTrigger=Mouse Button ...", Buttons());
                Click(Find(MainPage, "Button", "save"));
            });
        }

        /// <summary>The KM mode box is the FREE controller's: its toggle reaches the device; a mouse
        /// does not show it.</summary>
        [Fact]
        public void KmModeToggleReachesTheFreeController()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                var box = Find(MainPage, "KMModeContainer", "kmModeContainer");
                Assert.True(Shown(box));
                var settings = (FREESettings)EventController.Instance.Profile.Profile.Settings;
                bool was = settings.SSEMode;
                Click(Find(box, "Button", "kmModeToggleBtn"));
                Assert.Equal(was ? 0 : 1, Get(DriverId("PID_1412"), "joyenabled"));
                Click(Find(box, "Button", "kmModeToggleBtn"));
                Assert.Equal(was ? 1 : 0, Get(DriverId("PID_1412"), "joyenabled"));
                SelectDevice("D3 Mouse");
                Assert.False(Shown(box));
            });
        }

        /// <summary>A mouse chosen after the FREE controller lists its own buttons.</summary>
        [Fact]
        public void MouseAfterTheFreeControllerListsItsOwnButtons()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Assert.Contains(Buttons(), b => b.StartsWith("LeftTrigger="));
                SelectDevice("WoW Gold Mouse");
                Assert.Equal(new[] { "Mouse Button 1", "Mouse Button 2", "Mouse Button 3" }, Buttons().Select(b => b.Split('=')[0]).OrderBy(b => b));
            });
        }

        /// <summary>The wireless mouse plugged in is listed with the others; its CPI raised and saved
        /// reaches it, and its battery state shows in its indicator.</summary>
        [Fact]
        public void WirelessMouseIsListedTakesItsCpiAndShowsItsBattery()
        {
            uint mouse = SimConnect("USB\\VID_1038&PID_1332&MI_00", true);
            try
            {
                app.WaitFor(() => app.OnMain(() => Devices().Contains("WoW Wireless Mouse")));
                int cpi = 0;
                app.OnMain(() =>
                {
                    Assert.Equal(new[] { "D3 Headset", "D3 Mouse", "FREE Controller", "WoW Gold Mouse", "WoW Wireless Mouse" }, Devices().OrderBy(d => d));
                    SelectDevice("WoW Wireless Mouse");
                    Click(Find(MainPage, "Button", "wowGEWSettings"));
                    var cpi1 = Find(MainPage, "ScrollComponent", "cpi1");
                    Click(Find(cpi1, "Button", "sliderUp"));
                    cpi = int.Parse(Find(cpi1, "ScrollBar", "scrollbar").GetAttribute("value"));
                    Click(Find(MainPage, "Button", "save"));
                });
                app.WaitFor(() => Get(mouse, "resolution", 1) == cpi);
                SimSet(mouse, "charging", 0, 2);
                SimSet(mouse, "battery", 0, 4);
                app.WaitFor(() => app.OnMain(() => Find(MainPage, "DevicesPanel", "devices").GetElementsByTagName("div").OfType<DomElement>()
                    .Any(d => d.ClassName == "battery-indicator cbattery-75")));
            }
            finally
            {
                SimConnect("USB\\VID_1038&PID_1332&MI_00", false);
                app.WaitFor(() => app.OnMain(() => !Devices().Contains("WoW Wireless Mouse")));
            }
        }
    }
}
