using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DriverCommunication;
using IxreRia.Utils;
using MonoMac.AppKit;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The update check against a served version file, a launch-application action
    /// started from a device button, and the settings dialog keeping the skin in use.</summary>
    [Collection("App")]
    public class UpdateLaunchSkinTests
    {
        readonly AppFixture app;
        public UpdateLaunchSkinTests(AppFixture app) { this.app = app; }

        /// <summary>The text of the message box the step opens, answered with the named button.</summary>
        string MessageOf(Action step, string answer)
        {
            string text = null;
            app.OnMain(() =>
            {
                var page = Page(GlobalUIController.Instance.Modal.Window, "dialogWebView");
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    text = Find(page, "Label", "textLabel").TextContent;
                    Click(Find(Find(page, "WindowContentsPanel", "insideModalBorder"), "Button", answer));
                });
                step();
            });
            return text;
        }

        /// <summary>The version file is served on 127.0.0.1 (a thread of its own answers each
        /// request, one a connection); a newer version is offered, the same one reported as none.</summary>
        [Fact]
        public void UpdateCheckOffersANewerServedVersionAndReportsNoneForTheSame()
        {
            var current = typeof(UpdateController).Assembly.GetName().Version;
            Assert.NotEqual(new Version(0, 0, 0, 0), current);
            string served = null;
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = server.AcceptTcpClient())
                        {
                            var reader = new StreamReader(client.GetStream());
                            string body = reader.ReadLine().Split(' ', '?')[1] == "/SSEngineUpdates/mac_version.txt" ? served : "";
                            while (reader.ReadLine() != "") { }
                            byte[] b = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            client.GetStream().Write(b, 0, b.Length);
                        }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            string address = UpdateController.UpdateServer;
            try
            {
                UpdateController.UpdateServer = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
                served = new Version(current.Major, current.Minor, current.Build, current.Revision + 1).ToString();
                Assert.Contains("new version", MessageOf(() => UpdateController.Instance.ForceVersionCheck(true), "cancel"));
                served = current.ToString();
                Assert.Equal("You are running the latest version", MessageOf(() => UpdateController.Instance.ForceVersionCheck(true), "close"));
            }
            finally
            {
                UpdateController.UpdateServer = address;
                server.Stop();
            }
        }

        /// <summary>A mouse button given a launch-application action on the mappings page and saved:
        /// pressing it on the device stand-in runs the script (through open).</summary>
        [Fact]
        public void LaunchApplicationActionRunsItsScriptWhenItsButtonIsPressed()
        {
            string script = Path.Combine(app.Home, "launched.sh"), mark = Path.Combine(app.Home, "launched");
            File.WriteAllText(script, "#!/bin/sh\necho ran > '" + mark + "'\n");
            app.OnMain(() =>
            {
                Click(Find(MainPage, "DevicesPanel", "devices").GetElementsByTagName("p").OfType<DomElement>().First(p => p.TextContent == "WoW Gold Mouse"));
            });
            // The profile is clicked too: after a switch from another device the mouse's button
            // list still holds the mappings of an earlier load of the profile.
            app.OnMain(() => Click(Find(MainPage, "ProfilesPanel", "profiles").GetElementsByTagName("p").OfType<DomElement>().First(p => p.TextContent == EventController.Instance.Profile.Name)));
            app.OnMain(() =>
            {
                var profile = EventController.Instance.Profile.Profile;
                string hotspot = profile.Device.DevicePicture.Hotspots[profile.Layers[0].First(m => m.HID.Contains(2)).HotspotID].Name;
                var item = Find(MainPage, "FreeButtons", "freeButtons").GetElementsByTagName("li").OfType<DomElement>().First(li => li.GetElementsByTagName("label")[0].TextContent == hotspot);
                Click(item.GetElementsByTagName("input")[0]);
                var type = Find(MainPage, "DropDownButtonCMB", "editorType");
                Click(Find(type, "Button", "dropButton"));
                Click(Find(type, "ComboBoxDropDownList", "list").GetElementsByTagName("a").OfType<DomElement>().First(a => a.TextContent == "Launch application"));
                Input(Find(MainPage, "TextBox", "applicationText"), script);
                Click(Find(MainPage, "Button", "save"));
            });
            uint mouse = DriverId("PID_1311");
            SimKey(mouse, 9, 2, true, 0);
            SimKey(mouse, 9, 2, false, 0);
            app.WaitFor(() => File.Exists(mark));
        }

        /// <summary>A launch-application action whose text is a shell command line (no file open can
        /// start), on a new profile of the D3 mouse: pressing its button runs the command.</summary>
        [Fact]
        public void ShellCommandLineActionRunsWhenItsButtonIsPressed()
        {
            string mark = Path.Combine(app.Home, "commandline-ran");
            app.OnMain(() =>
            {
                SelectDevice("D3 Mouse");
                NewProfile();
                PressListButton("Mouse Button 3");
                ChooseEditor("Launch application");
                Input(Find(MainPage, "TextBox", "applicationText"), "echo ran > " + mark);
                Click(Find(MainPage, "Button", "save"));
            });
            uint mouse = DriverId("PID_1362");
            SimKey(mouse, 9, 3, true, 0);
            SimKey(mouse, 9, 3, false, 0);
            app.WaitFor(() => File.Exists(mark));
        }

        /// <summary>The settings dialog (the tray item Settings) confirmed untouched: the skin in use stays.</summary>
        [Fact]
        public void SettingsConfirmedUntouchedKeepTheSkinInUse()
        {
            string skin = SkinsController.CurrentSkin;
            var page = Page(GlobalUIController.Instance.Settings.Window, "settingsWebView");
            app.OnMain(() =>
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => Click(Find(page, "Button", "ok")));
                ChooseTrayItem(new Localization.LString("3397e55d-bdec-4370-94f1-12a5b0170bb9", "Settings").Translated);
            });
            Assert.Equal(skin, SkinsController.CurrentSkin);
            Assert.Equal(skin, UserSettings.LastSelectedSkin);
        }
    }
}
