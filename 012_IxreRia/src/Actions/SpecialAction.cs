/*
 * Holds a special HID code plus two uint parameters, A and B. They are persisted as three uints
 * after the base fields and shown in hexadecimal. Only A and B can be set after construction;
 * SpecialHidID is fixed by the constructor or by the stream. IsEqual checks the type, A, B, the
 * HID code and ExecuteWithNext.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
namespace IxreRia.Actions
{
	[Serializable()]
	[DataContract(Name = "SpecialAction")]
	public class SpecialAction : ActionAbstract
	{
		[DataMember]
		private uint specialHidID;
		[DataMember]
		private uint a;
		[DataMember]
		private uint b;
		public SpecialAction(uint specialHidID, uint a, uint b, bool executeWithNext) : base(executeWithNext)
		{
			this.specialHidID = specialHidID;
			this.a = a;
			this.b = b;
			MyType = ActionType.ActionSpecial;
		}
		public SpecialAction() : base()
		{
			MyType = ActionType.ActionSpecial;
		}
		public SpecialAction(XmlNode rXmlNode)
		{
		}
		/// <summary>
		/// Reads specialHidID, a and b in the same order that Serialize writes them.
		/// </summary>
		public SpecialAction(BinaryReader read) : base(read, ActionType.ActionSpecial)
		{
			specialHidID = read.ReadUInt32();
			a = read.ReadUInt32();
			b = read.ReadUInt32();
		}
		public uint SpecialHidID
		{
			get
			{
				return specialHidID;
			}
		}
		public uint A
		{
			get
			{
				return a;
			}
			set
			{
				a = value;
			}
		}
		public uint B
		{
			get
			{
				return b;
			}
			set
			{
				b = value;
			}
		}
		public override void Serialize(BinaryWriter write)
		{
			SerializeRest(write);
			write.Write(specialHidID);
			write.Write(a);
			write.Write(b);
		}
		public override bool IsActionValid()
		{
			return true;
		}
		/// <summary>
		/// A and B are appended as lowercase hex with no separator between them. For example,
		/// specialHidID 0xC, a 1 and b 0x2A give "c-12a". A generic name replaces only the part
		/// before the dash.
		/// </summary>
		public override string ToReadableString()
		{
			string name;
			if (!string.IsNullOrEmpty(genericName))
			{
				name = genericName + "-" + a.ToString("x") + b.ToString("x");
			}
			else
			{
				name = specialHidID.ToString("x") + "-" + a.ToString("x") + b.ToString("x");
			}
			return name;
		}
		public override bool IsEqual(ActionAbstract action)
		{
			if (MyType != action.MyType)
			{
				return false;
			}
			// Cast only after MyType matches, so other action types return false before reaching
			// it.
			SpecialAction spAction = (SpecialAction)action;
			if (A != spAction.A)
			{
				return false;
			}
			if (B != spAction.B)
			{
				return false;
			}
			if (SpecialHidID != spAction.SpecialHidID)
			{
				return false;
			}
			if (ExecuteWithNext != spAction.ExecuteWithNext)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Copies every field and the generic name, so the clone passes IsEqual against the
		/// original.
		/// </summary>
		public override ActionAbstract Clone()
		{
			return new SpecialAction(specialHidID, a, b, ExecuteWithNext) { GenericName = genericName };
		}
		public override bool Equals(ActionAbstract other)
		{
			return IsEqual(other);
		}
	}
}
