/*
 * Describes switching one LED, identified by a 64-bit number, on or off. Both values are read-only
 * after construction and are written after the base fields as a bool, then a ulong. Unlike the
 * other actions, IsEqual tests the runtime type with is rather than MyType, and it compares only
 * State and Led.
 */
using System;
using System.IO;
using Localization;
using System.Runtime.Serialization;
namespace IxreRia.Actions
{
	[Serializable()]
	[DataContract(Name = "SetLedAction")]
	public class SetLedAction : ActionAbstract
	{
		[DataMember]
		private bool state;
		[DataMember]
		private ulong led;
		public SetLedAction(BinaryReader reader) : base(reader, ActionType.ActionLed)
		{
			state = reader.ReadBoolean();
			led = reader.ReadUInt64();
		}
		/// <summary>
		/// Uses the parameterless base constructor; Clone sets GenericName and ExecuteWithNext
		/// afterwards through an object initializer.
		/// </summary>
		public SetLedAction(bool state, ulong led)
		{
			this.state = state;
			this.led = led;
			MyType = ActionType.ActionLed;
		}
		public bool State
		{
			get
			{
				return state;
			}
		}
		public ulong Led
		{
			get
			{
				return led;
			}
		}
		public override bool IsActionValid()
		{
			return true;
		}
		public override void Serialize(BinaryWriter write)
		{
			SerializeRest(write);
			write.Write(state);
			write.Write(led);
		}
		public override bool IsEqual(ActionAbstract action)
		{
			// A null argument also fails the is test and returns false, so the cast below only
			// ever sees a SetLedAction.
			if (!(action is SetLedAction))
			{
				return false;
			}
			SetLedAction a = (SetLedAction)action;
			if (a.State != State)
			{
				return false;
			}
			if (a.Led != Led)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// With the default texts, state true and led 3 give "Turn ON LED Nr3".
		/// </summary>
		public override string ToReadableString()
		{
			return string.Format(new Localization.LString("{4dd34651-1521-477c-87e7-2dbb79fbd903}", "Turn {0} LED Nr{1}").Translated, GetStateName(state), led);
		}
		private string GetStateName(bool state)
		{
			return state ? new Localization.LString("{d20911a6-e86c-493b-b8b2-c36ddaef1956}", "ON").Translated : new Localization.LString("{60dd2a08-7351-4609-8281-632f2d8762cb}", "OFF").Translated;
		}
		public override ActionAbstract Clone()
		{
			return new SetLedAction(state, led) { GenericName = genericName, ExecuteWithNext = ExecuteWithNext };
		}
		public override bool Equals(ActionAbstract other)
		{
			return IsEqual(other);
		}
	}
}
