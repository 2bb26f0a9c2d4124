/*
 * Stores a relative mouse movement as two double deltas. They are shown as signed whole numbers
 * and persisted as two doubles after the base fields. The parameterless constructor chains to a
 * zero movement. Equality compares the deltas exactly with != on doubles, plus ExecuteWithNext.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
namespace IxreRia.Actions
{
	[Serializable()]
	[DataContract(Name = "MouseMoveAction")]
	public class MouseMoveAction : ActionAbstract
	{
		[DataMember]
		private double deltaX;
		[DataMember]
		private double deltaY;
		public MouseMoveAction() : this(0, 0)
		{
		}
		public MouseMoveAction(double deltaX, double deltaY) : base()
		{
			this.deltaX = deltaX;
			this.deltaY = deltaY;
			MyType = ActionType.ActionMouseMove;
		}
		public override bool Equals(ActionAbstract other)
		{
			return IsEqual(other);
		}
		public MouseMoveAction(BinaryReader read) : base(read, ActionType.ActionMouseMove)
		{
			deltaX = read.ReadDouble();
			deltaY = read.ReadDouble();
		}
		public double DeltaX
		{
			get
			{
				return deltaX;
			}
			set
			{
				deltaX = value;
			}
		}
		public double DeltaY
		{
			get
			{
				return deltaY;
			}
			set
			{
				deltaY = value;
			}
		}
		public override bool IsActionValid()
		{
			return true;
		}
		/// <summary>
		/// Deltas 12 and -5 give "+12 -5".
		/// </summary>
		public override string ToReadableString()
		{
			return string.Format("{0} {1}", Format(deltaX), Format(deltaY));
		}
		/// <summary>
		/// Picks the sign itself, then formats the magnitude with "0", which rounds to a whole
		/// number. For example, -3.6 gives "-4", 0.4 gives "+0", and exactly 0 gives "0" with no
		/// sign.
		/// </summary>
		private string Format(double deltaX)
		{
			string prefix = string.Empty;
			if (deltaX > 0)
			{
				prefix = "+";
			}
			else
			{
				if (deltaX < 0)
				{
					prefix = "-";
				}
			}
			return string.Format("{0}{1}", prefix, Math.Abs(deltaX).ToString("0"));
		}
		public override bool IsEqual(ActionAbstract action)
		{
			if (MyType != action.MyType)
			{
				return false;
			}
			// Reached only when MyType matches, so the cast does not fail for other action types.
			MouseMoveAction move = (MouseMoveAction)action;
			if (DeltaX != move.DeltaX)
			{
				return false;
			}
			if (DeltaY != move.DeltaY)
			{
				return false;
			}
			if (ExecuteWithNext != move.ExecuteWithNext)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes deltaX then deltaY, the same order in which the BinaryReader constructor reads
		/// them.
		/// </summary>
		public override void Serialize(BinaryWriter write)
		{
			SerializeRest(write);
			write.Write(deltaX);
			write.Write(deltaY);
		}
		/// <summary>
		/// The copy takes ExecuteWithNext and the generic name from the original, so it compares
		/// equal to it.
		/// </summary>
		public override ActionAbstract Clone()
		{
			return new MouseMoveAction(deltaX, deltaY) { GenericName = genericName, ExecuteWithNext = ExecuteWithNext };
		}
	}
}
