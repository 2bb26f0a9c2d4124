using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DriverCommunication;
using IxreRia.Actions;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using MonoMac.AppKit;
using MonoMac.CoreGraphics;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>
    /// The actions list, the macro editor and recording on the device, through the main page's
    /// elements and the device stand-in's keys. Each test makes a new profile for the D3 mouse.
    /// </summary>
    [Collection("App")]
    public class ActionsEditorRecordingTests
    {
        const string Keyboard = "USB\\VID_1038&PID_1100&MI_00";

        readonly AppFixture app;
        public ActionsEditorRecordingTests(AppFixture app) { this.app = app; }

        static Mapping MappingOf(int hid) => EventController.Instance.Profile.Profile.Layers[0].First(m => m.HID.Contains(hid));
        static string Text(Mapping m) => ((ClipboardAction)m.Action.ActionLists.press[0]).Command;

        /// <summary>The D3 mouse with a new profile of its own, as the New Profile button makes it.</summary>
        static void NewD3Profile()
        {
            SelectDevice("D3 Mouse");
            NewProfile();
        }

        static DomElement ActionItem(Guid id) =>
            Find(MainPage, "ActionsPanel", "actions").GetElementsByTagName("div").OfType<DomElement>().First(d => d.GetAttribute("data-id") == id.ToString());

        /// <summary>Plugs the keyboard in or out and waits until the app has handled the new device
        /// list (a plug may reload it more than once: until half a second passes without a reload,
        /// then the core under the driver layer's one lock, the app on its main thread).</summary>
        void PlugKeyboard(bool connected)
        {
            int reloads = 0, seen = 0;
            IxreRia.ReloadDeviceListEventHandler onReload = () => Interlocked.Increment(ref reloads);
            BLManager.OnReloadDeviceListEvent += onReload;
            SimConnect(Keyboard, connected);
            app.WaitFor(() => reloads > 0);
            while (seen != reloads)
            {
                seen = reloads;
                Thread.Sleep(500);
            }
            BLManager.OnReloadDeviceListEvent -= onReload;
            new Utilities.MutexLock("test").ExecuteCodeUsingLock(() => { });
            app.OnMain(() => { });
        }

        [Fact]
        public void AnActionDraggedOntoAHotspotBecomesItsMappingsAction()
        {
            var window = GlobalUIController.Instance.Main.Window;
            Guid dragged = Guid.Empty;
            app.OnMain(() =>
            {
                NewD3Profile();
                dragged = MappingOf(1).Action.ID;
                CGEvent.PostMouseEvent(CGEvent.CGMouseButton.Left, CGEvent.CGEventType.LeftMouseDown, new PointF(window.Frame.X, window.Frame.Y));
                NSEvent.CurrentPressedMouseButtons = 1;
                Fire(ActionItem(dragged), "mousedown");
                // Over Mouse Button 3's hotspot, (90,10)-(120,40) on the picture.
                CGEvent.PostMouseEvent(CGEvent.CGMouseButton.Left, CGEvent.CGEventType.MouseMove, new PointF(window.Frame.X + 105, window.Frame.Y + window.ContentView.Frame.Height - 25));
            });
            try
            {
                app.WaitFor(() => app.OnMain(() => EventController.Instance.DragDrop.DragState == DragDropController.DragDropState.Dragging));
            }
            finally
            {
                NSEvent.CurrentPressedMouseButtons = 0;
            }
            app.OnMain(() =>
            {
                var hotspots = Find(Find(MainPage, "DeviceVisual", "deviceVisual"), "SVGPolygons", "svgPolygons");
                Fire(hotspots, "mousemove");
                Fire(hotspots, "mouseup");
                Assert.Equal(dragged, MappingOf(3).Action.ID);
            });
        }

        [Fact]
        public void TheActionsListFollowsADeviceChange()
        {
            app.OnMain(() =>
            {
                SelectDevice("D3 Mouse");
                SelectDevice("D3 Headset");
                // Keyboard keys, mouse buttons, macros, then the user's own actions of the headset's profile.
                Profile profile = EventController.Instance.Profile.Profile;
                var actions = profile.GetSingleKeyKeyboardActions().Concat(profile.GetSingleKeyMouseActions())
                    .Concat(profile.GetMacroActions()).Concat(profile.GetCustomActions()).Select(a => a.ID.ToString());
                Assert.Equal(actions, Find(MainPage, "ActionsPanel", "actions").GetElementsByTagName("div").OfType<DomElement>().Select(d => d.GetAttribute("data-id")));
            });
        }

        [Fact]
        public void TextForASecondMappingIsStoredForItAndTheDefaultActionStays()
        {
            app.OnMain(() =>
            {
                NewD3Profile();
                PressListButton("Mouse Button 2");
                ChooseEditor("Text");
                TypeText("first");
                Click(Find(MainPage, "Button", "save"));

                PressListButton("Mouse Button 3");
                ChooseEditor("Text");
                Assert.Equal("", Text(MappingOf(3)));
                TypeText("second");
                Click(Find(MainPage, "Button", "save"));
                var stored = new MasterProfile(EventController.Instance.Profile.ID, EventController.Instance.Device.ID).Profile.Layers[0];
                Assert.Equal("first", Text(stored.First(m => m.HID.Contains(2))));
                Assert.Equal("second", Text(stored.First(m => m.HID.Contains(3))));

                // Default, Disabled, Default: the mapping gets the default action back, unchanged.
                PressListButton("Mouse Button 3");
                var defaultAction = MappingOf(3).DefaultAction;
                int defaultEditor = defaultAction.ActionLists.GetEditorIndex();
                var buttons = Find(Editor, "MappingsButtons", "buttons");
                Click(Find(buttons, "Button", "buttonEditorDefault"));
                ChooseEditor("Disabled");
                Click(Find(buttons, "Button", "buttonEditorDefault"));
                Assert.Equal(defaultEditor, defaultAction.ActionLists.GetEditorIndex());
                Assert.Equal(defaultEditor, MappingOf(3).Action.ActionLists.GetEditorIndex());
                EventController.Instance.CancelEdited();
            });
        }

        [Fact]
        public void RecordingOnTheKeyboardWithAMouseSelectedStoresTheMacro()
        {
            app.OnMain(() => SelectDevice("D3 Mouse"));
            int actions = 0, keys = 0;
            BusDriverWrapper.ActionEventEventHandler onAction = code => Interlocked.Increment(ref actions);
            ISSPlugin.MesureKeyEventHandler onKey = (i, p, u, press, t) => Interlocked.Increment(ref keys);
            PlugKeyboard(true);
            BusDriverWrapper.BusDriverInstance.OnExternalAction += onAction;
            BusDriverWrapper.BusDriverInstance.MesureKey += onKey;
            try
            {
                uint kb = DriverId("PID_1100");
                Guid before = BLManager.HotKeys.Single(h => h.Position == 1 && h.Layer == 0).MacroGUID;
                app.WaitFor(() => Get(kb, "entry.kind", SimEntryKey(0, 7, 155, true)) == 1 && Get(kb, "entry.kind", SimEntryKey(0, 7, 145, true)) == 1);
                // Record, hotkey 2, the key A, record again.
                SimKey(kb, 7, 155, true, 0);
                app.WaitFor(() => actions == 1);
                SimKey(kb, 7, 145, true, 0);
                app.WaitFor(() => actions == 2);
                SimKey(kb, 7, 4, true, 10);
                SimKey(kb, 7, 4, false, 10);
                // Measured while recording: the hotkey, then A pressed and released.
                app.WaitFor(() => keys == 3);
                SimKey(kb, 7, 155, true, 0);
                app.WaitFor(() => BLManager.HotKeys.Single(h => h.Position == 1 && h.Layer == 0).MacroGUID != before);
                // The driver's events are still handled: hotkey 2 plays the macro.
                SimKey(kb, 7, 145, true, 0);
                app.WaitFor(() => Get(0, "step.b", (ulong)Get(0, "last") << 32) == 4 && Get(0, "list.len", (ulong)Get(0, "last")) == 3);
                app.OnMain(() => Assert.Equal("D3 Mouse", EventController.Instance.Device.Name));
            }
            finally
            {
                BusDriverWrapper.BusDriverInstance.OnExternalAction -= onAction;
                BusDriverWrapper.BusDriverInstance.MesureKey -= onKey;
                PlugKeyboard(false);
            }
        }

        [Fact]
        public void WithAKeyboardPluggedInAClipboardButtonPastes()
        {
            PlugKeyboard(true);
            try
            {
                app.OnMain(() =>
                {
                    NewD3Profile();
                    PressListButton("Mouse Button 3");
                    ChooseEditor("Text");
                    TypeText("hello");
                    Click(Find(MainPage, "Button", "save"));
                });
                uint mouse = DriverId("PID_1362"), kb = DriverId("PID_1100");
                SimKey(mouse, 9, 3, true, 0);
                // The paste shortcut between two delays is the list the device ran last.
                app.WaitFor(() =>
                {
                    ulong list = (ulong)Get(0, "last");
                    return string.Join(" ", Enumerable.Range(0, (int)Get(0, "list.len", list))
                        .Select(i => Get(0, "step.type", list << 32 | (uint)i) + ":" + Get(0, "step.b", list << 32 | (uint)i))) == "3:0 1:227 1:25 2:25 2:227 3:0";
                });
                Assert.Equal(0, Get(kb, "mesure"));
            }
            finally
            {
                PlugKeyboard(false);
            }
        }
    }
}
