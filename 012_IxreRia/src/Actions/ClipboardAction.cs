#region

using System;
using System.IO;
using System.Runtime.Serialization;
using Localization;

#endregion

namespace IxreRia.Actions
{
    [Serializable]
    [DataContract(Name = "ClipboardAction")]
    public class ClipboardAction : ActionAbstract
    {
        [DataMember] private string command;
        [DataMember] private uint id;
        [DataMember] private ActionList startKey = new ActionList();
        [DataMember] private ActionList endKey = new ActionList();
        [DataMember] private int delay = 100;

        public ClipboardAction(ActionList startKey, ActionList endKey, string command, int delay, bool executeWithNext)
            : base(executeWithNext)
        {
            this.command = command;
            this.startKey = startKey;
            this.endKey = endKey;
            this.delay = delay;
            MyType = ActionType.ActionClipboard;
        }

        public ClipboardAction()
        {
            MyType = ActionType.ActionClipboard;
        }

        public ClipboardAction(BinaryReader reader)
            : base(reader, ActionType.ActionClipboard)
        {
            command = reader.ReadString();
            int startKeyLen = reader.ReadInt32();

            byte[] startData = reader.ReadBytes(startKeyLen);

            int endKeyLen = reader.ReadInt32();
            byte[] endKeyData = reader.ReadBytes(endKeyLen);
            startKey = ActionList.Deserialize(startData);
            endKey = ActionList.Deserialize(endKeyData);
            delay = reader.ReadInt32();
        }

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        public ActionList StartKey
        {
            get { return startKey; }
            set { startKey = value; }
        }

        public ActionList EndKey
        {
            get { return endKey; }
            set { endKey = value; }
        }

        public int Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        public uint Id
        {
            get { return id; }
            set { id = value; }
        }

        public override void Serialize(BinaryWriter write)
        {
            SerializeRest(write);
            write.Write(command);

            byte[] startData = ActionList.Serialize(startKey);
            byte[] endData = ActionList.Serialize(endKey);

            write.Write(startData.Length);
            write.Write(ActionList.Serialize(startKey));
            write.Write(endData.Length);
            write.Write(ActionList.Serialize(endKey));
            write.Write(delay);
        }

        public override ActionAbstract Clone()
        {
            return new ClipboardAction(startKey, endKey, command, delay, ExecuteWithNext) { GenericName = genericName };
        }

        public override bool Equals(ActionAbstract other)
        {
            return IsEqual(other);
        }

        public override bool IsEqual(ActionAbstract action)
        {
            if(MyType != action.MyType)
                return false;

            var clipboardAction = (ClipboardAction)action;
            if(Id != clipboardAction.Id)
                return false;
            if(Command != clipboardAction.Command)
                return false;
            if((StartKey != clipboardAction.StartKey))
                return false;
            if((EndKey != clipboardAction.EndKey))
                return false;
            if(Delay != clipboardAction.Delay)
                return false;
            if(ExecuteWithNext != clipboardAction.ExecuteWithNext)
                return false;
            return true;
        }

        public override string ToReadableString()
        {
            if(!String.IsNullOrEmpty(genericName))
                return String.Format("{0}-\"{1}\"", genericName, command);

            if(String.IsNullOrEmpty(command))
                return new LString("{1aa79445-746a-463b-b610-f256bf76eb94}", "None defined").Translated;
            return String.Format("\"{0}\"", command);
        }

        public override bool IsActionValid()
        {
            return true;
        }
    }
}
