/*
 * Models one key press or release, named by a HID usage page and usage ID, with an optional
 * generic name used for display. Serialize and the BinaryReader constructor must keep the same
 * field order: base fields, hidId, hidPage, pressKey. IsEqual compares the type, both HID values,
 * the press flag and ExecuteWithNext, but not the generic name.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
namespace IxreRia.Actions
{
	[Serializable()]
	[DataContract(Name = "KeyboardAction")]
	public class KeyboardAction : ActionAbstract
	{
		[DataMember]
		private uint hidPage;
		[DataMember]
		private uint hidId;
		[DataMember]
		private bool pressKey;
		public KeyboardAction(uint hidPage, uint hidId, bool pressKey, string rgenericName, bool executeWithNext) : base(executeWithNext)
		{
			this.hidId = hidId;
			this.hidPage = hidPage;
			this.pressKey = pressKey;
			genericName = rgenericName;
			MyType = ActionType.ActionKeyboard;
		}
		public KeyboardAction() : base()
		{
			MyType = ActionType.ActionKeyboard;
		}
		public override bool Equals(ActionAbstract other)
		{
			return IsEqual(other);
		}
		public KeyboardAction(BinaryReader read) : base(read, ActionType.ActionKeyboard)
		{
			hidId = read.ReadUInt32();
			hidPage = read.ReadUInt32();
			pressKey = read.ReadBoolean();
		}
		public uint HidPage
		{
			get
			{
				return hidPage;
			}
			set
			{
				hidPage = value;
			}
		}
		public string ToDataString()
		{
			return string.Format("Page:{0} HID:{1} Press:{2}", hidPage, hidId, pressKey);
		}
		public uint HidId
		{
			get
			{
				return hidId;
			}
			set
			{
				hidId = value;
			}
		}
		public bool PressKey
		{
			get
			{
				return pressKey;
			}
			set
			{
				pressKey = value;
			}
		}
		public override bool IsActionValid()
		{
			return true;
		}
		/// <summary>
		/// Generic name "Shift" with pressKey true gives "Shift-↓". No name, hidId 4 and a release
		/// give "4-↑".
		/// </summary>
		public override string ToReadableString()
		{
			string s;
			if (!string.IsNullOrEmpty(genericName))
			{
				s = genericName + "-";
			}
			else
			{
				s = hidId.ToString() + "-";
			}
			if (pressKey)
			{
				s = s + "↓";
			}
			else
			{
				s = s + "↑";
			}
			return s;
		}
		/// <summary>
		/// Gives the same label as ToReadableString() without the dash and arrow; the shortString
		/// argument does not change the result.
		/// </summary>
		public string ToReadableString(bool shortString)
		{
			string s;
			if (!string.IsNullOrEmpty(genericName))
			{
				s = genericName;
			}
			else
			{
				s = hidId.ToString();
			}
			return s;
		}
		public override bool IsEqual(ActionAbstract action)
		{
			if (MyType != action.MyType)
			{
				return false;
			}
			// Safe to cast because the MyType check above has already ruled out other action
			// types.
			KeyboardAction keyAction = (KeyboardAction)action;
			if (HidId != keyAction.HidId)
			{
				return false;
			}
			if (HidPage != keyAction.HidPage)
			{
				return false;
			}
			if (PressKey != keyAction.PressKey)
			{
				return false;
			}
			if (ExecuteWithNext != keyAction.ExecuteWithNext)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// hidId is written before hidPage. Changing the order on only one side would swap the two
		/// values when they are read back.
		/// </summary>
		public override void Serialize(BinaryWriter write)
		{
			SerializeRest(write);
			write.Write(hidId);
			write.Write(hidPage);
			write.Write(pressKey);
		}
		/// <summary>
		/// The clone keeps the generic name and ExecuteWithNext, so IsEqual reports it equal to the
		/// original.
		/// </summary>
		public override ActionAbstract Clone()
		{
			return new KeyboardAction(hidPage, hidId, pressKey, genericName, ExecuteWithNext);
		}
	}
}
