using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.WebKit;
using Xunit;

namespace DeviceUI.Tests
{
    /// <summary>
    /// Starts the app once (its Main on a thread of its own, which becomes the main thread) with
    /// the user's folders in a temporary folder, and waits until start-up has selected a device
    /// and a profile. Tests run their steps on the main thread with OnMain.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        readonly Thread thread;
        public readonly string Home = Path.Combine(Path.GetTempPath(), "device-ui-" + Guid.NewGuid().ToString("N"));

        public AppFixture()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            // The login-item script runner's stand-in lies beside the program.
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            thread = new Thread(() => RenmeRia.MainClass.Main(new string[0])) { IsBackground = true };
            thread.Start();
            WaitFor(() => NSApplication.SharedApplication.Delegate != null);
            WaitFor(() => OnMain(() => RenmeRia.EventController.Instance.Profile != null));
        }

        public void WaitFor(Func<bool> condition)
        {
            var limit = DateTime.Now.AddSeconds(90);
            while (!condition())
            {
                if (DateTime.Now > limit)
                    throw new TimeoutException("The app did not get there");
                Thread.Sleep(50);
            }
        }

        public T OnMain<T>(Func<T> f)
        {
            T result = default(T);
            NSApplication.SharedApplication.InvokeOnMainThread(() => result = f());
            return result;
        }

        public void OnMain(Action a) => NSApplication.SharedApplication.InvokeOnMainThread(() => a());

        /// <summary>The page of a window's web view (an outlet of the window or its controller).</summary>
        public static DomDocument Page(object owner, string outlet) =>
            ((WebView)owner.GetType().GetProperty(outlet, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner)).MainFrameDocument;

        /// <summary>The element bound as data-type/data-name under the body (depth first).</summary>
        public static DomElement Find(DomNode root, string type, string name) =>
            RenmeRia.HtmlUtils.FindBoundNode(root is DomDocument page ? page.body : root, type, name);

        /// <summary>What a user's click does: a click event dispatched on the element.</summary>
        public static void Click(DomNode element) => Fire(element, "click");

        /// <summary>A mouse event of the type dispatched on the element.</summary>
        public static void Fire(DomNode element, string type)
        {
            var e = element.OwnerDocument.CreateEvent("MouseEvents");
            e.InitEvent(type, true, true);
            element.DispatchEvent(e);
        }

        /// <summary>What typing into a text box does: its value, then an input event.</summary>
        public static void Input(DomElement box, string value)
        {
            box.SetAttribute("value", value);
            var input = box.OwnerDocument.CreateEvent("Event");
            input.InitEvent("input", true, false);
            box.DispatchEvent(input);
        }

        /// <summary>The main window's page.</summary>
        public static DomDocument MainPage => Page(RenmeRia.GlobalUIController.Instance.Main.Window.WindowController, "mainWebView");

        /// <summary>A click on the device of that name in the device list.</summary>
        public static void SelectDevice(string name) =>
            Click(Find(MainPage, "DevicesPanel", "devices").GetElementsByTagName("p").OfType<DomElement>().First(p => p.TextContent == name));

        /// <summary>A click on the New Profile button.</summary>
        public static void NewProfile() => Click(Find(Find(MainPage, "ButtonWithLabel", "newProfile"), "Label", "text"));

        /// <summary>The macro editor on the main page.</summary>
        public static DomElement Editor => Find(MainPage, "MacroEditorCombined", "macroEditorCombined");

        /// <summary>A press on the mappings list button labelled with the hotspot's name.</summary>
        public static void PressListButton(string label)
        {
            var button = Find(MainPage, "FreeButtons", "freeButtons").GetElementsByTagName("li").OfType<DomElement>()
                .First(li => li.GetElementsByTagName("label").OfType<DomElement>().First().TextContent == label)
                .GetElementsByTagName("input").OfType<DomElement>().First();
            Fire(button, "mousedown");
            Fire(button, "mouseup");
            Click(button);
        }

        public static void ChooseEditor(string type)
        {
            var editorType = Find(Editor, "DropDownButtonCMB", "editorType");
            Click(Find(editorType, "Button", "dropButton"));
            Click(Find(editorType, "ComboBoxDropDownList", "list").GetElementsByTagName("a").OfType<DomElement>().First(a => a.TextContent == type));
        }

        public static void TypeText(string text)
        {
            var macroText = Find(Editor, "TextArea", "macroText");
            macroText.TextContent = text;
            var input = MainPage.CreateEvent("Event");
            input.InitEvent("input", true, false);
            macroText.DispatchEvent(input);
        }

        // The device stand-in's test hooks (stubs/BelneNorLinkMac).
        [DllImport("BelneNorLinkMac.dll")] public static extern uint SimConnect(string hwid, bool connected);
        [DllImport("BelneNorLinkMac.dll")] public static extern bool SimGet(uint id, string name, ulong idx, out long val);
        [DllImport("BelneNorLinkMac.dll")] public static extern void SimSet(uint id, string name, ulong idx, long val);
        [DllImport("BelneNorLinkMac.dll")] public static extern ulong SimEntryKey(uint layer, uint page, uint usage, bool press);
        [DllImport("BelneNorLinkMac.dll")] public static extern void SimKey(uint id, uint page, uint usage, bool press, uint clickTime);

        /// <summary>A value the device stand-in stores; -1 when it has none.</summary>
        public static long Get(uint id, string name, ulong idx = 0) => SimGet(id, name, idx, out long v) ? v : -1;

        /// <summary>The driver id of the connected device whose hardware id holds pid.</summary>
        public static uint DriverId(string pid)
        {
            var d = DriverCommunication.BusDriverWrapper.BusDriverInstance;
            return Enumerable.Range(0, (int)d.EnumerateDevices()).Select(i => d.GetDeviceID((uint)i)).First(id => d.GetHardwareID(id).Contains(pid));
        }

        /// <summary>What a user's choice from an open menu does: the item whose title starts so.</summary>
        public static void Choose(NSMenu menu, string title) =>
            menu.PerformActionForItem(Enumerable.Range(0, menu.Count).First(i => menu.ItemAt(i).Title.StartsWith(title)));

        /// <summary>The user opens the tray item's menu and chooses the item.</summary>
        public static void ChooseTrayItem(string title) => Choose(NSStatusBar.SystemStatusBar.Items.Single().Menu, title);

        /// <summary>
        /// The user quits from the tray menu (Exit) and confirms: the app terminates.
        /// </summary>
        public void Dispose()
        {
            OnMain(() =>
            {
                var page = Page(RenmeRia.GlobalUIController.Instance.Modal.Window, "dialogWebView");
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => Click(Find(page, "Button", "yes")));
                ChooseTrayItem(new Localization.LString("b09c29f9-00ac-4e63-b157-fc8f9700ebd2", "Exit").Translated);
            });
            if (!thread.Join(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("Exit did not end the app");
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
