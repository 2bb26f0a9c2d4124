using System.Linq;
using IxreRia;
using IxreRia.BLManager.Entities;
using IxreRia.Utils;
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>User jobs of the main window and the message box, through the pages' DOM.</summary>
    [Collection("App")]
    public class AppTests
    {
        readonly AppFixture app;
        public AppTests(AppFixture app) { this.app = app; }

        static string[] Items(string panel, string type) =>
            Find(MainPage, type, panel).GetElementsByTagName("p").Select(p => p.TextContent).ToArray();

        static DomElement Item(string panel, string type, string text) =>
            Find(MainPage, type, panel).GetElementsByTagName("p").OfType<DomElement>().First(p => p.TextContent == text);

        /// <summary>Start-up binds the pages, starts the core, lists every connected device and
        /// selects a device and one of its profiles.</summary>
        [Fact]
        public void ListsConnectedDevicesAndSelectsAProfile()
        {
            app.OnMain(() =>
            {
                Assert.Equal(new[] { "D3 Headset", "D3 Mouse", "FREE Controller", "WoW Gold Mouse" }, Items("devices", "DevicesPanel").OrderBy(s => s).ToArray());
                var selected = Find(MainPage, "DevicesPanel", "devices").GetElementsByTagName("div").OfType<DomElement>().Single(d => d.ClassName == "selected-device");
                Assert.Equal(EventController.Instance.Device.Name, selected.TextContent);
                Assert.Contains(EventController.Instance.Profile.Name, Items("profiles", "ProfilesPanel"));
            });
        }

        /// <summary>A message box shows its text with the buttons asked for; clicking ok answers it.</summary>
        [Fact]
        public void MessageBoxIsAnsweredByClickingOk()
        {
            string text = null, okDisplay = null, yesDisplay = null;
            var result = app.OnMain(() =>
            {
                var page = Page(GlobalUIController.Instance.Modal.Window, "dialogWebView");
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    text = Find(page, "Label", "textLabel").TextContent;
                    okDisplay = Find(page, "Button", "ok").Style.GetPropertyValue("display");
                    yesDisplay = Find(page, "Button", "yes").Style.GetPropertyValue("display");
                    Click(Find(page, "Button", "ok"));
                });
                return GlobalUIController.Instance.ShowMessageBox("Engine", "Save the profile", WPFMessageBoxButtons.OkCancel, WPFMessageBoxImage.Question);
            });
            Assert.Equal(WPFMessageBoxResult.OK, result);
            Assert.Equal("Save the profile", text);
            Assert.NotEqual("none", okDisplay);
            Assert.Equal("none", yesDisplay);
        }

        /// <summary>New profile, renamed on the properties tab and saved: it is stored for the
        /// device, listed and selected.</summary>
        [Fact]
        public void NewProfileIsRenamedAndSaved()
        {
            app.OnMain(() =>
            {
                NewProfile();
                Assert.StartsWith("New Profile", EventController.Instance.Profile.Name);
                Input(Find(MainPage, "TextBox", "profileName"), "Raid night");
                Click(Find(MainPage, "Button", "save"));
            });
            app.OnMain(() =>
            {
                Assert.Contains(MasterProfile.GetMasterProfilesForConnectedDevices(), p => p.Name == "Raid night");
                Assert.Equal("selected-profile", ((DomElement)Item("profiles", "ProfilesPanel", "Raid night").ParentNode.ParentNode).ClassName);
                Assert.Equal("Raid night", EventController.Instance.Profile.Name);
            });
        }

        /// <summary>Cancel after an edit asks whether to reset the profile; the question is shown as
        /// written, question mark and all.</summary>
        [Fact]
        public void CancelAsksToResetTheProfileInPlainText()
        {
            string text = null, name = null;
            app.OnMain(() =>
            {
                NewProfile();
                Input(Find(MainPage, "TextBox", "profileName"), "Raid night 2.0");
                var page = Page(GlobalUIController.Instance.Modal.Window, "dialogWebView");
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    text = Find(page, "Label", "textLabel").TextContent;
                    name = EventController.Instance.Profile.Name;
                    Click(Find(page, "Button", "yes"));
                });
                Click(Find(MainPage, "Button", "cancel"));
            });
            Assert.Equal(new Localization.LString("aab082fb-130f-414d-9bac-2803f7aa2376", "Reset Changes for Profile '").Translated + name + "'?", text);
        }

        /// <summary>Clicking a device selects it and shows the tabs of its kind: a headset gets its
        /// settings tab and no mappings.</summary>
        [Fact]
        public void ClickingADeviceShowsItsTabs()
        {
            app.OnMain(() =>
            {
                Click(Item("devices", "DevicesPanel", "D3 Headset"));
                Assert.Equal("D3 Headset", EventController.Instance.Device.Name);
                Assert.NotEqual("none", Find(MainPage, "Button", "d3HSettings").Style.GetPropertyValue("display"));
                Assert.Equal("none", Find(MainPage, "Button", "mappings").Style.GetPropertyValue("display"));
            });
        }

        /// <summary>Settings from the tray menu: a language picked from its list and start at login,
        /// confirmed with ok, are saved and the app becomes a login item.</summary>
        [Fact]
        public void SettingsFromTheTrayMenuAreSaved()
        {
            var page = Page(GlobalUIController.Instance.Settings.Window, "settingsWebView");
            app.OnMain(() =>
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    var language = Find(page, "DropDownButtonCMB", "language");
                    Click(Find(language, "Button", "dropButton"));
                    Click(Find(language, "ComboBoxDropDownList", "list").GetElementsByTagName("a").OfType<DomElement>().First(a => a.TextContent == "German"));
                    Click(Find(page, "Checkbox", "startOnLaunch"));
                    Click(Find(page, "Button", "ok"));
                });
                ChooseTrayItem(new Localization.LString("3397e55d-bdec-4370-94f1-12a5b0170bb9", "Settings").Translated);
            });
            Assert.Equal("de", UserSettings.Language);
            string items = System.IO.Path.Combine(app.Home, ".config", "login-items");
            app.WaitFor(() => System.IO.File.Exists(items) && System.IO.File.ReadAllLines(items).Contains("RenmeRia"));
        }
    }
}
