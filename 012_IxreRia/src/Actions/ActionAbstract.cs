namespace IxreRia.Actions
{
  using System;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Xml;
  using System.Xml.Serialization;

  using Localization;

  [Serializable]
  [XmlInclude(typeof(MouseMoveAction))]
  [XmlInclude(typeof(SpecialAction))]
  [XmlInclude(typeof(DelayAction))]
  [XmlInclude(typeof(ExternalAction))]
  [XmlInclude(typeof(KeyboardAction))]
  [XmlInclude(typeof(RepeatAction))]
  [XmlInclude(typeof(ActionChangeLayer))]
  [XmlInclude(typeof(SetLedAction))]
  [XmlInclude(typeof(ClipboardAction))]
  [DataContract]
  public abstract class ActionAbstract : IEquatable<ActionAbstract>
  {
    [DataMember]
    protected string genericName = string.Empty;

    [DataMember]
    private ActionType myType;

    [DataMember]
    private bool executeWithNext;

    public ActionAbstract(bool executeWithNext)
    {
      this.executeWithNext = executeWithNext;
    }

    public ActionAbstract(XmlNode rXmlNode)
    {
    }

    public ActionAbstract()
    {
    }

    /// <summary>
    /// Gets or sets the generic Name
    /// this is used in many places in the UI (the action editor and the timline editor)
    /// </summary>
    public string GenericName
    {
      get
      {
        return this.genericName;
      }

      set
      {
        this.genericName = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this action should be executed immediately
    /// with the next action on the list or separately
    /// </summary>
    public bool ExecuteWithNext
    {
      get
      {
        return this.executeWithNext;
      }

      set
      {
        this.executeWithNext = value;
      }
    }

    /// <summary>
    /// Gets or sets myType.
    /// </summary>
    public ActionType MyType
    {
      get
      {
        return this.myType;
      }

      set
      {
        this.myType = value;
      }
    }

    public ActionAbstract(BinaryReader read, ActionType myType)
    {
      this.executeWithNext = read.ReadBoolean();
      this.genericName = read.ReadString();
      this.myType = myType;
    }

    public abstract bool IsActionValid();

    public abstract void Serialize(BinaryWriter write);

    public abstract bool IsEqual(ActionAbstract acc);

    public abstract string ToReadableString();

    public abstract ActionAbstract Clone();

    public abstract bool Equals(ActionAbstract other);

    protected void SerializeRest(BinaryWriter write)
    {
      write.Write(this.executeWithNext);
      write.Write(this.genericName);
    }

    protected bool CheckType(ActionAbstract other)
    {
      return other.MyType == this.MyType;
    }

    internal static bool AreEqual(ActionAbstract item1, ActionAbstract item2)
    {
      return ReferenceEquals(item1, item2);
    }
  }
}
