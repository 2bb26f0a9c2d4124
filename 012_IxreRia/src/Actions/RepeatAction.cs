/*
 * A marker action with no data of its own. It carries only the base fields, so serialization and
 * equality depend on the type and ExecuteWithNext alone. Its label is the generic name when set,
 * otherwise the localized "repeat" text.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
namespace IxreRia.Actions
{
	[Serializable()]
	[DataContract(Name = "RepeatAction")]
	public class RepeatAction : ActionAbstract
	{
		/// <summary>
		/// Passes false for ExecuteWithNext to the base constructor.
		/// </summary>
		public RepeatAction() : base(false)
		{
			MyType = ActionType.ActionRepeat;
		}
		public RepeatAction(BinaryReader read) : base(read, ActionType.ActionRepeat)
		{
		}
		public override bool IsActionValid()
		{
			return true;
		}
		public override string ToReadableString()
		{
			string s = string.IsNullOrEmpty(genericName) ? new Localization.LString("{75841fc8-0f5b-48b2-84f6-b6f246020002}", "repeat").Translated : genericName;
			return s;
		}
		public override bool IsEqual(ActionAbstract ac)
		{
			if (MyType != ac.MyType)
			{
				return false;
			}
			if (ExecuteWithNext != ac.ExecuteWithNext)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes nothing beyond the base fields, matching the BinaryReader constructor, which
		/// reads nothing more.
		/// </summary>
		public override void Serialize(BinaryWriter write)
		{
			SerializeRest(write);
		}
		/// <summary>
		/// Built fresh, with the original's genericName and ExecuteWithNext.
		/// </summary>
		public override ActionAbstract Clone()
		{
			return new RepeatAction() { GenericName = genericName, ExecuteWithNext = ExecuteWithNext };
		}
		public override bool Equals(ActionAbstract other)
		{
			return IsEqual(other);
		}
	}
}
