namespace IxreRia.Actions
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Runtime.Serialization;

  using Localization;

  [Serializable]
  [DataContract(Name = "DelayAction")]
  public class DelayAction : ActionAbstract
  {
    [DataMember]
    private uint miliseconds;

    public DelayAction(uint miliseconds)
      : base(false)
    {
      this.miliseconds = miliseconds;
      this.MyType = ActionType.ActionDelay;
    }

    public DelayAction()
    {
      this.MyType = ActionType.ActionDelay;
    }

    public DelayAction(BinaryReader read)
      : base(read, ActionType.ActionDelay)
    {
      this.miliseconds = read.ReadUInt32();
    }

    public uint Miliseconds
    {
      get
      {
        return this.miliseconds;
      }

      set
      {
        this.miliseconds = value;
      }
    }

    public override bool IsActionValid()
    {
      bool returnValue = true;

      return returnValue;
    }

    public override string ToReadableString()
    {
      string readableString = string.Empty;
      if (!string.IsNullOrEmpty(this.genericName))
      {
        readableString = this.genericName + "-" + this.miliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat) + new LString("{b31579f5-e3e7-48a1-8043-2c3adc674f37}", "ms").Translated;
      }
      else
      {
        readableString = new LString("{1c4c886f-e6fa-4d41-a04a-2cf3ed1eea0a}", "wait-").Translated + this.miliseconds.ToString(CultureInfo.InvariantCulture.NumberFormat) + new LString("{b31579f5-e3e7-48a1-8043-2c3adc674f37}", "ms").Translated;
      }

      return readableString;
    }

    public override bool IsEqual(ActionAbstract ac)
    {
      bool returnBool = true;

      if (this.MyType != ac.MyType)
      {
        return false;
      }

      DelayAction otherDelay = ac as DelayAction;
      if (this.Miliseconds != otherDelay.Miliseconds)
      {
        return false;
      }

      if (this.ExecuteWithNext != otherDelay.ExecuteWithNext)
      {
        return false;
      }

      return returnBool;
    }

    public override void Serialize(BinaryWriter write)
    {
      this.SerializeRest(write);

      write.Write(this.miliseconds);
    }

    public override ActionAbstract Clone()
    {
      return new DelayAction(this.miliseconds) { GenericName = this.genericName, ExecuteWithNext = this.ExecuteWithNext };
    }

    public override bool Equals(ActionAbstract other)
    {
      return this.IsEqual(other);
    }
  }
}
