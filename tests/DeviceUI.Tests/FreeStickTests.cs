using System.Linq;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using MonoMac.WebKit;
using RenmeRia;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The FREE controller's sticks: the dead-zone box and the direction lists.</summary>
    [Collection("App")]
    public class FreeStickTests
    {
        readonly AppFixture app;
        public FreeStickTests(AppFixture app) { this.app = app; }

        /// <summary>A dead zone typed into a stick's box and committed with a change event; the box.</summary>
        static DomElement TypeDeadZone(DomElement stick, string value)
        {
            var box = Find(Find(stick, "ScrollComponent", "deadZone"), "TextBox", "scrollbarValue");
            Input(box, value);
            var change = MainPage.CreateEvent("Event");
            change.InitEvent("change", true, false);
            box.DispatchEvent(change);
            return box;
        }

        /// <summary>A dead zone typed into the left stick's box is shown as typed, sizes the stick
        /// circle and, saved, reaches the device and the database.</summary>
        [Fact]
        public void TypedDeadZoneIsShownDrawnAndSaved()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Click(Find(MainPage, "Button", "freeControllerSettings"));
                var left = Find(MainPage, "JoystickSettings", "leftJoystickSettings");
                var box = TypeDeadZone(left, "30");
                Assert.Equal("30", box.GetAttribute("value"));
                Assert.Equal("24", left.GetElementsByTagName("circle").OfType<DomElement>().Single(c => c.ClassName == "joystick-circle-inner").GetAttribute("r"));
                Click(Find(MainPage, "Button", "save"));
            });
            app.WaitFor(() => Get(DriverId("PID_1412"), "deadzone", 0) == 42);
            app.OnMain(() => Assert.Equal(42, (int)((FREESettings)new MasterProfile(EventController.Instance.Profile.ID, EventController.Instance.Device.ID).Profile.Settings).LeftDeadZone));
        }

        /// <summary>With Low acceleration chosen, a new dead zone moves the right stick gradient's first
        /// colour stop to the inner circle's edge, as the other stops move.</summary>
        [Fact]
        public void DeadZoneMovesTheFirstGradientStopWithLowAcceleration()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Click(Find(MainPage, "Button", "freeControllerSettings"));
                var right = Find(MainPage, "JoystickSettings", "rightJoystickSettings");
                TypeDeadZone(right, "20");
                var acceleration = Find(right, "DropDownButtonCMB", "acceleration");
                Click(Find(acceleration, "Button", "dropButton"));
                Click(Find(acceleration, "ComboBoxDropDownList", "list").GetElementsByTagName("a").OfType<DomElement>().First(a => a.TextContent == "Low"));
                TypeDeadZone(right, "40");
                Assert.Equal("40%", right.GetElementsByTagName("stop").OfType<DomElement>().First().GetAttribute("offset"));
            });
        }

        /// <summary>One click on a left stick direction opens the editor on it; the app goes on.</summary>
        [Fact]
        public void ClickedStickDirectionOpensTheEditor()
        {
            app.OnMain(() =>
            {
                SelectDevice("FREE Controller");
                Click(Find(MainPage, "Button", "mappings"));
                Click(Find(Find(MainPage, "FreeTabs", "freeTabs"), "FreeTabsItem", "Item1"));
                var list = Find(Find(MainPage, "FreeJoystick", "freeLJoystick"), "JoystickButtonsList", "joy4Direction");
                Click(list.GetElementsByTagName("li").OfType<DomElement>().First(li => li.GetElementsByTagName("label")[0].TextContent == "LJ Down")
                    .GetElementsByTagName("input")[0]);
                var editor = Editor;
                Assert.NotEqual("none", editor.Style.GetPropertyValue("display"));
                Assert.Equal(HotspotTypeEnum.LeftJoystickDown, EventController.Instance.Mapping.Type);
                Click(Find(Find(editor, "MappingsButtons", "buttons"), "Button", "buttonEditorClose"));
            });
        }
    }
}
