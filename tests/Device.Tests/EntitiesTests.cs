using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.GZip;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using Xunit;
using Action = IxreRia.BLManager.Entities.Action;

namespace Device.Tests
{
    /// <summary>
    /// Rules the device entities rest on that need no database: action list storage, action
    /// copies, left-handed mirroring.
    /// </summary>
    public class EntitiesTests
    {
        static ActionList Keys(bool press, params uint[] hids)
        {
            ActionList list = new ActionList();
            foreach (uint hid in hids)
                list.Add(new KeyboardAction(7, hid, press, "", false));
            return list;
        }

        static ActionListCollection Collection(uint hid)
        {
            ActionListCollection c = new ActionListCollection();
            c.Add(ActionListCollection.ActionListType.KeyPress, Keys(true, hid));
            c.Add(ActionListCollection.ActionListType.KeyRelease, Keys(false, hid));
            return c;
        }

        [Fact]
        public void ActionListSurvivesCompactAndLegacyGzipForm()
        {
            ActionList list = Keys(true, 4, 5);
            list.Add(new DelayAction(250));
            list.Add(new MouseMoveAction(1.5, -2));

            Assert.True(list.IsEqual(ActionList.Deserialize(ActionList.Serialize(list))));

            // Older rows hold the list as a gzipped binary-formatter stream.
            MemoryStream gz = new MemoryStream();
            using (GZipOutputStream zip = new GZipOutputStream(gz))
                new BinaryFormatter().Serialize(zip, list);
            Assert.True(list.IsEqual(ActionList.Deserialize(gz.ToArray())));
        }

        [Fact]
        public void ActionListCollectionSurvivesSerialisationWithItsEditor()
        {
            ActionListCollection c = Collection(4);
            c.SetEditorIndex((int)ActionListCollection.Editors.KeySequenceEditor);

            ActionListCollection back = ActionListCollection.Deserialize(ActionListCollection.Serialize(c));

            Assert.True(ActionListCollection.AreEqual(c, back));
            Assert.Equal((int)ActionListCollection.Editors.KeySequenceEditor, back.GetSavedEditorIndex());
        }

        [Fact]
        public void CloneKeepsIdButNotListsAndCopyIsANewUserAction()
        {
            ProfileAction source = new ProfileAction { Name = "Jump", State = ActionStateEnum.Default, ActionLists = Collection(44) };

            Action clone = source.Clone();
            Assert.IsType<ProfileAction>(clone);
            Assert.Equal(source.ID, clone.ID);
            clone.ActionLists.press.Add(new DelayAction(10));
            Assert.Single(source.ActionLists.press);

            Guid parent = Guid.NewGuid();
            Action copy = source.CreateCopy(parent);
            Assert.NotEqual(source.ID, copy.ID);
            Assert.Equal(parent, copy.ParentID);
            Assert.Equal(ActionStateEnum.User, copy.State);
            Assert.True(copy.IsDirty);
            Assert.True(ActionListCollection.AreEqual(source.ActionLists, copy.ActionLists));
        }

        [Fact]
        public void ACopyKeepsEachStepsNameAndExecuteWithNextFlag()
        {
            ActionList steps = new ActionList { new ActionChangeLayer(1), new DelayAction(5), new MouseMoveAction(1, 2),
                new SetLedAction(true, 1), new RepeatAction(), new ExternalAction("x", false),
                new ClipboardAction(new ActionList(), new ActionList(), "y", 5, false), new SpecialAction(1, 2, 3, false) };
            foreach (ActionAbstract step in steps)
            {
                step.GenericName = "step";
                step.ExecuteWithNext = true;
            }
            ProfileAction source = new ProfileAction();
            source.ActionLists.press = steps;

            Assert.Equal(ActionList.Serialize(steps), ActionList.Serialize(source.Clone().ActionLists.press));
        }

        static ProfileMapping Button(int hid, int alternator, string action)
        {
            return new ProfileMapping { ID = Guid.NewGuid(), Page = 9, HID = new[] { hid }, Alternator = alternator, Action = new ProfileAction { Name = action } };
        }

        [Fact]
        public void MirroringSwapsLeftAndRightButtonPerLayerOnly()
        {
            Mappings mappings = new Mappings
            {
                Button(1, 0, "left"), Button(2, 0, "right"), Button(3, 0, "middle"),
                Button(1, 1, "left 1"), Button(2, 1, "right 1")
            };

            Profile.MirrorButtons("VID_1038&PID_1362", mappings);

            Assert.Equal(new[] { "right", "left", "middle", "right 1", "left 1" }, mappings.Select(m => m.Action.Name));
        }
    }
}
