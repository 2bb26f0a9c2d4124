namespace IxreRia.Actions
{
  using System;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;

  using Localization;

  [Serializable]
  [DataContract(Name = "ActionChangeLayer")]
  public class ActionChangeLayer : ActionAbstract
  {
    [DataMember]
    private uint layerTo;
    private readonly uint ledsOn;

    private readonly uint ledsOff;

    public ActionChangeLayer(uint layerTo)
      : this(layerTo, 0, 0)
    {
    }

    public ActionChangeLayer(uint layerTo, uint ledsOn, uint ledsOff)
      : base()
    {
      this.layerTo = layerTo;
      this.ledsOn = ledsOn;
      this.ledsOff = ledsOff;
      this.MyType = ActionType.ActionLayerChange;
    }

    public ActionChangeLayer(BinaryReader read)
      : base(read, ActionType.ActionLayerChange)
    {
      this.layerTo = read.ReadUInt32();
      this.ledsOn = read.ReadUInt32();
      this.ledsOff = read.ReadUInt32();
    }

    public uint LayerTo
    {
      get
      {
        return this.layerTo;
      }
    }

    public uint LedsOn
    {
      get
      {
        return this.ledsOn;
      }
    }

    public uint LedsOff
    {
      get
      {
        return this.ledsOff;
      }
    }

    public bool ChangeLeds
    {
      get
      {
        if (this.ledsOff != 0)
        {
          return true;
        }
        if (this.ledsOn != 0)
        {
          return true;
        }
        return false;
      }
    }

    public override bool IsActionValid()
    {
      return true;
    }

    public override void Serialize(BinaryWriter write)
    {
      this.SerializeRest(write);
      write.Write(this.layerTo);
      write.Write(this.ledsOn);
      write.Write(this.ledsOff);
    }

    public override bool IsEqual(ActionAbstract acc)
    {
      if (!(acc is ActionChangeLayer))
      {
        return false;
      }

      ActionChangeLayer acc2 = acc as ActionChangeLayer;
      if (acc2.LedsOff != this.ledsOff)
      {
        return false;
      }

      if (acc2.LedsOn != this.ledsOn)
      {
        return false;
      }

      return acc2.layerTo == this.layerTo;
    }

    public override string ToReadableString()
    {
      return string.Format(new LString("{823dbf8f-e51d-4ffa-b821-bf2a3fd3af39}", "Layer:{0}").Translated, this.layerTo);
    }

    public override ActionAbstract Clone()
    {
      return new ActionChangeLayer(this.layerTo, this.ledsOn, this.ledsOff) { GenericName = this.genericName, ExecuteWithNext = this.ExecuteWithNext };
    }

    public override bool Equals(ActionAbstract other)
    {
      return this.IsEqual(other);
    }
  }
}
