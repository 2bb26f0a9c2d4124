using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The wireless mouse's battery indicator across list rebuilds, and the profile that
    /// follows the application in front.</summary>
    [Collection("App")]
    public class BatteryAndFrontAppTests
    {
        readonly AppFixture app;
        public BatteryAndFrontAppTests(AppFixture app) { this.app = app; }

        static string[] Indicators() => Find(MainPage, "DevicesPanel", "devices").GetElementsByTagName("div").OfType<DomElement>()
            .Select(d => d.ClassName).Where(c => c.StartsWith("battery-indicator")).ToArray();

        /// <summary>The battery state shown stays shown after a click on the mouse rebuilds the device list.</summary>
        [Fact]
        public void BatteryStateStaysShownWhenTheDeviceListIsRebuilt()
        {
            uint mouse = SimConnect("USB\\VID_1038&PID_1332&MI_00", true);
            try
            {
                app.WaitFor(() => app.OnMain(() => Indicators().Length == 1));
                SimSet(mouse, "charging", 0, 2);
                SimSet(mouse, "battery", 0, 8);
                app.WaitFor(() => app.OnMain(() => Indicators().Contains("battery-indicator cbattery-100")));
                app.OnMain(() => SelectDevice("WoW Wireless Mouse"));
                Assert.Equal(new[] { "battery-indicator cbattery-100" }, app.OnMain(() => Indicators()));
            }
            finally
            {
                SimConnect("USB\\VID_1038&PID_1332&MI_00", false);
                app.WaitFor(() => app.OnMain(() => Indicators().Length == 0));
            }
        }

        /// <summary>The host says which application came to the front, as the workspace does.</summary>
        static void ComesToFront(string executable) =>
            NSWorkspace.SharedWorkspace.NotificationCenter.PostNotificationName("NSWorkspaceDidActivateApplicationNotification", null,
                NSDictionary.FromObjectsAndKeys(new object[] { new NSRunningApplication(NSUrl.FromFilename(executable)) }, new object[] { "NSWorkspaceApplicationKey" }));

        /// <summary>An application listed on a profile's properties tab comes to the front: that
        /// profile becomes active; another application: the profile in use before comes back.</summary>
        [Fact]
        public void FrontApplicationSwitchesToItsProfileAndBack()
        {
            string before = null, listed = null;
            app.OnMain(() =>
            {
                SelectDevice("D3 Mouse");
                before = EventController.Instance.Profile.Name;
                NewProfile();
                listed = EventController.Instance.Profile.Name;
                Click(Find(MainPage, "Button", "properties"));
                Click(Find(Find(MainPage, "ButtonWithLabel", "addApplication"), "Label", "text"));
                Input(Find(MainPage, "ApplicationList", "applicationList").GetElementsByTagName("input").OfType<DomElement>().Last(), "Raid Helper.app");
                Click(Find(MainPage, "Button", "save"));
                Click(Find(MainPage, "ProfilesPanel", "profiles").GetElementsByTagName("p").OfType<DomElement>().First(p => p.TextContent == before));
            });
            ComesToFront("/Applications/Raid Helper.app/Contents/MacOS/Raid Helper");
            app.WaitFor(() => app.OnMain(() => EventController.Instance.Profile.Name == listed));
            ComesToFront("/usr/bin/gedit");
            app.WaitFor(() => app.OnMain(() => EventController.Instance.Profile.Name == before));
        }
    }
}
