using System;
using System.Linq;
using IxreRia.BLManager.Entities;
using Localization;
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The main window's right-click menu and the open panel behind Browse.</summary>
    [Collection("App")]
    public class MenusAndPanelsTests
    {
        readonly AppFixture app;
        public MenusAndPanelsTests(AppFixture app) { this.app = app; }

        /// <summary>A right-click on a profile that is not in use shows its menu; Rename, with a
        /// new name typed and ok clicked, renames and stores it.</summary>
        [Fact]
        public void RightClickOnAProfileRenamesIt()
        {
            app.OnMain(() =>
            {
                var profile = Find(MainPage, "ProfilesPanel", "profiles").GetElementsByTagName("p").OfType<DomElement>().First(p => p.TextContent != EventController.Instance.Profile.Name);
                var dialog = Page(GlobalUIController.Instance.Modal.Window, "dialogWebView");
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    Find(dialog, "TextBox", "inputTextBox").SetAttribute("value", "Boss fight");
                    Click(Find(dialog, "Button", "ok"));
                });
                var e = MainPage.CreateEvent("MouseEvents");
                e.InitEvent("contextmenu", true, true);
                profile.DispatchEvent(e);
                Choose(NSMenu.ContextMenu, new LString("038884b0-04dd-4e3a-a6cf-0168149ed82b", "Rename").Translated);
            });
            app.OnMain(() => Assert.Contains(MasterProfile.GetMasterProfilesForConnectedDevices(), p => p.Name == "Boss fight"));
        }

        /// <summary>Browse on a new row of the properties tab puts in the application the open
        /// panel answers with.</summary>
        [Fact]
        public void BrowseOnThePropertiesTabAddsTheChosenApplication()
        {
            Environment.SetEnvironmentVariable("MONOMAC_OPEN_PANEL", "/Applications/Raid Helper.app");
            try
            {
                app.OnMain(() =>
                {
                    Click(Find(MainPage, "Button", "properties"));
                    Click(Find(Find(MainPage, "ButtonWithLabel", "addApplication"), "Label", "text"));
                    Click(Find(MainPage, "ApplicationList", "applicationList").GetElementsByTagName("button").OfType<DomElement>().Last(b => b.ClassName == "appButton"));
                });
                Assert.Contains("Raid Helper.app", app.OnMain(() => EventController.Instance.AppList));
                app.OnMain(() => Click(Find(MainPage, "Button", "cancel")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONOMAC_OPEN_PANEL", null);
            }
        }
    }
}
