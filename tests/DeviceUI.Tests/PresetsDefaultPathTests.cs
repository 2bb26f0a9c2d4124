using System;
using System.Linq;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The FREE controller's presets, Default then Save in the macro editor, and a
    /// launched application's path with a space, through the main page's DOM.</summary>
    [Collection("App")]
    public class PresetsDefaultPathTests
    {
        readonly AppFixture app;
        public PresetsDefaultPathTests(AppFixture app) { this.app = app; }

        static Mapping MappingOf(Mappings layer, int hid) => layer.First(m => m.HID.Contains(hid));
        static Mappings Stored => new MasterProfile(EventController.Instance.Profile.ID, EventController.Instance.Device.ID).Profile.Layers[0];

        /// <summary>The D3 mouse with a new profile, its button 3 set to the editor type chosen.</summary>
        static void NewD3ProfileWithButton3As(string type)
        {
            SelectDevice("D3 Mouse");
            NewProfile();
            PressListButton("Mouse Button 3");
            ChooseEditor(type);
        }

        /// <summary>Each preset chosen maps every button it names, the keys among them too.</summary>
        [Fact]
        public void EveryPresetMapsEveryButtonItNames()
        {
            var named = new[]
            {
                "Button1=q Button2=e Button3=r LJ_Up=w LJ_Right=d LJ_Down=s LJ_Left=a",
                "LeftTrigger=p RightTrigger=; Button1=i Button2=o Button3=l Button4=k",
                "Button1=z Button2=x Button3=c RJ_Up=m RJ_Right=e RJ_Down=p RJ_Left=q",
                "Button1=c Button2=a Button4=z RJ_Up=Home RJ_Right=PageDown RJ_Down=End RJ_Left=Delete",
            };
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Click(Find(MainPage, "Button", "mappings"));
                var presets = Find(MainPage, "ComboBox", "cbPresets");
                for (int i = 0; i < named.Length; i++)
                {
                    Click(Find(presets, "Button", "cbButton"));
                    Click(presets.GetElementsByTagName("a").OfType<DomElement>().ElementAt(i));
                    var profile = EventController.Instance.Profile.Profile;
                    var mapped = profile.Layers[0].Select(m => profile.Device.DevicePicture.Hotspots[m.HotspotID].Name + "=" + m.Action.Name);
                    Assert.Empty(named[i].Split(' ').Select(b => b.Replace('_', ' ')).Except(mapped));
                }
                EventController.Instance.CancelEdited();
            });
        }

        /// <summary>Default then Save stores the default action and gives it to the device; Default,
        /// an edit and Save store the edited copy and leave the default as it was.</summary>
        [Fact]
        public void DefaultThenSaveStoresTheDefaultAction()
        {
            uint mouse = DriverId("PID_1362");
            app.OnMain(() =>
            {
                NewD3ProfileWithButton3As("Text");
                TypeText("first");
                Click(Find(MainPage, "Button", "save"));
                var buttons = Find(Editor, "MappingsButtons", "buttons");
                var defaultAction = MappingOf(EventController.Instance.Profile.Profile.Layers[0], 3).DefaultAction;
                int defaultEditor = defaultAction.ActionLists.GetEditorIndex();

                PressListButton("Mouse Button 3");
                Click(Find(buttons, "Button", "buttonEditorDefault"));
                ChooseEditor("Text");
                TypeText("second");
                Click(Find(MainPage, "Button", "save"));
                Assert.Equal("second", ((ClipboardAction)MappingOf(Stored, 3).Action.ActionLists.press[0]).Command);
                Assert.Equal(defaultEditor, MappingOf(Stored, 3).DefaultAction.ActionLists.GetEditorIndex());

                PressListButton("Mouse Button 3");
                Click(Find(buttons, "Button", "buttonEditorDefault"));
                Click(Find(MainPage, "Button", "save"));
                Assert.Equal(defaultAction.ID, MappingOf(Stored, 3).Action.ID);
                Assert.Equal(defaultAction.Name, MappingOf(Stored, 3).Action.Name);
            });
            // The device's button 3 sends itself again, as its default action does.
            app.WaitFor(() => Get(mouse, "entry.kind", SimEntryKey(0, 9, 3, true)) == 2 && Get(mouse, "entry.b", SimEntryKey(0, 9, 3, true)) == 3);
        }

        /// <summary>An application with a space in its path, chosen with Browse and saved, shows as
        /// stored when its mapping is opened again.</summary>
        [Fact]
        public void ReopenedApplicationShowsTheStoredPath()
        {
            Environment.SetEnvironmentVariable("MONOMAC_OPEN_PANEL", "/Applications/Raid Helper.app");
            try
            {
                app.OnMain(() =>
                {
                    NewD3ProfileWithButton3As("Launch application");
                    Click(Find(Editor, "Button", "browse"));
                });
                app.OnMain(() =>
                {
                    Click(Find(MainPage, "Button", "save"));
                    string stored = ((ExternalAction)MappingOf(Stored, 3).Action.ActionLists.press[0]).Command;
                    Assert.Equal("\"/Applications/Raid Helper.app\"", stored);
                    PressListButton("Mouse Button 2");
                    PressListButton("Mouse Button 3");
                    Assert.Equal(stored, Find(Editor, "TextBox", "applicationText").GetAttribute("value"));
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONOMAC_OPEN_PANEL", null);
            }
        }
    }
}
