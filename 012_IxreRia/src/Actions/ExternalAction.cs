/*
 * Represents an action that holds a command string. It can be compared field by field and written
 * to or read from a binary stream after the shared base fields. Every constructor sets MyType to
 * ActionExternal, and IsEqual relies on that before it casts.
 */
using System;
using Localization;
using System.IO;
using System.Runtime.Serialization;
namespace IxreRia.Actions
{
	[Serializable()]
	[DataContract(Name = "ExternalAction")]
	public class ExternalAction : ActionAbstract
	{
		[DataMember]
		private string command;
		[DataMember]
		private uint id;
		public ExternalAction(string command, bool executeWithNext) : base(executeWithNext)
		{
			this.command = command;
			MyType = ActionType.ActionExternal;
		}
		public ExternalAction() : base()
		{
			MyType = ActionType.ActionExternal;
		}
		/// <summary>
		/// Reads the command after the base fields, in the same order that Serialize writes them.
		/// </summary>
		public ExternalAction(BinaryReader reader) : base(reader, ActionType.ActionExternal)
		{
			command = reader.ReadString();
		}
		public override bool Equals(ActionAbstract other)
		{
			return IsEqual(other);
		}
		public string Command
		{
			get
			{
				return command;
			}
			set
			{
				command = value;
			}
		}
		public uint Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		public override bool IsActionValid()
		{
			return true;
		}
		/// <summary>
		/// With generic name "Run" and command "calc" the result is Run-"calc". With no name but a
		/// command it is just the quoted command. With neither, it falls back to the localized
		/// "None defined" text.
		/// </summary>
		public override string ToReadableString()
		{
			string s;
			if (!string.IsNullOrEmpty(genericName))
			{
				s = genericName + "-\"" + command + "\"";
			}
			else
			{
				if (string.IsNullOrEmpty(command))
				{
					s = new LString("{1aa79445-746a-463b-b610-f256bf76eb94}", "None defined").Translated;
				}
				else
				{
					s = "\"" + command + "\"";
				}
			}
			return s;
		}
		public override bool IsEqual(ActionAbstract action)
		{
			if (MyType != action.MyType)
			{
				return false;
			}
			// The cast is reached only after the MyType check, so an action of another type
			// returns false instead of throwing.
			ExternalAction exAction = (ExternalAction)action;
			if (Id != exAction.Id)
			{
				return false;
			}
			if (Command != exAction.Command)
			{
				return false;
			}
			if (ExecuteWithNext != exAction.ExecuteWithNext)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Base fields come first, then the command, matching what the BinaryReader constructor
		/// reads back.
		/// </summary>
		public override void Serialize(BinaryWriter write)
		{
			SerializeRest(write);
			write.Write(command);
		}
		public override ActionAbstract Clone()
		{
			return new ExternalAction(command, ExecuteWithNext) { GenericName = genericName };
		}
	}
}
